using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zen.Lib.Config;
using ZenMap.Example;

namespace ZenMap.Tests;

public class MapItemTests : WorldTest
{
    private Inventory Inv => Player.GetInventory();
    private static string Center => MessageHud.instance.m_centerText;

    private MapTable Table(Vector3 pos)
    {
        var table = Host.Spawn("piece_cartographytable", pos).GetComponent<MapTable>();
        Seconds(1f);
        return table;
    }

    private void Give(string prefab, int n = 1) => Inv.AddItem(ObjectDB.instance.GetItemPrefab(prefab), n);

    private ItemDrop.ItemData Write(MapTable table, string label)
    {
        Player.Interact(table.m_writeSwitch.gameObject, false, false);
        Assert.True(TextInput.IsVisible());
        TextInput.instance.m_text = label;
        TextInput.instance.OnEnter();
        return Inv.GetItem("ZenMap", -1, true);
    }

    [Fact]
    public void CraftingItemsAndParchmentRecipeFollowConfig()
    {
        var map = ObjectDB.instance.GetItemPrefab("ZenMap").GetComponent<ItemDrop>().m_itemData.m_shared;
        Assert.Equal(10, map.m_variants);
        Assert.Equal(10, map.m_icons.Length);
        var recipe = ObjectDB.instance.m_recipes.First(r => r.m_item.name == "ZenMapParchment");
        Assert.Equal("piece_artisanstation", recipe.m_craftingStation.name);
        Assert.Equal("Resin:4 Guck:3 MeadPoisonResist:2 LoxPelt:1", string.Join(" ", recipe.m_resources.Select(r => $"{r.m_resItem.name}:{r.m_amount}")));
        var old = Configs.CraftParchmentResources.Value;
        try
        {
            Configs.CraftParchmentResources.Value = new StringList { "Resin:2" };
            Configs.CraftParchmentCraftingStation.Value = "Workbench";
            Configs.CraftParchmentCraftingStationLevel.Value = 3;
            Assert.Equal("Resin", recipe.m_resources.Single().m_resItem.name);
            Assert.Equal("piece_workbench", recipe.m_craftingStation.name);
            Assert.Equal(3, recipe.m_minStationLevel);
            Configs.CraftMapItemEnabled.Value = false;
            Assert.Empty(recipe.m_resources);
        }
        finally
        {
            Configs.CraftMapItemEnabled.Value = true;
            Configs.CraftParchmentResources.Value = old;
            Configs.CraftParchmentCraftingStation.Value = "ArtisanTable";
            Configs.CraftParchmentCraftingStationLevel.Value = 1;
        }
    }

    [Fact]
    public void WriteAtTableMakesMapItem()
    {
        var table = Table(new Vector3(10, 0, 10));
        Host.Spawn("portal_wood", new Vector3(20, 0, 10));
        Host.Spawn("Cart", new Vector3(10, 0, 20));
        Seconds(1f);
        Give("ZenMapParchment", 2);
        var map = Write(table, "my <b>$home</b>");
        Assert.NotNull(map);
        var d = map.m_customData;
        Assert.Equal("My Home", d["ZenMap_label"]);
        Assert.Equal("1234", d["ZenMap_seed"]);
        Assert.Equal(1, Inv.GetItem("ZenMapParchment", -1, true).m_stack);
        Assert.Equal("Viking", map.m_crafterName);
        Assert.Equal("Map synced", Center);
        Assert.Equal(2, MapLocationPins.DeserializePins(d["ZenMap_pins"]).Count);
    }

    private string[] Markers() => Enumerable.Range(0, Minimap.instance.m_pinRootLarge.childCount).Select(Minimap.instance.m_pinRootLarge.GetChild)
        .Where(t => t).Select(t => t.Find("Name").GetComponent<TMPro.TMP_Text>().text).ToArray();

    [Fact]
    public void UseMapItemShowsItsAreaAndPinsAndMapKeyReopensIt()
    {
        var table = Table(new Vector3(10, 0, 10));
        var portal = Host.Spawn("portal_wood", new Vector3(20, 0, 10));
        Seconds(1f);
        Give("ZenMapParchment");
        var map = Write(table, "home");
        ZNetScene.instance.Destroy(portal);
        Minimap.instance.AddPin(new Vector3(15, 0, 10), Minimap.PinType.Icon0, "camp", true, false);
        Player.transform.position = new Vector3(2000, 0, 2000);
        InventoryGui.instance.Show(null);
        InventoryGui.instance.m_playerGrid.OnRightClick(map);
        Assert.Equal(Minimap.MapMode.Large, Minimap.instance.m_mode);
        Assert.True(Minimap.instance.IsExplored(new Vector3(10, 0, 10)));
        Assert.False(Minimap.instance.IsExplored(Player.transform.position));
        Seconds(0.1f);
        Assert.Equal(new[] { "camp", "Unnamed region" }, Markers().Select(n => n.Split('\0')[0]).OrderBy(n => n));
        Assert.Equal(Guid.Parse(map.m_customData["ZenMap_id"]).ToString("N"), Player.m_customData["ZenMap_LastUsedMapID"]);
        InventoryGui.instance.Hide();
        ZInput.PressDown("Map");
        Seconds(0.1f);
        Assert.Equal(Minimap.MapMode.None, Minimap.instance.m_mode);
    }
}
