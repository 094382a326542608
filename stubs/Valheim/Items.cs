// Stand-in for the game's (Valheim) items, inventory, recipes and pieces: plain behaviour, not the real game.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct Vector2i
{
    public int x;
    public int y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = Array.Empty<Sprite>();
            public int m_variants;
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
        }

        public SharedData m_shared = new();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public long m_crafterID;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new();
        public GameObject m_dropPrefab;
        public Vector2i m_gridPos;

        /// <summary>
        /// The dataQuality argument is ignored, so the weight is always the base weight times the
        /// stack at every quality. The game can scale weight by quality.
        /// </summary>
        public float GetWeight(int dataQuality = -1) => m_shared.m_weight * m_stack;
        public Sprite GetIcon() => m_shared.m_icons.Length == 0 ? null : m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];

        public ItemData Clone()
        {
            var clone = (ItemData)MemberwiseClone();
            clone.m_customData = new Dictionary<string, string>(m_customData);
            return clone;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetTooltip(int stackOverride = -1) =>
            m_shared.m_description + "\n\n$item_weight: " + GetWeight().ToString("0.0") +
            (m_crafterName.Length > 0 ? "\n$item_crafter: " + m_crafterName : "");
    }

    public ItemData m_itemData = new();
}

public class Inventory
{
    public string m_name;
    public int m_width;
    public int m_height;
    public float m_totalWeight;
    public List<ItemDrop.ItemData> m_inventory = new();
    public Action m_onChanged;

    /// <summary>
    /// The background sprite is discarded here, whereas the game keeps it with the inventory.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false) =>
        m_inventory.Find(item => (isPrefabName ? item.m_dropPrefab && item.m_dropPrefab.name == name : item.m_shared.m_name == name)
                                 && (quality < 0 || item.m_quality == quality));

    private int FreeStackSpace(ItemDrop.ItemData item) =>
        m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality)
            .Sum(i => i.m_shared.m_maxStackSize - i.m_stack) + (m_width * m_height - m_inventory.Count) * item.m_shared.m_maxStackSize;

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1) => FreeStackSpace(item) >= (stack < 0 ? item.m_stack : stack);

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        int left = item.m_stack;
        foreach (ItemDrop.ItemData slot in m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality && i.m_customData.Count == 0 && item.m_customData.Count == 0))
        {
            int add = Math.Min(left, slot.m_shared.m_maxStackSize - slot.m_stack);
            slot.m_stack += add;
            left -= add;
        }

        while (left > 0)
        {
            ItemDrop.ItemData added = left == item.m_stack && left <= item.m_shared.m_maxStackSize ? item : item.Clone();
            added.m_stack = Math.Min(left, item.m_shared.m_maxStackSize);
            added.m_gridPos = new Vector2i(m_inventory.Count % m_width, m_inventory.Count / m_width);
            left -= added.m_stack;
            m_inventory.Add(added);
        }

        Changed();
        return true;
    }

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = Math.Min(amount, item.m_shared.m_maxStackSize);
        return AddItem(item) ? item : null;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item) || item.m_stack < amount) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item) => RemoveItem(item, 1);

    public void Changed()
    {
        UpdateTotalWeight();
        m_onChanged?.Invoke();
    }

    public void UpdateTotalWeight()
    {
        m_totalWeight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            m_totalWeight += item.GetWeight();
        }

        m_totalWeight = Mathf.Max(0f, m_totalWeight);
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = Array.Empty<Piece.Requirement>();
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();
    public readonly Dictionary<int, GameObject> m_itemByHash = new();

    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    public void OnDestroy() { if (instance == this) instance = null; }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
        {
            m_itemByHash[item.name.GetStableHashCode()] = item;
            item.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = item;
        }
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out var go) ? go : null;
    public Recipe GetRecipe(ItemDrop.ItemData item) => m_recipes.Find(r => r.m_item && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    public EffectData[] m_effectPrefabs = Array.Empty<EffectData>();

    /// <summary>
    /// Creates one instance per enabled effect that has a prefab, placed only at the given position
    /// and rotation. In this stub baseParent, scale and variant are ignored, whereas the game uses
    /// them to parent, scale and pick variants of the effects.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1) =>
        m_effectPrefabs.Where(e => e.m_enabled && e.m_prefab).Select(e => UnityEngine.Object.Instantiate(e.m_prefab, basePos, baseRot)).ToArray();
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }

    public string m_name = "";
    public bool m_enabled = true;
    public Sprite m_icon;
    public ZNetView m_nview;
    public long m_creator;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public void SetCreator(long uid)
    {
        m_creator = uid;
        if (m_nview && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }

    public long GetCreator() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_creator) : m_creator;
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new();
    public List<Piece> m_availablePieces = new();

    public void UpdateAvailable(HashSet<string> knownRecipies, Player player, bool hideUnavailable, bool noPlacementCost)
    {
        m_availablePieces.Clear();
        foreach (GameObject go in m_pieces)
        {
            Piece piece = go.GetComponent<Piece>();
            if (piece.m_enabled && (noPlacementCost || !hideUnavailable || knownRecipies.Contains(piece.m_name)))
                m_availablePieces.Add(piece);
        }
    }
}
