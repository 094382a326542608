/*
 * Registers a craftable pin item cloned from ArmorRagsChest, with its recipe, station, amount and
 * stack size taken from config. It returns an action that later copies the current config values
 * into that same recipe and item data. The remaining helpers recognise the pin item by prefab
 * name, toggle a minimap pin's label and test whether the cursor is near a pin.
 */
using System;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Zen.Lib;

namespace ZenMap;

/// <summary>
/// The craftable map pin item that is attached to signs.
/// </summary>
internal static class MapPin
{
    public const String PrefabName = "ZenMapPin";

    public static Sprite? Icon { get; private set; }

    internal static Action AddCraftingItem()
    {
        ZenMod.Log.Info($"Add crafting item: {PrefabName}");
        // Loaded before the item is built because both the item's icon list and its prefab texture
        // use this sprite.
        Icon = AssetIO.LoadSpriteFromResource(ZenMod.Instance, "ItemIcons.map_pin.png");

        var item = new CustomItem(
            PrefabName,
            "ArmorRagsChest",
            new()
            {
                Name = "$map_pin",
                Description = "$map_pin_description",
                CraftingStation = Configs.CraftMapPinStation.Value,
                MinStationLevel = Configs.CraftMapPinStationLevel.Value,
                Requirements = Configs.CraftMapPinResources.Value.ToRequirementConfigs(),
                Icons = new[] { Icon },
                Amount = Configs.CraftMapPinAmount.Value,
                Weight = 0.1f,
                StackSize = Configs.CraftMapPinStackSize.Value,
            }
        );

        item.ApplyTextureToPrefab(Icon.texture, 0.5f, Vector2.one, Vector2.zero, "", true, null);
        ItemManager.Instance.AddItem(item);

        // The caller can run this to reapply config later. It writes straight into the Recipe and
        // SharedData objects already registered, so a changed station, level, resources, amount or
        // stack size takes effect without adding the item again.
        return () =>
        {
            var recipe = item.Recipe.Recipe;
            recipe.m_craftingStation = PrefabManager.Instance.GetCraftingStation(Configs.CraftMapPinStation.Value);
            recipe.m_minStationLevel = Configs.CraftMapPinStationLevel.Value;
            recipe.m_resources = Configs.CraftMapPinResources.Value.ToRequirements();
            recipe.m_amount = Configs.CraftMapPinAmount.Value;
            item.ItemDrop.m_itemData.m_shared.m_maxStackSize = Configs.CraftMapPinStackSize.Value;
        };
    }

    /// <summary>
    /// A null item gives a null name, which never equals PrefabName, so the result is false.
    /// </summary>
    public static bool IsMapPin(this ItemDrop.ItemData? item) => item?.GetPrefabName() == PrefabName;

    public static void ShowLabel(Minimap.PinData pin, bool isVisible)
    {
        if (pin.m_NamePinData?.PinNameText)
            pin.m_NamePinData.PinNameText!.gameObject.SetActive(isVisible);
    }

    /// <summary>
    /// Within the game's own pick radius of the point under the cursor.
    /// </summary>
    public static bool IsCursorOver(Minimap.PinData pin)
    {
        var map = Minimap.instance;
        var cursor = map.ScreenToWorldPoint(ZInput.mousePosition);
        // Distance is measured in the XZ plane only, and the pick radius grows with zoom, e.g.
        // m_removeRadius 64 at m_largeZoom 0.5 gives 64 units.
        return cursor.DistanceToXZ(pin.m_pos) < map.m_removeRadius * (map.m_largeZoom * 2f);
    }
}
