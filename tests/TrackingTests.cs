using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenMap.Example;

namespace ZenMap.Tests;

public class TrackingTests : WorldTest
{
    static readonly int GuidVar = "GUID|".GetStableHashCode();
    static Minimap Map => Minimap.instance;
    static ZDO Zdo(GameObject go) => go.GetComponent<ZNetView>().GetZDO();
    static Minimap.PinData PinOf(GameObject go) => Zdo(go).FindPin();
    static bool Shown(GameObject go) => PinOf(go)?.m_uiElement?.gameObject.activeSelf == true;

    static GameObject Build(string prefab, Vector3 pos)
    {
        GameObject go = Host.Spawn(prefab, pos);
        go.GetComponent<Piece>().SetCreator(1L);
        return go;
    }

    static ZDO Receive(string prefab, Guid guid)
    {
        var peer = new ZNetPeer { m_uid = 77 };
        ZDOMan.instance.AddPeer(peer);
        var zdo = new ZDO();
        zdo.SetPrefab(prefab.GetStableHashCode());
        zdo.Set(GuidVar, guid.ToByteArray());
        var data = new ZPackage();
        zdo.Serialize(data);
        var pkg = new ZPackage();
        pkg.Write(0);
        pkg.Write(new ZDOID(77, 1));
        pkg.Write(1u);
        pkg.Write(77L);
        pkg.Write(new Vector3(500, 0, 0));
        pkg.Write(data);
        pkg.Write(ZDOID.None);
        ZDOMan.instance.RPC_ZDOData(peer.m_rpc, new ZPackage(pkg.GetArray()));
        return ZDOMan.instance.GetZDO(new ZDOID(77, 1));
    }

    [Fact]
    public void AutoPinFollowsObjectAndGoesWithIt()
    {
        Player.SetGodMode(true);
        Seconds(3.5f);
        Map.SetMapMode(Minimap.MapMode.Large);
        GameObject karve = Host.Spawn("Karve", new Vector3(10, 0, 10));
        Seconds(0.2f);
        var pin = PinOf(karve);
        Assert.Equal((Minimap.PinType)258, pin.m_type);
        Assert.Equal("$ship_karve", pin.GetLabel());
        Zdo(karve).SetPosition(new Vector3(40, 0, 10));
        Seconds(1f);
        Assert.Equal(40f, pin.m_pos.x, 1);
        ZNetScene.instance.Destroy(karve);
        Seconds(0.2f);
        Assert.DoesNotContain(pin, Map.m_pins);
    }

    [Fact]
    public void StartRebuildTiesSavedPinsAndPinsReceivedObjects()
    {
        ZDO cart = ZDOMan.instance.CreateNewZDO(new Vector3(30, 0, 0), MapTrack.Pin.Cart);
        ZDO table = ZDOMan.instance.CreateNewZDO(new Vector3(60, 0, 0), MapTrack.Pin.MapTable);
        var guid = Guid.NewGuid();
        cart.Set(GuidVar, guid.ToByteArray());
        var saved = Map.AddPin(cart.GetPosition(), (Minimap.PinType)260, MapTrack.CreateTrackingLabel("Cart", guid), true, false);
        Seconds(2f);
        Assert.Null(table.FindPin());
        Seconds(1.5f);
        Assert.Same(saved, cart.FindPin());
        Assert.Equal(Minimap.PinType.Icon1, table.FindPin().m_type);
        Assert.Single(Map.m_pins, p => p.GetGuid() == guid);
        var received = Guid.NewGuid();
        Assert.Equal(received, Receive("Catapult", received).FindPin().GetGuid());
    }

    [Fact]
    public void SaddleTracksMountAndDroppingItStopsTracking()
    {
        Seconds(3.5f);
        GameObject lox = Host.Spawn("Lox", new Vector3(5, 0, 5));
        Zdo(lox).Set(ZDOVars.s_tamed, true);
        var tame = lox.GetComponent<Tameable>();
        var saddle = Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("SaddleLox"), 1);
        Assert.True(tame.UseItem(Player, saddle));
        Assert.Equal((Minimap.PinType)263, PinOf(lox).m_type);
        Assert.True(tame.DropSaddle(Vector3.zero));
        Assert.Null(PinOf(lox));
        Assert.Empty(Zdo(lox).GetByteArray(GuidVar));
        var mounts = Configs.TrackedMounts.Value;
        try
        {
            Configs.TrackedMounts.Value = new Zen.Lib.Config.StringList { "Asksvin" };
            Assert.True(tame.UseItem(Player, Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("SaddleLox"), 1)));
            Assert.Null(PinOf(lox));
        }
        finally { Configs.TrackedMounts.Value = mounts; }
    }

    [Fact]
    public void TombstonePinStandsInsteadOfDeathPin()
    {
        Player.SetGodMode(true);
        Seconds(3.5f);
        Map.SetMapMode(Minimap.MapMode.Large);
        Player.OnDeath();
        Seconds(0.2f);
        var pin = Assert.Single(Map.m_pins, p => p.m_type == Minimap.PinType.Death);
        Assert.Equal("Viking", pin.GetLabel());
        Assert.Equal(MapTrack.Pin.Tombstone, pin.GetPrefabHash());
    }

    [Fact]
    public void BonfirePinShowsOnlyWhileLit()
    {
        Seconds(3.5f);
        Map.SetMapMode(Minimap.MapMode.Small);
        Assert.Null(PinOf(Host.Spawn("bonfire", new Vector3(20, 0, 0))));
        GameObject fire = Build("bonfire", new Vector3(10, 0, 10));
        Seconds(0.1f);
        Assert.Equal(Minimap.PinType.Icon0, PinOf(fire).m_type);
        Assert.False(Shown(fire));
        Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 5);
        Assert.True(fire.GetComponent<Fireplace>().Interact(Player, false, false));
        Assert.True(Map.m_pinUpdateRequired);
        Seconds(0.1f);
        Assert.True(Shown(fire));
        Seconds(3f);
        Assert.False(Shown(fire));
        Player.SetGodMode(true);
        Map.SetMapMode(Minimap.MapMode.Large);
        Seconds(0.1f);
        Assert.True(Shown(fire) && PinOf(fire).m_checked);
        try
        {
            Configs.ShowBonfiresOnlyWhenLitMap.Value = true;
            Seconds(0.1f);
            Assert.False(Shown(fire));
            Zdo(fire).Set("Zen_InfiniteFuel".GetStableHashCode(), true);
            Seconds(0.1f);
            Assert.True(Shown(fire));
        }
        finally { Configs.ShowBonfiresOnlyWhenLitMap.Value = false; }
    }

    [Fact]
    public void VisiblePinTypesFollowModeMapAndRules()
    {
        Seconds(3.5f);
        Map.SetMapMode(Minimap.MapMode.Small);
        GameObject cart = Host.Spawn("Cart", new Vector3(10, 0, 0));
        var player = Map.AddPin(new Vector3(5, 0, 0), Minimap.PinType.Player, "p", false, false);
        Map.AddPin(new Vector3(6, 0, 0), Minimap.PinType.Icon2, "x", false, false);
        Seconds(0.1f);
        Assert.Same(MapPinType.VisibleTypes.CompassNoMap, Map.m_visibleIconTypes);
        Assert.False(Shown(cart));
        Assert.Same(player, Map.m_pins.Last());
        Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("ZenMap"), 1);
        Seconds(0.1f);
        Assert.Same(MapPinType.VisibleTypes.CompassWithMap, Map.m_visibleIconTypes);
        Assert.True(Shown(cart));
        var rule = Configs.PinShowCompassWithMap.Value;
        try
        {
            Configs.PinShowCompassWithMap.Value = PinOption.Sign | PinOption.Mount;
            Assert.True(Map.m_pinUpdateRequired);
            var types = MapPinType.VisibleTypes.CompassWithMap;
            Assert.True(types[263] && types[264] && types[304] && types[(int)Minimap.PinType.Icon3]);
            Assert.False(types[260] || types[(int)Minimap.PinType.Boss] || types[(int)Minimap.PinType.Icon1]);
            Seconds(0.1f);
            Assert.False(Shown(cart));
        }
        finally { Configs.PinShowCompassWithMap.Value = rule; }
        Player.GetInventory().RemoveItem(Player.GetInventory().GetItem("ZenMap", -1, true), 1);
        Seconds(0.1f);
        Assert.Same(MapPinType.VisibleTypes.CompassNoMap, Map.m_visibleIconTypes);
        Player.SetGodMode(true);
        Seconds(0.1f);
        Assert.Same(MapPinType.VisibleTypes.Everything, Map.m_visibleIconTypes);
    }

    [Fact]
    public void SteeringHidesShipMarkerAndOwnPin()
    {
        Player.SetGodMode(true);
        Seconds(3.5f);
        GameObject karve = Host.Spawn("Karve", new Vector3(10, 0, 0));
        GameObject cart = Host.Spawn("Cart", new Vector3(20, 0, 0));
        var table = Host.Spawn("piece_cartographytable", new Vector3(2, 0, 2)).GetComponent<MapTable>();
        Player.m_doodadController = karve.GetComponentInChildren<ShipControlls>();
        Map.SetMapMode(Minimap.MapMode.Small);
        Seconds(0.1f);
        Assert.False(Shown(karve));
        Assert.True(Shown(cart));
        Map.SetMapMode(Minimap.MapMode.Large);
        Seconds(0.1f);
        Assert.True(Map.m_largeShipMarker.gameObject.activeSelf);
        Assert.False(Shown(karve));
        Player.SetGodMode(false);
        table.m_readSwitch.Interact(Player, false, false);
        Seconds(0.1f);
        Assert.Same(MapPinType.VisibleTypes.MapTable, Map.m_visibleIconTypes);
        Assert.False(Map.m_largeShipMarker.gameObject.activeSelf);
        Assert.True(Shown(karve));
    }

    [Fact]
    public void PinColoursByKind()
    {
        Player.SetGodMode(true);
        Seconds(3.5f);
        Map.SetMapMode(Minimap.MapMode.Small);
        GameObject lox = Host.Spawn("Lox", new Vector3(5, 0, 5));
        Zdo(lox).Set(ZDOVars.s_tamed, true);
        lox.GetComponent<Tameable>().UseItem(Player, Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("SaddleLox"), 1));
        GameObject cart = Host.Spawn("Cart", new Vector3(10, 0, 0));
        Player.OnDeath();
        var boss = Map.AddPin(new Vector3(3, 0, 0), Minimap.PinType.Boss, "b", true, false);
        var special = Map.AddPin(new Vector3(4, 0, 0), Minimap.PinType.Icon2, "s", true, false);
        Seconds(0.1f);
        var death = Map.m_pins.Single(p => p.m_type == Minimap.PinType.Death);
        Assert.Equal(Configs.PinColorDeath.Value, death.m_iconElement.color);
        Assert.Equal(Configs.PinColorBoss.Value, boss.m_iconElement.color);
        Assert.Equal(Configs.PinColorPrivate.Value, PinOf(lox).m_iconElement.color);
        Assert.Equal(Configs.PinColorShared.Value, PinOf(cart).m_iconElement.color);
        Assert.Equal(Configs.PinColorSpecial.Value, special.m_iconElement.color);
        try
        {
            Configs.PinColorEnabled.Value = false;
            Seconds(0.1f);
            Assert.Equal(Color.white, PinOf(cart).m_iconElement.color);
        }
        finally { Configs.PinColorEnabled.Value = true; }
    }

    [Fact]
    public void ServerForceSendsTrackedObjectsWhileClientInterested()
    {
        ZNet.m_openServer = true;
        Seconds(3.5f);
        ZDO cart = Zdo(Host.Spawn("Cart", new Vector3(1000, 0, 0)));
        var peer = new ZNetPeer { m_uid = 9, m_playerName = "client" };
        ZNet.instance.m_peers.Add(peer);
        ZDOMan.instance.AddPeer(peer);
        var zp = ZDOMan.instance.m_peers.Last();
        bool Sent()
        {
            var list = new List<ZDO>();
            ZDOMan.instance.CreateSyncList(zp, list);
            return list.Contains(cart);
        }
        Assert.True(Sent());
        Seconds(4f);
        ZRoutedRpc.instance.m_functions["RPC_MapPeerTrackingInterestHeartbeat".GetStableHashCode()].DynamicInvoke(9L);
        Seconds(4f);
        Assert.True(Sent());
        Seconds(2.1f);
        Assert.False(Sent());
        ZDOMan.instance.AddPeer(peer);
        ZDOMan.instance.RemovePeer(peer);
        Assert.False(Sent());
    }

    [Fact]
    public void ClientHeartbeatsOnlyWhileLargeMapOpen()
    {
        const string beat = "Only the server should be receiving these heartbeat messages";
        Seconds(1f);
        try
        {
            ZNet.m_isServer = false;
            Map.SetMapMode(Minimap.MapMode.Large);
            Seconds(4.1f);
            Assert.Equal(3, Log.Count(l => l == beat));
            Map.SetMapMode(Minimap.MapMode.Small);
            Seconds(4.1f);
            Assert.Equal(3, Log.Count(l => l == beat));
        }
        finally { ZNet.m_isServer = true; }
        Map.SetMapMode(Minimap.MapMode.Large);
        Seconds(2.1f);
        Assert.Equal(3, Log.Count(l => l == beat));
    }

    [Fact]
    public void LegacyGuidsOnUntrackedPrefabsReportedThenRemoved()
    {
        ZDO Legacy()
        {
            ZDO zdo = ZDOMan.instance.CreateNewZDO(Vector3.zero, "Hammer".GetStableHashCode());
            zdo.Set(GuidVar, Guid.NewGuid().ToByteArray());
            return zdo;
        }
        ZDO old = Legacy();
        Seconds(3.5f);
        Assert.Contains("Legacy ZenMap data found in 1 ZDOs", Log);
        Assert.Equal(16, old.GetByteArray(GuidVar).Length);
        try
        {
            Configs.RemoveLegacyData.Value = true;
            Host.StopWorld();
            Host.StartWorld();
            old = Legacy();
            Seconds(3.5f);
            Assert.Contains("Legacy ZenMap data removed from 1 ZDOs", Log);
            Assert.Empty(old.GetByteArray(GuidVar));
        }
        finally { Configs.RemoveLegacyData.Value = false; }
    }
}
