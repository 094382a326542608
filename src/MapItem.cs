/*
 * Registers a ten-variant map item and hooks the game's item-use, tooltip and inventory-click
 * paths so that a map item opens, shows or renames the location stored in its custom data instead
 * of running the default behaviour. Item data is written by MapLocation.WriteTo and read back
 * through MapLocation.ReadFrom, which returns null on a seed mismatch or missing data. The local
 * player's custom data holds the ID of the last opened map and a rotating variant counter, so the
 * members that touch them need Player.m_localPlayer to exist.
 */
using System;
using System.Linq;
using System.Text;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Zen.Lib;

namespace ZenMap;

[HarmonyPatch]
internal static class MapItem
{
    public const String PrefabName = "ZenMap";

    private const int VariantCount = 10;

    /// <summary>
    /// Stored in "N" format, which Guid.Parse reads back. A missing key gives Guid.Empty, and that
    /// never matches an item because TryGetMapID returns false for an empty ID.
    /// </summary>
    private static Guid LastUsedMapID
    {
        get => Player.m_localPlayer.m_customData.TryGetValue("ZenMap_LastUsedMapID", out var value)
            ? Guid.Parse(value)
            : Guid.Empty;

        set => Player.m_localPlayer.m_customData["ZenMap_LastUsedMapID"] = value.ToString("N");
    }

    /// <summary>
    /// Loads one icon per variant, from map_item00 to map_item09, and clones the rags chest prefab
    /// as an item with no station, no requirements and a stack size of one. Returns null, so
    /// callers get no follow-up action for this item.
    /// </summary>
    internal static Action? AddCraftingItem()
    {
        var icons = new Sprite[VariantCount];
        for (var i = 0; i < icons.Length; i++)
            icons[i] = AssetIO.LoadSpriteFromResource(ZenMod.Instance, $"ItemIcons.map_item{i:00}.png");

        var item = new CustomItem(
            PrefabName,
            "ArmorRagsChest",
            new()
            {
                Name = "$map_item",
                Description = "$map_item_description",
                CraftingStation = CraftingStations.None,
                MinStationLevel = 0,
                Requirements = Array.Empty<RequirementConfig>(),
                Icons = icons,
                Amount = 1,
                Weight = 0.1f,
                StackSize = 1
            }
        );
        // Must equal the icon count; GetNextVariant cycles within the same range.
        item.ItemDrop.m_itemData.m_shared.m_variants = VariantCount;

        item.ApplyTextureToPrefab(icons[0].texture, 0.5f, Vector2.one * 2f, Vector2.zero, "map", true, null);
        ItemManager.Instance.AddItem(item);
        return null;
    }

    /// <summary>
    /// Picks the item whose ID equals the last used ID, or else any map item in the inventory. The
    /// chosen ID is saved before the item's data is read, so a map that later fails to read still
    /// becomes the last used one.
    /// </summary>
    public static void ShowLastUsed()
    {
        ZenMod.Log.Info($"Last used map: {LastUsedMapID}");
        var inv = Player.m_localPlayer.GetInventory();
        var mapItem = inv.GetAllItems().FirstOrDefault(item => item.TryGetMapID(out var id) && id == LastUsedMapID)
                      ?? inv.GetItem(PrefabName, -1, true);

        void MapMissing()
        {
            ZenMod.Log.Info("Map not found");
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$map_error_missing");
        }

        if (mapItem is null)
        {
            MapMissing();
            return;
        }

        // For a fallback item with no ID this yields Guid.Empty, which clears the last used ID.
        mapItem.TryGetMapID(out var id);
        ZenMod.Log.Info($"Showing map: {id}");
        LastUsedMapID = id;

        var map = MapLocation.ReadFrom(mapItem);
        if (map is null)
        {
            MapMissing();
            return;
        }

        map.Show();
    }

    /// <summary>
    /// Returns the stored counter and saves the next value modulo VariantCount. A missing key
    /// starts at 0, and a stored 9 returns 9 and stores 0.
    /// </summary>
    public static int GetNextVariant()
    {
        var dict = Player.m_localPlayer.m_customData;
        var index = dict.TryGetValue("ZenMap_MapItemNextVariant", out var value)
            ? int.Parse(value, System.Globalization.CultureInfo.InvariantCulture)
            : 0;
        dict["ZenMap_MapItemNextVariant"] =
            ((index + 1) % VariantCount).ToString(System.Globalization.CultureInfo.InvariantCulture);
        return index;
    }

    public static bool IsMapItem(this ItemDrop.ItemData? item) => item?.GetPrefabName() == PrefabName;

    /// <summary>
    /// The label is filled in whenever the item reads, even if it turns out to be too far. It stays
    /// empty for a null or unreadable item. Distance is measured on the XZ plane, so height is
    /// ignored, and the test is strict less-than.
    /// </summary>
    public static bool IsNear(this ItemDrop.ItemData? item, Vector3 position, float maxDistance,
        out String mapItemLabel)
    {
        mapItemLabel = String.Empty;
        if (item is null)
            return false;

        var location = MapLocation.ReadFrom(item);
        if (location is null)
            return false;

        mapItemLabel = location.Label;
        var isNear = location.Position.DistanceToXZ(position) < maxDistance;
        ZenMod.Log.Info($"Is near origin table? {isNear}");
        return isNear;
    }

    /// <returns><c>true</c> if item is valid and the seed matches the current world.</returns>
    public static Boolean IsValidSeed(this ItemDrop.ItemData item) =>
        item.m_customData.TryGetValue("ZenMap_seed", out var v) &&
        Int32.Parse(v, System.Globalization.CultureInfo.InvariantCulture) ==
        WorldGenerator.instance.GetSeed();

    /// <summary>
    /// Succeeds only for map items that hold a non-empty stored ID; in every other case guid stays
    /// Guid.Empty.
    /// </summary>
    private static bool TryGetMapID(this ItemDrop.ItemData mapItem, out Guid guid)
    {
        guid = Guid.Empty;
        if (!mapItem.IsMapItem())
            return false;

        if (mapItem.m_customData.TryGetValue("ZenMap_id", out var value))
            guid = Guid.Parse(value);

        return guid != Guid.Empty;
    }

    /// <summary>
    /// Every call creates a fresh ID and overwrites any earlier one, so an item rewritten by
    /// MapLocation.WriteTo no longer matches a saved last used ID. The "D" format is also accepted
    /// by Guid.Parse.
    /// </summary>
    internal static void CreateMapID(this ItemDrop.ItemData mapItem)
    {
        if (!mapItem.IsMapItem())
            throw new ArgumentException("Item is not a MapItem");

        mapItem.m_customData["ZenMap_id"] = Guid.NewGuid().ToString("D");
    }

    /// <summary>
    /// Acts only when the local player uses a map item from the inventory GUI and the item is in
    /// the given inventory. All other uses run the original method unchanged.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
    [HarmonyPriority(Priority.VeryLow)]
    private static void Humanoid_UseItem(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item,
        bool fromInventoryGui, ref bool __runOriginal)
    {
        if (__instance != Player.m_localPlayer)
            return; // player only

        if (item == null)
            return;

        if (!item.IsMapItem())
            return;

        if (!fromInventoryGui)
            return;

        // A null inventory falls back to the player's own inventory.
        inventory ??= __instance.m_inventory;
        if (!inventory.ContainsItem(item))
            return;

        // The original use is skipped even when the map can't be read, so an unreadable map only
        // shows the error message.
        __runOriginal = false;

        var mapLocation = MapLocation.ReadFrom(item);
        if (mapLocation is null)
        {
            __instance.Message(MessageHud.MessageType.Center, "$map_error_alien");
            return;
        }

        // Maps opened from another inventory are still shown but don't change the last used ID.
        if (inventory == __instance.GetInventory() && item.TryGetMapID(out var value))
            LastUsedMapID = value;

        mapLocation.Show();
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.CreateItemTooltip))]
    private static void InventoryGrid_CreateItemTooltip(InventoryGrid __instance, ItemDrop.ItemData item)
    {
        if (!item.IsMapItem())
            return;

        // Relabels the Use hint as rename for one frame, matching the shift-click label prompt
        // handled in InventoryGui_OnSelectedItem.
        if (KeyHint.ActiveType is HintType.Keyboard or HintType.Steam)
            KeyHint.SetLabelOneFrame(HintName.Use, "$hud_rename".Localize());
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), typeof(int))]
    private static void ItemDrop_ItemData_GetTooltip(ItemDrop.ItemData __instance, ref String __result)
    {
        if (!__instance.IsMapItem())
            return;

        var location = MapLocation.ReadFrom(__instance);

        var tooltipExtra = new StringBuilder();

        if (location is null)
            tooltipExtra.Append($"\n\n<color={UIColor.Red}>$map_error_alien</color>");
        else
        {
            if (!location.Label.IsNullOrWhiteSpace())
                tooltipExtra.Append($"\n\n<color={UIColor.ValheimBeige}>{location.Label}</color>");

            if (Configs.CalendarShow.Value)
            {
                var calStr = location.GetCalendarString();
                if (calStr is not null)
                {
                    // Keeps the calendar line separated by a blank line when no label precedes it:
                    // the result is "\n\nLabel\nDate" with a label and "\n\nDate" without one.
                    if (location.Label.IsNullOrWhiteSpace())
                        tooltipExtra.Append('\n');

                    tooltipExtra.Append($"\n<color={UIColor.ValheimBeige}>{calStr}</color>");
                }
            }
        }

        // Inserts the extra text right after the description token instead of appending it to the
        // end of the tooltip.
        __result = __result.Replace("$map_item_description",
            "$map_item_description" + tooltipExtra);

        __instance.SetTooltipExtra(tooltipExtra.ToString());
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
    private static void InventoryGui_OnSelectedItem(InventoryGui __instance, ItemDrop.ItemData? item,
        InventoryGrid.Modifier mod, ref bool __runOriginal)
    {
        if (!item.IsMapItem())
            return;

        // shift click name input
        if (mod != InventoryGrid.Modifier.Split)
            return;


        __runOriginal = false;

        // The seed check is skipped here, so maps from another world can still be renamed. WriteTo
        // keeps their stored seed but gives the item a new ID.
        var map = MapLocation.ReadFrom(item!, true);

        map?.PromptLabel(() =>
        {
            map.WriteTo(item!);
        });
    }
}
