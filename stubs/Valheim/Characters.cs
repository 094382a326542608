// Stand-in for the game's (Valheim) characters and interactable pieces: plain behaviour, not the real game.
using System;
using System.Collections.Generic;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public interface IDoodadController
{
    Component GetControlledComponent();
}

public class Character : MonoBehaviour
{
    public string m_name = "";
    public ZNetView m_nview;

    public virtual void Awake() => m_nview = GetComponent<ZNetView>();

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (MessageHud.instance) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public bool InInterior() => transform.position.y > 3000f;
}

public class Humanoid : Character
{
    public Inventory m_inventory = new("Inventory", null, 8, 4);
    public GameObject m_hovering;
    public EffectList m_equipEffects = new();

    public override void Awake() { base.Awake(); m_inventory = new("Inventory", null, 8, 4); }
    public Inventory GetInventory() => m_inventory;
    public GameObject GetHoverObject() => m_hovering;

    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) inventory = m_inventory;
        if (item == null || !inventory.ContainsItem(item)) return;
        Interactable target = m_hovering ? m_hovering.GetComponentInParent<Interactable>() : null;
        // The item is only offered to the hovered interactable. Food is not eaten and gear is not
        // equipped here, unlike the game. If nothing accepts the item, the can't-use message is
        // shown.
        if (target != null && target.UseItem(this, item)) return;
        Message(MessageHud.MessageType.Center, "$msg_cantuseon");
    }

    public void TriggerEquipEffect(ItemDrop.ItemData item) => m_equipEffects.Create(transform.position, transform.rotation);

    public void ShowPickupMessage(ItemDrop.ItemData item, int amount) =>
        Message(MessageHud.MessageType.TopLeft, "$msg_added " + item.m_shared.m_name, amount, item.GetIcon());

    public void ShowRemovedMessage(ItemDrop.ItemData item, int amount) =>
        Message(MessageHud.MessageType.TopLeft, "$msg_removed " + item.m_shared.m_name, amount, item.GetIcon());
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new();
    public string m_playerName = "Viking";
    public long m_playerID = 1L;
    public bool m_godMode;
    public bool m_pvp;
    public Dictionary<string, string> m_customData = new();
    public IDoodadController m_doodadController;
    public bool m_attached;
    public bool m_attachedToShip;
    public Transform m_attachPoint;
    public PieceTable m_buildPieces;
    public HashSet<string> m_knownRecipes = new();
    public bool m_hideUnavailable;
    public bool m_noPlacementCost;

    public override void Awake()
    {
        base.Awake();
        m_customData = new();
        s_players.Add(this);
    }

    public void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public void OnSpawned(bool spawnValkyrie = false)
    {
        m_nview.GetZDO().Set(ZDOVars.s_playerID, m_playerID);
        m_nview.GetZDO().Set(ZDOVars.s_playerName, m_playerName);
        ZLog.Log("Player spawned: " + m_playerName);
    }

    public void OnDeath()
    {
        // Only a tombstone and a death pin are created. The player's inventory is not moved into
        // the tombstone, unlike the game.
        GameObject tombstone = Instantiate(ZNetScene.instance.GetPrefab("Player_tombstone"), transform.position, transform.rotation);
        tombstone.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_ownerName, m_playerName);
        Minimap.instance.AddPin(transform.position, Minimap.PinType.Death, "$hud_mapday " + EnvMan.instance.GetCurrentDay(), true, false, 0L);
    }

    public bool InGodMode() => m_godMode;
    public void SetGodMode(bool godMode) => m_godMode = godMode;
    public bool IsPVPEnabled() => m_pvp;
    public void SetPVP(bool enabled) => m_pvp = enabled;
    public string GetPlayerName() => m_playerName;
    public long GetPlayerID() => m_playerID;
    public bool IsAttachedToShip() => m_attached && m_attachedToShip;
    public IDoodadController GetDoodadController() => m_doodadController;

    public bool Interact(GameObject go, bool hold, bool alt)
    {
        Interactable interactable = go.GetComponentInParent<Interactable>();
        return interactable != null && interactable.Interact(this, hold, alt);
    }

    public string GetHoverText() => m_hovering && m_hovering.GetComponentInParent<Hoverable>() is { } hoverable ? hoverable.GetHoverText() : "";

    public void UpdateAvailablePiecesList()
    {
        m_buildPieces?.UpdateAvailable(m_knownRecipes, this, m_hideUnavailable, m_noPlacementCost);
    }
}

public class PlayerController : MonoBehaviour
{
    public static float m_takeInputDelay;
    public Player m_character;
    public float m_speed = 4f;

    public void Awake() => m_character = GetComponent<Player>();
    public static void SetTakeInputDelay(float delay) => m_takeInputDelay = delay;

    public bool TakeInput()
    {
        if (m_takeInputDelay > 0f) return false;
        return !Console.IsVisible() && !TextInput.IsVisible() && !(Chat.instance && Chat.instance.HasFocus()) && !InventoryGui.IsVisible();
    }

    public void Update()
    {
        if (m_takeInputDelay > 0f) m_takeInputDelay -= Time.deltaTime;
        if (m_character != Player.m_localPlayer || !TakeInput()) return;
        Vector3 move = Vector3.zero;
        if (ZInput.GetKey(KeyCode.W)) move += Vector3.forward;
        if (ZInput.GetKey(KeyCode.S)) move += Vector3.back;
        if (ZInput.GetKey(KeyCode.A)) move += Vector3.left;
        if (ZInput.GetKey(KeyCode.D)) move += Vector3.right;
        // The transform is moved directly along the world axes by the W, A, S and D keys. The
        // game's controller instead passes input on to the character.
        transform.position += move * (m_speed * Time.deltaTime);
    }
}

public class Tameable : MonoBehaviour, Interactable
{
    public ZNetView m_nview;
    public ItemDrop m_saddleItem;
    public Sadle m_saddle;

    public void Awake() => m_nview = GetComponent<ZNetView>();
    public bool IsTamed() => m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_tamed);
    public bool HaveSaddle() => m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_haveSaddleHash);
    /// <summary>
    /// This always returns false, so a tamed creature can never be petted or commanded here, unlike
    /// the game.
    /// </summary>
    public bool Interact(Humanoid user, bool hold, bool alt) => false;

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (!m_nview.IsValid() || !m_saddleItem || !IsTamed() || HaveSaddle()) return false;
        if (item.m_shared.m_name != m_saddleItem.m_itemData.m_shared.m_name) return false;
        user.GetInventory().RemoveOneItem(item);
        m_nview.ClaimOwnership();
        m_nview.GetZDO().Set(ZDOVars.s_haveSaddleHash, true);
        return true;
    }

    public bool DropSaddle(Vector3 userPoint)
    {
        if (!HaveSaddle()) return false;
        m_nview.GetZDO().Set(ZDOVars.s_haveSaddleHash, false);
        if (m_saddleItem) Instantiate(m_saddleItem.gameObject, transform.position + Vector3.up, Quaternion.identity);
        return true;
    }
}

public class Sadle : MonoBehaviour, IDoodadController
{
    public ZNetView m_nview;
    public void Awake() => m_nview = GetComponentInParent<ZNetView>();
    public Component GetControlledComponent() => this;
}

public class Ship : MonoBehaviour
{
    public ZNetView m_nview;
    public void Awake() => m_nview = GetComponent<ZNetView>();
}

public class ShipControlls : MonoBehaviour, IDoodadController
{
    public Ship m_ship;
    public void Awake() => m_ship = GetComponentInParent<Ship>();
    public Component GetControlledComponent() => m_ship;
}

public class TombStone : MonoBehaviour
{
    public ZNetView m_nview;
    public void Awake() => m_nview = GetComponent<ZNetView>();
}

public class TeleportWorld : MonoBehaviour
{
    public ZNetView m_nview;
    public void Awake() => m_nview = GetComponent<ZNetView>();
}

public class Fireplace : MonoBehaviour, Interactable
{
    public ZNetView m_nview;
    public bool m_infiniteFuel;
    public float m_secPerFuel = 3f;
    public float m_maxFuel = 10f;
    public ItemDrop m_fuelItem;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !m_nview.IsValid() || !m_fuelItem) return false;
        ItemDrop.ItemData fuel = user.GetInventory().GetItem(m_fuelItem.m_itemData.m_shared.m_name);
        ZDO zdo = m_nview.GetZDO();
        if (fuel == null || zdo.GetFloat(ZDOVars.s_fuel) > m_maxFuel - 1f) return false;
        user.GetInventory().RemoveOneItem(fuel);
        zdo.Set(ZDOVars.s_fuel, zdo.GetFloat(ZDOVars.s_fuel) + 1f);
        zdo.Set(ZDOVars.s_lastTime, ZNet.instance.GetTime().Ticks);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class Switch : MonoBehaviour, Interactable, Hoverable
{
    public delegate bool Callback(Switch caller, Humanoid user, ItemDrop.ItemData item);
    public delegate string TooltipCallback();

    public Callback m_onUse;
    public TooltipCallback m_onHover;
    public string m_hoverText = "";
    public string m_name = "";

    public bool Interact(Humanoid character, bool hold, bool alt) => !hold && m_onUse != null && m_onUse(this, character, null);
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => m_onUse != null && m_onUse(this, user, item);
    public string GetHoverText() => m_onHover != null ? m_onHover() : Localization.instance.Localize(m_hoverText);
    public string GetHoverName() => m_name;
}

public class MapTable : MonoBehaviour
{
    public string m_name = "$piece_cartographytable";
    public Switch m_readSwitch;
    public Switch m_writeSwitch;
    public EffectList m_writeEffects = new();
    public ZNetView m_nview;

    public void Start()
    {
        m_nview = GetComponent<ZNetView>();
        m_readSwitch.m_onUse = OnRead;
        m_readSwitch.m_onHover = GetReadHoverText;
        m_writeSwitch.m_onUse = OnWrite;
        m_writeSwitch.m_onHover = GetWriteHoverText;
    }

    public string GetReadHoverText() => Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_readmap");
    public string GetWriteHoverText() => Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_writemap");

    public bool OnRead(Switch caller, Humanoid user, ItemDrop.ItemData item)
    {
        if (item != null) return false;
        byte[] data = m_nview.GetZDO().GetByteArray(ZDOVars.s_data);
        bool changed = data != null && Minimap.instance.AddSharedMapData(data);
        user.Message(MessageHud.MessageType.Center, changed ? "$msg_mapsynced" : "$msg_alreadysynced");
        return true;
    }

    public bool OnWrite(Switch caller, Humanoid user, ItemDrop.ItemData item)
    {
        if (item != null) return false;
        m_nview.ClaimOwnership();
        m_nview.GetZDO().Set(ZDOVars.s_data, Minimap.instance.GetSharedMapData());
        m_writeEffects.Create(transform.position, transform.rotation);
        user.Message(MessageHud.MessageType.Center, "$msg_mapsaved");
        return true;
    }
}

public class Sign : MonoBehaviour, Hoverable, Interactable, TextReceiver
{
    public string m_name = "$piece_sign";
    public string m_defaultText = "Sign";
    public int m_characterLimit = 50;
    public ZNetView m_nview;

    public void Awake() => m_nview = GetComponent<ZNetView>();
    public string GetText() => m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_text, m_defaultText) : m_defaultText;

    public void SetText(string text)
    {
        m_nview.ClaimOwnership();
        m_nview.GetZDO().Set(ZDOVars.s_text, text);
    }

    public string GetHoverText() =>
        "\"" + GetText() + "\"\n" + Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");

    public string GetHoverName() => m_name;

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        TextInput.instance.RequestText(this, "$piece_sign_input", m_characterLimit);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> m_allAreas = new();
    public float m_radius = 32f;
    public List<long> m_permitted = new();

    public void Awake() => m_allAreas.Add(this);
    public void OnDestroy() => m_allAreas.Remove(this);
    public bool IsInside(Vector3 point, float radius) => Utils.DistanceXZ(transform.position, point) < m_radius + radius;

    public bool HaveLocalAccess()
    {
        if (!Player.m_localPlayer) return false;
        long id = Player.m_localPlayer.GetPlayerID();
        Piece piece = GetComponent<Piece>();
        return (piece && piece.GetCreator() == id) || m_permitted.Contains(id);
    }

    /// <summary>
    /// The flash and wardCheck arguments are ignored, so no ward ever flashes. Access is refused
    /// only when an active area contains the point and the local player is neither its creator nor
    /// on its permitted list.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false) =>
        m_allAreas.TrueForAll(area => !area.isActiveAndEnabled || !area.IsInside(point, radius) || area.HaveLocalAccess());
}

public class Vegvisir : MonoBehaviour, Interactable
{
    public string m_locationName = "";
    public string m_pinName = "";
    public Minimap.PinType m_pinType = Minimap.PinType.Boss;

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        Game.instance.DiscoverClosestLocation(m_locationName, transform.position, m_pinName, (int)m_pinType);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}
