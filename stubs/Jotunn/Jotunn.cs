// Small working replacement for Jotunn (custom items, recipes, crafting stations, prefab hooks): written from its callers in src/, not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        NotEnforced,
        VersionCheckOnly,
        EveryoneMustHaveMod,
        ClientMustHaveMod,
        ServerMustHaveMod
    }

    public enum VersionStrictness
    {
        None,
        Major,
        Minor,
        Patch
    }

    /// <summary>
    /// The attribute here only holds its two values, and nothing reads them. In Jotunn, the same
    /// attribute is checked against the mod list and version of each connecting peer, and a
    /// mismatch refuses the connection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }

        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string None = "";
        private static readonly Dictionary<string, string> Names = new()
        {
            ["None"] = None, ["Workbench"] = "piece_workbench", ["Forge"] = "forge", ["Stonecutter"] = "piece_stonecutter",
            ["Cauldron"] = "piece_cauldron", ["ArtisanTable"] = "piece_artisanstation", ["BlackForge"] = "blackforge",
            ["GaldrTable"] = "piece_magetable", ["MeadKetill"] = "piece_MeadCauldron"
        };

        public static AcceptableValueList<string> GetAcceptableValueList() => new(Names.Keys.ToArray());
        public static string GetInternalName(string name) => name != null && Names.TryGetValue(name, out var internalName) ? internalName : name;
    }

    public class RequirementConfig
    {
        public string Item = "";
        public int Amount = 1;
        public int AmountPerLevel;
        public bool Recover = true;

        public RequirementConfig() { }

        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = true)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        /// <summary>
        /// The item is resolved at the moment of the call, so a requirement whose prefab is not
        /// loaded yet gives a warning and null and is dropped. Jotunn's RequirementConfig instead
        /// gives a mock item reference that is swapped for the real prefab once the game's prefabs
        /// are loaded.
        /// </summary>
        public Piece.Requirement GetRequirement()
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(Item);
            if (prefab == null || !prefab.GetComponent<ItemDrop>())
            {
                Managers.Logger.LogWarning($"Requirement item {Item} not found");
                return null;
            }

            return new Piece.Requirement { m_resItem = prefab.GetComponent<ItemDrop>(), m_amount = Amount, m_amountPerLevel = AmountPerLevel, m_recover = Recover };
        }
    }

    public class ItemConfig
    {
        public string Name;
        public string Description;
        public string CraftingStation;
        public int MinStationLevel = 1;
        public RequirementConfig[] Requirements = Array.Empty<RequirementConfig>();
        public Sprite[] Icons;
        public int Amount = 1;
        public float Weight = -1f;
        public int StackSize = -1;

        public void Apply(GameObject prefab)
        {
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            if (Name != null) shared.m_name = Name;
            if (Description != null) shared.m_description = Description;
            if (Icons != null) shared.m_icons = Icons;
            if (Weight >= 0f) shared.m_weight = Weight;
            if (StackSize > 0) shared.m_maxStackSize = StackSize;
        }

        public Recipe GetRecipe(ItemDrop item)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + item.name;
            recipe.m_item = item;
            recipe.m_amount = Amount;
            recipe.m_craftingStation = PrefabManager.Instance.GetCraftingStation(CraftingStation);
            recipe.m_minStationLevel = MinStationLevel;
            recipe.m_resources = Requirements.Select(r => r.GetRequirement()).Where(r => r != null).ToArray();
            return recipe;
        }
    }
}

namespace Jotunn.Entities
{
    public class CustomRecipe
    {
        public Recipe Recipe { get; }
        public CustomRecipe(Recipe recipe) { Recipe = recipe; }
    }

    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public CustomRecipe Recipe { get; set; }

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject basePrefab = PrefabManager.Instance.GetPrefab(basePrefabName);
            if (!basePrefab) throw new ArgumentException($"Base prefab {basePrefabName} not found");
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefab);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData = ItemDrop.m_itemData.Clone();
            ItemDrop.m_itemData.m_shared = (ItemDrop.ItemData.SharedData)typeof(ItemDrop.ItemData.SharedData)
                .GetMethod("MemberwiseClone", AccessTools.all).Invoke(ItemDrop.m_itemData.m_shared, null);
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            itemConfig.Apply(ItemPrefab);
            Recipe = new CustomRecipe(itemConfig.GetRecipe(ItemDrop));
        }
    }
}

namespace Jotunn.Managers
{
    internal static class Logger
    {
        private static readonly BepInEx.Logging.ManualLogSource Source = new("Jotunn");
        public static void LogInfo(object data) => Source.LogInfo(data);
        public static void LogWarning(object data) => Source.LogWarning(data);
    }

    public class PrefabManager
    {
        private static PrefabManager _instance;
        public static PrefabManager Instance => _instance ??= new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        private readonly GameObject _container;
        // The game's prefabs stay loaded between worlds, so they are kept from when they were first seen.
        private readonly Dictionary<string, GameObject> _vanillaPrefabs = new();

        private PrefabManager()
        {
            _container = new GameObject("Jotunn_Prefabs");
            _container.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(_container);
            new Harmony(Main.ModGuid).PatchAll(typeof(PrefabManager).Assembly);
        }

        public static void Init() => _ = Instance;

        internal static void InvokeVanillaPrefabsAvailable()
        {
            foreach (GameObject prefab in ZNetScene.instance ? ZNetScene.instance.m_prefabs.Concat(ObjectDB.instance.m_items) : ObjectDB.instance.m_items)
                Instance._vanillaPrefabs[prefab.name] = prefab;
            Logger.LogInfo("Vanilla prefabs available");
            OnVanillaPrefabsAvailable?.Invoke();
        }

        /// <summary>
        /// Only the game's ObjectDB and ZNetScene and the kept game prefabs are searched, so a
        /// clone from CreateClonedPrefab is found only after ItemManager has registered it.
        /// Jotunn's PrefabManager also looks among the custom prefabs added to it.
        /// </summary>
        public GameObject GetPrefab(string name) =>
            (ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null) ?? (ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null) ??
            _vanillaPrefabs.GetValueOrDefault(name);

        public CraftingStation GetCraftingStation(string name)
        {
            string internalName = CraftingStations.GetInternalName(name);
            if (string.IsNullOrEmpty(internalName)) return null;
            return GetPrefab(internalName)?.GetComponent<CraftingStation>();
        }

        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            GameObject clone = UnityEngine.Object.Instantiate(baseObject, _container.transform);
            clone.name = name;
            return clone;
        }
    }

    public class ItemManager
    {
        private static ItemManager _instance;
        public static ItemManager Instance => _instance ??= new ItemManager();
        public readonly List<CustomItem> Items = new();

        public bool AddItem(CustomItem customItem)
        {
            if (Items.Any(i => i.ItemPrefab.name == customItem.ItemPrefab.name)) return false;
            Items.Add(customItem);
            if (ObjectDB.instance) Register(customItem);
            return true;
        }

        internal void RegisterAll()
        {
            foreach (CustomItem item in Items) Register(item);
        }

        private static void Register(CustomItem item)
        {
            GameObject prefab = item.ItemPrefab;
            int hash = prefab.name.GetStableHashCode();
            if (ObjectDB.instance.m_items.Contains(prefab)) return;
            ObjectDB.instance.m_items.Add(prefab);
            ObjectDB.instance.m_itemByHash[hash] = prefab;
            if (item.Recipe != null && !ObjectDB.instance.m_recipes.Contains(item.Recipe.Recipe)) ObjectDB.instance.m_recipes.Add(item.Recipe.Recipe);
            if (ZNetScene.instance)
            {
                if (!ZNetScene.instance.m_prefabs.Contains(prefab)) ZNetScene.instance.m_prefabs.Add(prefab);
                ZNetScene.instance.m_namedPrefabs[hash] = prefab;
            }

            Logger.LogInfo($"Registered item {prefab.name}");
        }
    }

    [HarmonyPatch]
    internal static class ObjectDBPatches
    {
        [HarmonyPostfix, HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        private static void ObjectDB_Awake()
        {
            PrefabManager.InvokeVanillaPrefabsAvailable();
            ItemManager.Instance.RegisterAll();
        }
    }
}
