/*
 * Checks the cartography table as a shared map in a world that has the nomap key set. Reading the
 * table opens a charted area that grows with the table's age, and renaming needs ward access.
 * Hover texts, the locked view and the calendar label all follow the table's state. Table spawns a
 * table at a fixed point, runs a frame and, unless told otherwise, waits three seconds so the
 * table is past its Loading state, then aims the player's hover at the read switch. Days advances
 * game time by 1200 seconds per day, the unit the age test confirms.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenMap.Example;

namespace ZenMap.Tests;

public class MapTableTests : WorldTest
{
    private static Minimap M => Minimap.instance;
    private static readonly Vector3 At = new(800, 0, 0);
    private MapTable _t;

    private MapTable Table(bool ready = true)
    {
        M.SetMapMode(Minimap.MapMode.None);
        _t = Host.Spawn("piece_cartographytable", At).GetComponent<MapTable>();
        Engine.RunFrame();
        if (ready) Seconds(3);
        Player.m_hovering = _t.m_readSwitch.gameObject;
        return _t;
    }

    private void Read(bool alt = false, bool hold = false) => Player.Interact(_t.m_readSwitch.gameObject, hold, alt);
    private static void Days(float d) => Engine.RunSeconds(d * 1200, 20f);
    private string Hover(Switch s) { Player.m_hovering = s.gameObject; return Player.GetHoverText(); }
    /// <summary>
    /// Counts live objects named after the write effect, to show that a rename played it exactly
    /// once.
    /// </summary>
    private static int Fx => Object.FindObjectsOfType<Transform>().Count(x => x.name.StartsWith("vfx_MapWrite"));

    [Fact]
    public void ReadOpensChartedAreaGrowingWithAge()
    {
        Table(false);
        Read();
        // A read before the table is ready must not wipe the player's explored area.
        Assert.DoesNotContain("Reset the explored area to none", Log);
        Seconds(3);
        Read();
        Assert.Equal(Minimap.MapMode.Large, M.m_mode);
        // At about three seconds of age, the charted area reaches 40 from the table but not 300,
        // and nothing near the origin.
        Assert.True(M.IsExplored(At + new Vector3(0, 0, 40)));
        Assert.False(M.IsExplored(At + new Vector3(0, 0, 300)));
        Assert.False(M.IsExplored(Vector3.zero));
        // The view opens at a quarter of the maximum zoom, centred on the table.
        Assert.Equal(Map.Zoom.Max * 0.25f, M.m_largeZoom, 4);
        Assert.Equal(At, M.m_mapCenter);
        M.SetMapMode(Minimap.MapMode.None);
        Days(3.5f);
        Read();
        // After three and a half more days, the charted radius is 625.
        Assert.Equal(625f, MapLocation.Active.Radius, 0);
        M.SetMapMode(Minimap.MapMode.None);
        Days(4);
        Read();
        // Four days later, the area reaches 1200 from the table.
        Assert.True(M.IsExplored(At + new Vector3(0, 0, 1200)));
    }

    [Fact]
    public void WithoutNoMapTheGamesOwnReadRuns()
    {
        Table();
        ZoneSystem.instance.RemoveGlobalKey("nomap");
        Read();
        // The untranslated message key shows that the game's own table handler ran instead of the
        // mod's.
        Assert.Equal("$msg_alreadysynced", MessageHud.instance.m_centerText);
    }

    [Fact]
    public void OpenTableLocksViewAndInput()
    {
        Table();
        Read();
        // Scrolling this way stops at the maximum zoom, and the view stays on the table, so a
        // point 300 away is off screen.
        ZInput.m_scrollWheel = -1;
        Seconds(0.5f);
        Assert.Equal(Map.Zoom.Max, M.m_largeZoom);
        Assert.False(M.IsPointVisible(At + new Vector3(0, 0, 300), M.m_mapImageLarge));
        Assert.True(M.IsPointVisible(At, M.m_mapImageLarge));
        ZInput.m_scrollWheel = 1;
        // Ten seconds of the other scroll direction with W held bring the zoom down to its
        // minimum, while neither the player nor the map centre moves.
        ZInput.m_keys.Add(KeyCode.W);
        try { Seconds(10); }
        finally { ZInput.m_scrollWheel = 0; ZInput.m_keys.Clear(); }
        Assert.Equal(Map.Zoom.Min, M.m_largeZoom);
        Assert.Equal(Vector3.zero, Player.transform.position);
        Assert.Equal(At, M.m_mapCenter);
        // The large map's uv width follows the zoom value.
        Assert.Equal(M.m_largeZoom, M.m_mapImageLarge.uvRect.width);
        // Moving the player while the table map is open does not explore the player's new
        // position.
        Player.transform.position = new Vector3(-800, 0, 0);
        Seconds(5);
        Assert.False(M.IsExplored(Player.transform.position));
        int pins = M.m_pins.Count;
        M.ShowPinNameInput(At);
        // Trying to name a pin adds none while the table map is open.
        Assert.Equal(pins, M.m_pins.Count);
        // The map key closes the table view and ends its use.
        ZInput.PressDown("Map");
        Seconds(0.1f);
        Assert.Equal(Minimap.MapMode.None, M.m_mode);
        Assert.False(MapLocation.InUse);
    }

    [Fact]
    public void HoverTextsFollowAccessAgeCarriedMapAndLoading()
    {
        Table(false);
        Assert.Contains("Loading...", Hover(_t.m_readSwitch));
        Assert.Contains("Loading...", Hover(_t.m_writeSwitch));
        Seconds(3);
        string read = Hover(_t.m_readSwitch);
        Assert.StartsWith("Cartography table\n[<color=yellow><b>E</b></color>] Read map\n[<color=yellow><b>Shift + E</b></color>] Rename", read);
        // At three seconds of age the table still has seven days of charting left. After six more
        // days it shows one, and after the seventh the charting line is gone.
        Assert.EndsWith("Charting: 7 days left</color>", read);
        Assert.Equal("Cartography table\n[<color=yellow><b>E</b></color>] Record discoveries", Hover(_t.m_writeSwitch));
        Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("ZenMap"), 1);
        Assert.EndsWith("] Use item", Hover(_t.m_writeSwitch));
        // Recraft set to Disabled removes the use-item line. The finally puts the entry back to
        // its default.
        Configs.CraftMapItemRecraft.Value = MapRecraftOption.Disabled;
        try { Assert.DoesNotContain("Use item", Hover(_t.m_writeSwitch)); }
        finally { Configs.CraftMapItemRecraft.Value = (MapRecraftOption)Configs.CraftMapItemRecraft.DefaultValue; }
        // A ward at the table takes away rename access, so the hover shows the label Bay instead.
        Host.Spawn("guard_stone", At);
        _t.m_nview.GetZDO().Set(ZDOVars.s_text, "Bay");
        Days(6);
        read = Hover(_t.m_readSwitch);
        Assert.DoesNotContain("Rename", read);
        Assert.Contains(">Bay</color>", read);
        Assert.EndsWith("Charting: 1 day left</color>", read);
        Days(1);
        Assert.EndsWith(">Bay</color>", Hover(_t.m_readSwitch));
    }

    [Fact]
    public void AltUseRenamesWithWardAccessOnly()
    {
        Table();
        // Neither a held alt press nor an alt press on the write switch opens a rename prompt.
        // Only a single alt press on the read switch does.
        Read(alt: true, hold: true);
        Player.Interact(_t.m_writeSwitch.gameObject, false, true);
        Assert.False(TextInput.IsVisible());
        Read(alt: true);
        Assert.True(TextInput.IsVisible());
        // The ZDO is handed to another owner before the label is entered, and the rename takes
        // ownership back.
        _t.m_nview.GetZDO().SetOwner(7);
        TextInput.instance.m_text = new string('x', 60);
        TextInput.instance.OnEnter();
        // A 60-character label is cut to 50.
        Assert.Equal(new string('x', 50), _t.m_nview.GetZDO().GetString(ZDOVars.s_text));
        Assert.True(_t.m_nview.IsOwner());
        Assert.Equal("Rename: " + new string('x', 50), MessageHud.instance.m_msgQeue.Last().m_text);
        Assert.Equal(1, Fx);
        // Inside a ward, the alt press opens the map instead of the prompt.
        Host.Spawn("guard_stone", At);
        Read(alt: true);
        Assert.False(TextInput.IsVisible());
        Assert.True(MapLocation.InUse);
    }

    [Fact]
    public void OwnerSetsEpochAndGodModeAltAgesByADay()
    {
        var other = Host.Spawn("piece_cartographytable", At).GetComponent<ZNetView>();
        other.GetZDO().SetOwner(7);
        Table();
        // The table owned by another peer keeps age zero. Ours, owned here, counts from its spawn,
        // about three seconds.
        Assert.Equal(0, other.GetZDO().GetAgeSeconds());
        double age = _t.m_nview.GetZDO().GetAgeSeconds();
        Assert.InRange(age, 2.5, 3.5);
        ZInput.m_keys.Add(Configs.InputAdminMapTableAccelerateAgeKey.Value);
        try
        {
            // Holding the acceleration key without god mode leaves the age unchanged.
            Read();
            Assert.Equal(age, _t.m_nview.GetZDO().GetAgeSeconds(), 3);
            M.SetMapMode(Minimap.MapMode.None);
            Player.SetGodMode(true);
            Read();
        }
        finally { ZInput.m_keys.Clear(); }
        // In god mode the same read adds one day of 1200 seconds, shows a message and leaves no
        // map open.
        Assert.Equal(age + 1200, _t.m_nview.GetZDO().GetAgeSeconds(), 3);
        Assert.Equal("Map table aged 1 day", MessageHud.instance.m_centerText);
        Assert.False(MapLocation.InUse);
    }

    [Fact]
    public void BiomeLabelShowsGodModeTagLabelAndCalendar()
    {
        Table();
        _t.m_nview.GetZDO().Set(ZDOVars.s_text, "Bay");
        Read();
        Engine.RunFrame();
        // The biome label shows the table label at size 30, followed by the calendar day.
        Assert.StartsWith("<size=30>Bay</size>\r\nCurrent Day 1\r\n", M.m_biomeNameLarge.text);
        Configs.CalendarInitDays.Value = 10;
        Configs.CalendarDaysPerYear.Value = 5;
        try
        {
            Engine.RunFrame();
            // With ten initial days and five days per year, day 1 reads as year 3.
            Assert.Contains("\nCurrent Year 3\r\n", M.m_biomeNameLarge.text);
            Configs.CalendarShow.Value = false;
            Engine.RunFrame();
            // Turning the calendar off leaves only the label line.
            Assert.Equal("<size=30>Bay</size>\r\n", M.m_biomeNameLarge.text);
        }
        finally { Configs.CalendarInitDays.Value = 0; Configs.CalendarDaysPerYear.Value = 0; Configs.CalendarShow.Value = true; }
        M.SetMapMode(Minimap.MapMode.None);
        Player.SetGodMode(true);
        M.SetMapMode(Minimap.MapMode.Large);
        Engine.RunFrame();
        // Reopening in god mode adds a GOD MODE line at the end.
        Assert.EndsWith("\n<color=yellow>GOD MODE</color>", M.m_biomeNameLarge.text);
    }
}
