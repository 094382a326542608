/*
 * Runs a live world through the whole life of a map item: crafting its parchment, writing it at a
 * cartography table, recrafting it, opening it, renaming it and carrying it. The helpers chain
 * game calls into these steps. Table spawns a table and lets a second of game time pass. Give adds
 * items. Write presses the table's write switch and types a label into the text input. Map
 * combines them to hand back a finished map. Tests that change config entries restore them in
 * finally blocks, so a failed assertion leaves no changed setting behind.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zen.Lib;
using ZenMap.Example;

namespace ZenMap.Tests;

public class MapItemTests : WorldTest
{
    private Inventory Inv => Player.GetInventory();
    private static string C => MessageHud.instance.m_centerText;
    private static TextInput P => TextInput.instance;
    private static InventoryGrid G => InventoryGui.instance.m_playerGrid;
    private static Minimap Mm => Minimap.instance;
    /// <summary>
    /// Looks the item up by prefab name and gives null once no parchment is left, which the write
    /// test asserts after both parchments are used.
    /// </summary>
    private ItemDrop.ItemData Parchment => Inv.GetItem("ZenMapParchment", -1, true);

    private MapTable Table(float x)
    {
        var t = Host.Spawn("piece_cartographytable", new Vector3(x, 0, 10)).GetComponent<MapTable>();
        Seconds(1f);
        return t;
    }

    private void Give(string prefab, int n = 1) => Inv.AddItem(ObjectDB.instance.GetItemPrefab(prefab), n);
    private static void Enter(string text)
    {
        // Asserting the prompt first makes a refused interaction fail here, instead of typing into
        // a text input that is not open.
        Assert.True(TextInput.IsVisible());
        P.m_text = text;
        P.OnEnter();
    }

    private ItemDrop.ItemData Write(MapTable t, string label)
    {
        Player.Interact(t.m_writeSwitch.gameObject, false, false);
        Enter(label);
        // LastOrDefault picks the newest map item, or null when the table refused the write.
        return Inv.GetAllItems().LastOrDefault(MapItem.IsMapItem);
    }

    private ItemDrop.ItemData Map(string label = "home") { Give("ZenMapParchment"); return Write(Table(10), label); }
    /// <summary>
    /// The short run after the press lets the input be handled before the caller asserts.
    /// </summary>
    private static void Key() { ZInput.PressDown("Map"); Seconds(0.05f); }

    [Fact]
    public void CraftingItemsAndParchmentRecipeFollowConfig()
    {
        var map = ObjectDB.instance.GetItemPrefab("ZenMap").GetComponent<ItemDrop>().m_itemData.m_shared;
        Assert.Equal((10, 10), (map.m_variants, map.m_icons.Length));
        var r = ObjectDB.instance.m_recipes.First(r => r.m_item.name == "ZenMapParchment");
        // Resources are joined with spaces, and the station name and level follow with no
        // separator. Resin:2 at level 3 gives "Resin:2piece_artisanstation3", and an empty
        // resource list gives just "piece_artisanstation3".
        string Res() => string.Join(" ", r.m_resources.Select(q => $"{q.m_resItem.name}:{q.m_amount}")) + r.m_craftingStation?.name + r.m_minStationLevel;
        Assert.Equal("Resin:4 Guck:3 MeadPoisonResist:2 LoxPelt:1piece_artisanstation1", Res());
        try
        {
            Configs.CraftParchmentResources.Value = new() { "Resin:2" };
            Configs.CraftParchmentCraftingStationLevel.Value = 3;
            Assert.Equal("Resin:2piece_artisanstation3", Res());
            Configs.CraftMapItemEnabled.Value = false;
            Assert.Equal("piece_artisanstation3", Res());
            Host.StopWorld(); // a setting changed at the main menu holds in the next world
            Configs.CraftMapItemEnabled.Value = true;
            Host.StartWorld();
            // Only the enabled flag was changed at the menu, and the resources set in the earlier
            // world still hold after the restart.
            Assert.Equal("Resin:2piece_artisanstation3", Res());
        }
        finally
        {
            // Goes through BoxedValue so that one loop can reset entries of different value types
            // to their defaults.
            foreach (var e in new BepInEx.Configuration.ConfigEntryBase[] { Configs.CraftMapItemEnabled, Configs.CraftParchmentResources,
                         Configs.CraftParchmentCraftingStationLevel }) e.BoxedValue = e.DefaultValue;
        }
    }

    [Fact]
    public void WriteAtTableMakesMapItemFromParchment()
    {
        var t = Table(10);
        Host.Spawn("portal_wood", new Vector3(20, 0, 10));
        Host.Spawn("Cart", new Vector3(10, 0, 20));
        Seconds(1f);
        Give("ZenMapParchment", 2);
        // The label's markup and $ sign are dropped and each word is capitalised, giving "My
        // Home". The pins asserted next, Icon1 then Icon4, are read back from the map's serialized
        // pin data, written after a portal and a cart were placed near the table.
        var map = Write(t, "my <b>$home</b>");
        var d = map.m_customData;
        Assert.Equal(("My Home", "1234", "Viking", 0), (d["ZenMap_label"], d["ZenMap_seed"], map.m_crafterName, map.m_variant));
        Assert.Equal(new[] { Minimap.PinType.Icon1, Minimap.PinType.Icon4 }, MapLocationPins.DeserializePins(d["ZenMap_pins"]).Select(p => p.Type));
        // Each map uses one of the two parchments.
        Assert.Equal((1, "Map synced"), (Parchment.m_stack, C));
        // A second map gets variant 1 where the first had 0, and it uses up the last parchment.
        Assert.Equal(1, Write(t, "b").m_variant);
        Assert.Null(Parchment);
    }

    [Fact]
    public void WriteRefusesWithoutParchmentRoomOrPermission()
    {
        var t = Table(10);
        Player.Interact(t.m_writeSwitch.gameObject, false, false);
        Assert.Equal("You don't have any Map parchment", C);
        Give("ZenMapParchment");
        // Thirty-one rag chests, which do not stack, plus the parchment fill all 32 slots of the
        // player inventory.
        for (var i = 0; i < 31; i++) Give("ArmorRagsChest");
        Write(t, "x");
        // The refused write keeps the parchment.
        Assert.Equal(("Not enough room", 1), (C, Parchment.m_stack));
        Configs.CraftMapItemEnabled.Value = false;
        // With map crafting off, the write switch neither accepts the interaction nor opens the
        // text input.
        try { Assert.False(Player.Interact(t.m_writeSwitch.gameObject, false, false) || TextInput.IsVisible()); }
        finally { Configs.CraftMapItemEnabled.Value = true; }
    }

    [Fact]
    public void RecraftFollowsRecraftOption()
    {
        // The tables stand 300 apart on x, which is the distance the refusal message names.
        var (a, b) = (Table(10), Table(310));
        Give("ZenMapParchment");
        var id = Write(a, "a").m_customData["ZenMap_id"];
        // Sets the recraft option, points the hover at a table's write switch and uses the only
        // carried item, the map. The result says whether the label prompt opened.
        bool Use(MapTable t, MapRecraftOption o)
        {
            Configs.CraftMapItemRecraft.Value = o;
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
            // Cancelling leaves the map unchanged for the next call.
            P.OnCancel();
            Assert.True(Use(b, MapRecraftOption.AnyTable));
            Enter("b");
        }
        finally { Configs.CraftMapItemRecraft.Value = MapRecraftOption.OriginTable; }
        var d = Inv.GetAllItems().Single().m_customData;
        // Recrafting at the other table relabels the map, gives it a new id and records the new
        // table's position, whose x is 310.
        Assert.Equal(("B", false), (d["ZenMap_label"], id == d["ZenMap_id"]));
        Assert.Contains("310", d["ZenMap_position"]);
    }

    [Fact]
    public void UseMapItemShowsItsAreaAndPinsOrAlien()
    {
        var portal = Host.Spawn("portal_wood", new Vector3(20, 0, 10));
        var map = Map();
        // The portal is removed before the map is opened, and the camp pin is added only after the
        // map was written.
        ZNetScene.instance.Destroy(portal);
        Mm.AddPin(new Vector3(15, 0, 10), Minimap.PinType.Icon0, "camp", true, false);
        InventoryGui.instance.Show(null);
        G.OnRightClick(map);
        // Right-clicking the map in the open inventory opens the minimap with the area around the
        // map's table explored and a far point still hidden.
        Assert.True(Minimap.IsOpen() && Mm.IsExplored(new Vector3(10, 0, 10)) && !Mm.IsExplored(new Vector3(900, 0, 0)));
        Seconds(0.1f);
        // Pin label texts are cut at the first '\0' and sorted, so the check does not depend on
        // pin order.
        var marks = Mm.m_pinRootLarge.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text.Split('\0')[0]).Order();
        Assert.Equal(new[] { "camp", "Unnamed region" }, marks);
        Mm.SetMapMode(Minimap.MapMode.None);
        // A seed different from the one written for this world makes the map foreign. It is
        // refused with a message and the minimap stays closed.
        map.m_customData["ZenMap_seed"] = "1";
        G.OnRightClick(map);
        Assert.Equal(("This map is from another world", Minimap.MapMode.None), (C, Mm.m_mode));
    }

    [Fact]
    public void MapKeyOpensLastUsedOrAnyMapOrSaysMissing()
    {
        // With no map carried, the key only shows a message.
        Key();
        Assert.Equal("You have no map", C);
        Map("a");
        Key();
        Assert.Equal("A", MapLocation.Active.Label);
        Key();
        // The asserts show that the map opened by the key after using map b is b, the last one
        // used, rather than a, the first one written.
        Player.UseItem(Inv, Map("b"), true);
        Key();
        Key();
        Assert.Equal("B", MapLocation.Active.Label);
        Key();
        // With the inventory open, the key press ends with no map in use.
        InventoryGui.instance.Show(null);
        Key();
        Assert.False(MapLocation.InUse);
    }

    [Fact]
    public void TooltipShowsLabelAndDayAndSplitRenames()
    {
        var m = Map();
        var tip = InventoryGui.instance.m_tooltip;
        G.CreateItemTooltip(m, tip);
        Assert.Matches("Home<.*\n.*>Day 1<", tip.m_text);
        Assert.Equal("Rename", KeyHint.GetLabel(HintName.Use));
        var id = m.m_customData["ZenMap_id"];
        // A foreign seed does not block renaming, but afterwards the tooltip says the map is from
        // another world.
        m.m_customData["ZenMap_seed"] = "1";
        // A split click opens the rename prompt filled with the current label.
        G.OnLeftClick(m, InventoryGrid.Modifier.Split);
        Assert.Equal("Home", P.m_text);
        Enter(" <i>far $away</i>");
        // Renaming cleans the label the same way writing does, and it also gives the map a new id.
        Assert.Equal(("Far Away", false), (m.m_customData["ZenMap_label"], id == m.m_customData["ZenMap_id"]));
        G.CreateItemTooltip(m, tip);
        Assert.Contains("another world", tip.m_text);
    }

    [Fact]
    public void CarriedMapSwitchesCompassPins()
    {
        var m = Map();
        Seconds(0.05f);
        // Assert.Same checks the exact array instance the mod assigns, not just equal contents.
        Assert.Same(MapPinType.VisibleTypes.CompassWithMap, Mm.m_visibleIconTypes);
        InventoryGui.instance.Show(null);
        G.OnLeftClick(m, InventoryGrid.Modifier.Drop);
        Seconds(0.05f);
        Assert.Same(MapPinType.VisibleTypes.CompassNoMap, Mm.m_visibleIconTypes);
        // The map goes straight into the inventory's list, bypassing the add path, so only the
        // spawn handler can notice it.
        Inv.m_inventory.Add(m);
        Player.OnSpawned();
        Assert.True(InventoryCheck.HaveMap);
    }
}
