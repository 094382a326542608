/*
 * Covers the map pin item used on signs: its configurable recipe, the icon chooser it opens,
 * refusal indoors, the sign hover prompt, removal with the pin item or a hammer, and confirmation
 * and labels on the large map. Sign spawns a sign 10 and 20 units out at the player's height and
 * sets it as the hovered object, which UseItem then acts on. Pinned bundles the steps most tests
 * need: use one pin item, click a chooser entry, wait, then find the pin through the sign's ZDO
 * with MapTrack.FindPin.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenMap.Example;

namespace ZenMap.Tests;

public class SignPinTests : WorldTest
{
    private Sign Sign(string text = null)
    {
        Sign sign = Host.Spawn("sign", new Vector3(10, Player.transform.position.y, 20)).GetComponent<Sign>();
        if (text != null) sign.SetText(text);
        Player.m_hovering = sign.gameObject;
        return sign;
    }

    private Inventory Inv => Player.GetInventory();
    private ItemDrop.ItemData Add(string name, int n) => Inv.AddItem(ObjectDB.instance.GetItemPrefab(name), n);
    /// <summary>
    /// Adds n items and returns the single stack, so Pins(0) only reads the current count.
    /// </summary>
    private ItemDrop.ItemData Pins(int n) { Add(MapPin.PrefabName, n); return Inv.GetItem(MapPin.PrefabName, isPrefabName: true); }
    /// <summary>
    /// The chooser is searched among inactive children too, so it resolves while closed.
    /// </summary>
    private static VariantDialog Dialog => Hud.instance.m_rootObject.GetComponentsInChildren<VariantDialog>(true).Single(d => d.name == "ZenMap_PinSelect");
    private void Use(ItemDrop.ItemData item) { Player.UseItem(null, item, false); Seconds(0.1f); }
    private static Minimap.PinData PinOf(Sign sign) => MapTrack.FindPin(sign.m_nview.GetZDO());
    private static string Center => MessageHud.instance.m_centerText;

    private Minimap.PinData Pinned(Sign sign, int index = 0)
    {
        Use(Pins(1));
        Dialog.OnClicked(index);
        Seconds(0.1f);
        return PinOf(sign);
    }

    [Fact]
    public void MapPinItemHasRecipeReappliedOnConfigChange()
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(MapPin.PrefabName);
        Recipe recipe = ObjectDB.instance.GetRecipe(prefab.GetComponent<ItemDrop>().m_itemData);
        // The same Recipe instance is checked before and after the config change, so the rule
        // edits it in place rather than replacing it.
        Assert.Equal((2, null, 1), (recipe.m_amount, recipe.m_craftingStation, recipe.m_minStationLevel));
        Assert.Equal(new[] { "BronzeNails", "LeatherScraps" }, recipe.m_resources.Select(r => r.m_resItem.name));
        var entries = new BepInEx.Configuration.ConfigEntryBase[] { Configs.CraftMapPinStation, Configs.CraftMapPinStationLevel,
            Configs.CraftMapPinAmount, Configs.CraftMapPinStackSize, Configs.CraftMapPinResources };
        try
        {
            object[] values = { "Workbench", 3, 5, 20, new Zen.Lib.Config.StringList { "Wood:4" } };
            // Entries and values pair up by index, and finally sets every entry back to its
            // default for the other tests.
            for (int i = 0; i < entries.Length; i++) entries[i].BoxedValue = values[i];
            Assert.Equal(("piece_workbench", 3, 5), (recipe.m_craftingStation.name, recipe.m_minStationLevel, recipe.m_amount));
            Assert.Equal(20, prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize);
            Assert.Equal(("Wood", 4), recipe.m_resources.Select(r => (r.m_resItem.name, r.m_amount)).Single());
        }
        finally { foreach (var entry in entries) entry.BoxedValue = entry.DefaultValue; }
    }

    [Fact]
    public void PinChooserAddsLabelledPinAndUsesOneMapPin()
    {
        Sign sign = Sign("Mine");
        ItemDrop.ItemData pins = Pins(3);
        InventoryGui.instance.Show(null);
        Use(pins);
        // Using the item closes the inventory screen, yet InventoryGui.IsVisible stays true while
        // the chooser is open.
        Assert.False(InventoryGui.instance.m_isVisible);
        Assert.True(MapPinSelect.IsOpen && InventoryGui.IsVisible());
        // The chooser holds 42 entries, and the first shows the Icon3 sprite. Clicking entry 1
        // gives the pickaxe pin labelled with the sign text and uses one of three items.
        Assert.Equal(42, Dialog.m_elements.Count);
        Assert.Equal(Minimap.instance.GetSprite(Minimap.PinType.Icon3), Dialog.m_elements[0].transform.Find("Button").GetComponent<UnityEngine.UI.Image>().sprite);
        Dialog.OnClicked(1);
        Seconds(0.1f);
        Assert.False(MapPinSelect.IsOpen);
        Minimap.PinData pin = PinOf(sign);
        Assert.Equal((MapPinIcon.GetPinTypeFromResourceName("pickaxe"), "Mine"), (pin.m_type, pin.GetLabel()));
        Assert.Equal(2, pins.m_stack);
        Assert.Equal("Pin added", Center);
    }

    [Fact]
    public void ChooserClosesOnEscapeGamepadBOrInventoryAndDefaultTextGivesEmptyLabel()
    {
        Sign sign = Sign();
        ItemDrop.ItemData pins = Pins(2);
        // Each of the three ways of closing leaves no pin and keeps both items. The last one opens
        // the inventory, which is hidden after the loop.
        foreach (System.Action close in new System.Action[] { () => ZInput.PressDown("Escape"), () => ZInput.PressDown("JoyButtonB"), () => InventoryGui.instance.Show(null) })
        {
            Use(pins);
            Assert.True(MapPinSelect.IsOpen);
            close();
            Seconds(0.1f);
            Assert.False(MapPinSelect.IsOpen);
            Assert.Null(PinOf(sign));
        }
        InventoryGui.instance.Hide();
        Assert.False(InventoryGui.IsVisible());
        Assert.Equal(2, pins.m_stack);
        // A sign with no text set yields an empty label.
        Assert.Equal("", Pinned(sign).GetLabel());
    }

    [Fact]
    public void IndoorsRefusesPin()
    {
        // At a height of 3500 the player counts as indoors, so the chooser never opens and the
        // item is kept.
        Player.transform.position = new Vector3(0, 3500, 0);
        Sign();
        ItemDrop.ItemData pins = Pins(1);
        Use(pins);
        Assert.False(MapPinSelect.IsOpen);
        Assert.Equal("Pins can't be placed indoors", MessageHud.instance.m_msgQeue.Last().m_text);
        Assert.Equal(1, pins.m_stack);
    }

    [Fact]
    public void HoverMarksPinnedSignAndPromptFollowsInventory()
    {
        Sign sign = Sign();
        // The prompt needs a pin item, or a hammer once the sign is pinned. With neither, the
        // hover keeps the sign line, and HoverItem lists the pin item icon and the pin's own icon.
        Assert.DoesNotContain("pin", sign.GetHoverText());
        Pins(1);
        Assert.EndsWith("Add pin", sign.GetHoverText());
        Minimap.PinData pin = Pinned(sign, 2);
        Assert.EndsWith("Remove pin", sign.GetHoverText());
        Inv.GetAllItems().Clear();
        string text = sign.GetHoverText();
        Assert.Contains("\nSign «\n", text);
        Assert.DoesNotContain("pin", text);
        Assert.Equal(new[] { MapPin.Icon, pin.m_icon }, Zen.Lib.HoverItem.Icons);
        Add("Hammer", 1);
        Assert.EndsWith("Remove pin", sign.GetHoverText());
    }

    [Fact]
    public void PinOrHammerRemovesPinWithRefundOrNoRoom()
    {
        Sign sign = Sign();
        Pinned(sign);
        ItemDrop.ItemData hammer = Add("Hammer", 1);
        // Thirty-one stacks of 50 wood fill the inventory, so the refunded pin has nowhere to go
        // and the removal is refused. Freeing one stack lets the hammer remove the pin and return
        // one item.
        for (int i = 0; i < 31; i++) Add("Wood", 50);
        Use(hammer);
        Assert.Equal("Not enough room", Center);
        Assert.NotNull(PinOf(sign));
        Inv.RemoveItem(Inv.GetAllItems().Last(), 50);
        Use(hammer);
        Assert.Null(PinOf(sign));
        Assert.Equal(1, Pins(0).m_stack);
        Use(hammer);
        // With the pin gone, the hammer has nothing to act on.
        Assert.Equal("$msg_cantuseon", Center);
        try
        {
            Configs.CraftMapPinRefund.Value = false;
            Pinned(sign);
            // With refunds off, using a pin item on a pinned sign removes the pin without using or
            // returning an item, so the stack stays at 2.
            Use(Pins(1));
            Assert.Null(PinOf(sign));
            Assert.Equal(("Removed", 2), (Center, Pins(0).m_stack));
        }
        finally { Configs.CraftMapPinRefund.Value = true; }
    }

    private Minimap.PinData OnLargeMap(Sign sign)
    {
        Player.SetGodMode(true);
        // God mode and a four-second wait come first. Centring the large map on the pin then puts
        // it under the cursor for the steps that follow.
        Seconds(4f);
        Minimap.PinData pin = Pinned(sign);
        Minimap.instance.SetMapMode(Minimap.MapMode.Large);
        Minimap.instance.CenterMap(pin.m_pos);
        Seconds(0.1f);
        return pin;
    }

    [Fact]
    public void RightClickOnMapPinAsksBeforeRemoving()
    {
        Minimap.PinData pin = OnLargeMap(Sign("Camp"));
        // The first pass answers no and the pin stays; the second answers yes and the pin goes.
        // The popup closes either way.
        for (int yes = 0; yes < 2; yes++)
        {
            ZInput.PressDown("Mouse1");
            Seconds(0.1f);
            var popup = (YesNoPopup)UnifiedPopup.s_popups.Peek();
            Assert.Equal(("Remove pin", "Camp\n\nAre you sure?"), (popup.m_header, popup.m_text));
            (yes == 1 ? popup.m_yesCallback : popup.m_noCallback)();
            Seconds(0.1f);
            Assert.Equal(yes == 0, Minimap.instance.m_pins.Contains(pin));
            Assert.False(UnifiedPopup.IsVisible());
        }
    }

    [Fact]
    public void LabelsShowUnderCursorOrWhileKeyHeld()
    {
        Minimap.PinData pin = OnLargeMap(Sign());
        GameObject label = pin.m_NamePinData.PinNameText.gameObject;
        Assert.True(label.activeSelf);
        // Moving the map 100 units takes the pin out from under the cursor and hides its label.
        // Adding the configured key to ZInput.m_keys acts as holding it down, and finally releases
        // it.
        Minimap.instance.CenterMap(pin.m_pos + new Vector3(100, 0, 0));
        Seconds(0.1f);
        Assert.False(label.activeSelf);
        ZInput.m_keys.Add(Configs.InputPinShowLabelsKey.Value);
        try { Seconds(0.1f); Assert.True(label.activeSelf); }
        finally { ZInput.m_keys.Remove(Configs.InputPinShowLabelsKey.Value); }
    }
}
