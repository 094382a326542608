/*
 * Assigns the mod's extra pin types and their embedded icon resources, and decides which pin type
 * a tracked object gets from its prefab hash. It also hooks Minimap.Awake to append the extra
 * sprites. Sign icons are numbered from FirstSignIcon by their place in SignIcons. The minimap
 * finds a sprite by pin type, so every type in PinTypeToResource needs a matching PinIcons
 * resource.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace ZenMap;

/// <summary>
/// Pin types beyond the game's own, with their icons. Tracked ships share 258, carts and war
/// machines 260, mounts 263; the sign icons follow from 264.
/// </summary>
[HarmonyPatch]
internal static class MapPinIcon
{
    internal const Minimap.PinType Ship = (Minimap.PinType)258;
    internal const Minimap.PinType Vehicle = (Minimap.PinType)260;
    internal const Minimap.PinType Mount = (Minimap.PinType)263;
    internal const int FirstSignIcon = 264;

    /// <summary>
    /// Array position fixes the pin type: pickaxe is 264, axe 265, and question, the 41st entry, is
    /// 304. Inserting a name shifts every later one.
    /// </summary>
    private static readonly string[] SignIcons =
    {
        "pickaxe", "axe", "sword", "bow", "anvil", "armor", "chest", "stackedbars", "potion", "cauldron", "tree",
        "berries", "berries2", "carrot", "turnip", "onion", "mushroom", "fish", "bee", "flower", "bread", "grain",
        "pig", "chicken", "wolf", "castle", "castle2", "tent", "bridge", "cave", "crystal", "magic_circle",
        "magic_eye", "magic_book", "swirl", "monster", "monster_trex", "dragon", "dragon2", "kraken", "question"
    };

    /// <summary>
    /// ToDictionary throws on a repeated key. Sign types start at 264, above the three fixed ones,
    /// so none collide.
    /// </summary>
    public static readonly Dictionary<Minimap.PinType, string> PinTypeToResource =
        new Dictionary<Minimap.PinType, string> { { Ship, "ship" }, { Vehicle, "cart" }, { Mount, "mount" } }
            .Concat(SignIcons.Select((name, i) => new KeyValuePair<Minimap.PinType, string>((Minimap.PinType)(FirstSignIcon + i), name)))
            .ToDictionary(kv => kv.Key, kv => kv.Value);

    /// <summary>
    /// Several prefabs share one type. Because of this, ContainsValue in MapPinType counts Ship,
    /// Vehicle, Death, Icon0, Icon1 and Icon4 as tracked.
    /// </summary>
    public static readonly Dictionary<int, Minimap.PinType> NamedPinTypes = new()
    {
        { MapTrack.Pin.Raft, Ship },
        { MapTrack.Pin.Karve, Ship },
        { MapTrack.Pin.Longship, Ship },
        { MapTrack.Pin.Drakkar, Ship },
        { MapTrack.Pin.Cart, Vehicle },
        { MapTrack.Pin.Catapult, Vehicle },
        { MapTrack.Pin.BatteringRam, Vehicle },
        { MapTrack.Pin.Tombstone, Minimap.PinType.Death },
        { MapTrack.Pin.MapTable, Minimap.PinType.Icon1 },
        { MapTrack.Pin.Bonfire, Minimap.PinType.Icon0 },
        { MapTrack.Pin.PortalWood, Minimap.PinType.Icon4 },
        { MapTrack.Pin.PortalStone, Minimap.PinType.Icon4 }
    };

    private static List<Minimap.SpriteData>? _sprites;

    public static Minimap.PinType GetPinType(ZDO zdo)
    {
        var hash = zdo.GetPrefab();
        // Named prefabs come first, then the mount set. Anything else falls back to Icon3, which
        // MapPinType treats as a sign pin.
        if (NamedPinTypes.TryGetValue(hash, out var type)) return type;
        return MapTrack.Pin.Mounts.Contains(hash) ? Mount : Minimap.PinType.Icon3;
    }

    /// <summary>
    /// First throws when no resource has this name. The values are unique, so there is at most one
    /// match.
    /// </summary>
    public static Minimap.PinType GetPinTypeFromResourceName(string name) =>
        PinTypeToResource.First(kv => kv.Value == name).Key;

    /// <summary>
    /// The game's minimap looks its pin sprites up by type, so the custom ones are added before it
    /// starts.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.Awake))]
    private static void Minimap_Awake(Minimap __instance)
    {
        // Built and loaded on the first Awake only. Later minimaps, such as the one in the next
        // world, get the same sprite objects.
        _sprites ??= PinTypeToResource.Select(kv => new Minimap.SpriteData
        {
            m_name = kv.Key,
            m_icon = AssetIO.LoadSpriteFromResource(ZenMod.Instance, $"PinIcons.{kv.Value}.png")
        }).ToList();
        __instance.m_icons.AddRange(_sprites);
    }
}
