/*
 * Registers the stackable parchment item from configured station, level and resources, and returns
 * an action that copies those settings onto its recipe again. The action replaces the resources
 * with an empty list when CraftMapItemEnabled is off.
 */
using System;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Zen.Lib;

namespace ZenMap;

internal static class MapParchment
{
    public const String PrefabName = "ZenMapParchment";

    internal static Action AddCraftingItem()
    {
        ZenMod.Log.Info($"Add crafting item: {PrefabName}");
        var icon = AssetIO.LoadSpriteFromResource(ZenMod.Instance, "ItemIcons.parchment.png");

        var item = new CustomItem(
            PrefabName,
            "ArmorRagsChest",
            new()
            {
                Name = "$map_item_parchment",
                Description = "$map_item_parchment_description",
                CraftingStation = Configs.CraftParchmentCraftingStation.Value,
                MinStationLevel = Configs.CraftParchmentCraftingStationLevel.Value,
                Requirements = Configs.CraftParchmentResources.Value.ToRequirementConfigs(),
                Icons = new[]
                {
                    icon,
                },
                Amount = 1,
                Weight = 0.1f,
                StackSize = 10,
            }
        );

        item.ApplyTextureToPrefab(icon.texture, 0.5f, Vector2.one, Vector2.zero, "", true, null);
        ItemManager.Instance.AddItem(item);

        // Reads the configuration each time it runs, so calling it again applies changed settings
        // to the existing recipe.
        return () =>
        {
            var recipe = item.Recipe.Recipe;
            recipe.m_craftingStation =
                PrefabManager.Instance.GetCraftingStation(Configs.CraftParchmentCraftingStation.Value);
            recipe.m_minStationLevel = Configs.CraftParchmentCraftingStationLevel.Value;
            recipe.m_resources = Configs.CraftMapItemEnabled.Value
                ? Configs.CraftParchmentResources.Value.ToRequirements()
                : Array.Empty<Piece.Requirement>();
        };
    }

    /// <summary>
    /// Matches by prefab name; a null item gives false.
    /// </summary>
    public static Boolean IsMapParchment(this ItemDrop.ItemData? item) =>
        item?.GetPrefabName() == PrefabName;
}
