using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zen.Lib;
using Zen.Lib.Config;
using ZenMap.Example;

namespace ZenMap.Tests;

public class MapItemTests : WorldTest
{
    private Inventory Inv => Player.GetInventory();
    private static string Center => MessageHud.instance.m_centerText;
    private static TextInput Prompt => TextInput.instance;
    private static InventoryGrid Grid => InventoryGui.instance.m_playerGrid;

    private MapTable Table(float x)
    {
        var table = Host.Spawn("piece_cartographytable", new Vector3(x, 0, 10)).GetComponent<MapTable>();
        Seconds(1f);
        return table;
    }

    private void Give(string prefab, int n = 1) => Inv.AddItem(ObjectDB.instance.GetItemPrefab(prefab), n);

    private static void Enter(string text)
    {
        Assert.True(TextInput.IsVisible());
        Prompt.m_text = text;
        Prompt.OnEnter();
    }

    private ItemDrop.ItemData Write(MapTable table, string label)
    {
        Player.Interact(table.m_writeSwitch.gameObject, false, false);
        Enter(label);
        return Inv.GetAllItems().LastOrDefault(i => i.IsMapItem());
    }

    private string[] Markers() => Enumerable.Range(0, Minimap.instance.m_pinRootLarge.childCount).Select(Minimap.instance.m_pinRootLarge.GetChild)
        .Where(t => t).Select(t => t.Find("Name").GetComponent<TMPro.TMP_Text>().text.Split('\0')[0]).OrderBy(n => n).ToArray();

    [Fact]
    public void CraftingItemsAndParchmentRecipeFollowConfig()
    {
        var map = ObjectDB.instance.GetItemPrefab("ZenMap").GetComponent<ItemDrop>().m_itemData.m_shared;
        Assert.Equal(10, map.m_variants);
        Assert.Equal(10, map.m_icons.Length);
        var recipe = ObjectDB.instance.m_recipes.First(r => r.m_item.name == "ZenMapParchment");
        string Res() => string.Join(" ", recipe.m_resources.Select(r => $"{r.m_resItem.name}:{r.m_amount}"));
        Assert.Equal("piece_artisanstation", recipe.m_craftingStation.name);
        Assert.Equal("Resin:4 Guck:3 MeadPoisonResist:2 LoxPelt:1", Res());
        var old = Configs.CraftParchmentResources.Value;
        try
        {
            Configs.CraftParchmentResources.Value = new StringList { "Resin:2", "Nope:1", "Guck" };
            Configs.CraftParchmentCraftingStation.Value = "Workbench";
            Configs.CraftParchmentCraftingStationLevel.Value = 3;
            Assert.Equal("Resin:2", Res());
            Assert.Equal(("piece_workbench", 3), (recipe.m_craftingStation.name, recipe.m_minStationLevel));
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
    public void WriteAtTableMakesMapItemFromParchment()
    {
        var table = Table(10);
        Host.Spawn("portal_wood", new Vector3(20, 0, 10));
        Host.Spawn("Cart", new Vector3(10, 0, 20));
        Seconds(1f);
        Give("ZenMapParchment", 2);
        var map = Write(table, "my <b>$home</b>");
        var d = map.m_customData;
        Assert.Equal(("My Home", "1234", "Viking", 0), (d["ZenMap_label"], d["ZenMap_seed"], map.m_crafterName, map.m_variant));
        Assert.Equal(new[] { Minimap.PinType.Icon1, Minimap.PinType.Icon4 }, MapLocationPins.DeserializePins(d["ZenMap_pins"]).Select(p => p.Type));
        Assert.Equal(1, Inv.GetItem("ZenMapParchment", -1, true).m_stack);
        Assert.Equal("Map synced", Center);
        Assert.Equal(1, Write(table, "b").m_variant);
        Assert.Null(Inv.GetItem("ZenMapParchment", -1, true));
    }

    [Fact]
    public void WriteRefusesWithoutParchmentRoomOrPermission()
    {
        var table = Table(10);
        Player.Interact(table.m_writeSwitch.gameObject, false, false);
        Assert.Equal("You don't have any Map parchment", Center);
        Give("ZenMapParchment");
        for (var i = 0; i < 31; i++) Give("ArmorRagsChest");
        Write(table, "x");
        Assert.Equal("Not enough room", Center);
        Assert.NotNull(Inv.GetItem("ZenMapParchment", -1, true));
        Configs.CraftMapItemEnabled.Value = false;
        try { Assert.False(Player.Interact(table.m_writeSwitch.gameObject, false, false)); }
        finally { Configs.CraftMapItemEnabled.Value = true; }
        Assert.False(TextInput.IsVisible());
    }

    [Fact]
    public void RecraftFollowsRecraftOption()
    {
        var (a, b) = (Table(10), Table(310));
        Give("ZenMapParchment");
        var map = Write(a, "a");
        bool Use(MapTable t, MapRecraftOption option)
        {
            Configs.CraftMapItemRecraft.Value = option;
            Player.m_hovering = t.m_writeSwitch.gameObject;
            Player.UseItem(Inv, Inv.GetAllItems().Single(), false);
            return TextInput.IsVisible();
        }
        try
        {
            Assert.False(Use(a, MapRecraftOption.Disabled));
            Assert.False(Use(b, MapRecraftOption.OriginTable));
            Assert.Equal("Too far: 300", MessageHud.instance.m_msgQeue.Last().m_text);
            Assert.True(Use(a, MapRecraftOption.OriginTable));
            Prompt.OnCancel();
            Assert.True(Use(b, MapRecraftOption.AnyTable));
            Enter("b");
        }
        finally { Configs.CraftMapItemRecraft.Value = MapRecraftOption.OriginTable; }
        var item = Inv.GetAllItems().Single();
        Assert.NotEqual(map.m_customData["ZenMap_id"], item.m_customData["ZenMap_id"]);
        Assert.Equal(("B", "{\"x\":310.0,\"y\":0.0,\"z\":10.0}"), (item.m_customData["ZenMap_label"], item.m_customData["ZenMap_position"]));
    }

    [Fact]
    public void UseMapItemShowsItsAreaAndPinsOrAlien()
    {
        var table = Table(10);
        var portal = Host.Spawn("portal_wood", new Vector3(20, 0, 10));
        Seconds(1f);
        Give("ZenMapParchment");
        var map = Write(table, "home");
        ZNetScene.instance.Destroy(portal);
        Minimap.instance.AddPin(new Vector3(15, 0, 10), Minimap.PinType.Icon0, "camp", true, false);
        Player.transform.position = new Vector3(2000, 0, 2000);
        InventoryGui.instance.Show(null);
        Grid.OnRightClick(map);
        Assert.Equal(Minimap.MapMode.Large, Minimap.instance.m_mode);
        Assert.True(Minimap.instance.IsExplored(new Vector3(10, 0, 10)));
        Assert.False(Minimap.instance.IsExplored(Player.transform.position));
        Seconds(0.1f);
        Assert.Equal(new[] { "camp", "Unnamed region" }, Markers());
        Assert.Equal(Guid.Parse(map.m_customData["ZenMap_id"]).ToString("N"), Player.m_customData["ZenMap_LastUsedMapID"]);
        Minimap.instance.SetMapMode(Minimap.MapMode.None);
        map.m_customData["ZenMap_seed"] = "1";
        Grid.OnRightClick(map);
        Assert.Equal("This map is from another world", Center);
        Assert.Equal(Minimap.MapMode.None, Minimap.instance.m_mode);
    }
}
