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
        _t = Host.Spawn("piece_cartographytable", At).GetComponent<MapTable>();
        Engine.RunFrame();
        if (ready) Seconds(1);
        Player.m_hovering = _t.m_readSwitch.gameObject;
        return _t;
    }

    private void Read(bool alt = false, bool hold = false) => Player.Interact(_t.m_readSwitch.gameObject, hold, alt);
    private static void Days(float d) => Engine.RunSeconds(d * 1200, 20f);
    private string Hover(Switch s) { Player.m_hovering = s.gameObject; return Player.GetHoverText(); }
    private static int Fx => Object.FindObjectsOfType<Transform>().Count(x => x.name.StartsWith("vfx_MapWrite"));

    [Fact]
    public void ReadOpensChartedAreaGrowingWithAge()
    {
        Table(false);
        Read();
        Assert.Equal(Minimap.MapMode.None, M.m_mode);
        Seconds(1);
        Read();
        Assert.Equal(Minimap.MapMode.Large, M.m_mode);
        Assert.True(M.IsExplored(At + new Vector3(0, 0, 40)));
        Assert.False(M.IsExplored(At + new Vector3(0, 0, 300)));
        Assert.False(M.IsExplored(Vector3.zero));
        Assert.Equal(Map.Zoom.Max * 0.25f, M.m_largeZoom, 4);
        Assert.Equal(At, M.m_mapCenter);
        M.SetMapMode(Minimap.MapMode.None);
        Days(3.5f);
        Read();
        Assert.Equal(625f, MapLocation.Active.Radius, 0);
        M.SetMapMode(Minimap.MapMode.None);
        Days(4);
        Read();
        Assert.True(M.IsExplored(At + new Vector3(0, 0, 1200)));
    }

    [Fact]
    public void WithoutNoMapTheGamesOwnReadRuns()
    {
        Table();
        ZoneSystem.instance.RemoveGlobalKey("nomap");
        Read();
        Assert.False(MapLocation.InUse);
        Assert.Equal("$msg_alreadysynced", MessageHud.instance.m_centerText);
    }

    [Fact]
    public void OpenTableLocksViewAndInput()
    {
        Table();
        Read();
        ZInput.m_scrollWheel = -1;
        Seconds(0.5f);
        Assert.Equal(Map.Zoom.Max, M.m_largeZoom);
        ZInput.m_scrollWheel = 1;
        ZInput.m_keys.Add(KeyCode.W);
        try { Seconds(10); }
        finally { ZInput.m_scrollWheel = 0; ZInput.m_keys.Clear(); }
        Assert.Equal(Map.Zoom.Min, M.m_largeZoom);
        Assert.Equal(Vector3.zero, Player.transform.position);
        Assert.Equal(At, M.m_mapCenter);
        Player.transform.position = new Vector3(-800, 0, 0);
        Seconds(5);
        Assert.False(M.IsExplored(Player.transform.position));
        Assert.False(M.IsPointVisible(At + new Vector3(0, 0, 300), M.m_mapImageLarge));
        Assert.True(M.IsPointVisible(At, M.m_mapImageLarge));
        int pins = M.m_pins.Count;
        M.ShowPinNameInput(At);
        Assert.Equal(pins, M.m_pins.Count);
        ZInput.PressDown("Map");
        Seconds(0.1f);
        Assert.Equal(Minimap.MapMode.None, M.m_mode);
        Assert.False(MapLocation.InUse);
    }
}
