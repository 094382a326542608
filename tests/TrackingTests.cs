/*
 * Checks pins that follow tracked objects, such as ships, carts, map tables, saddled mounts,
 * tombstones and bonfires. It also covers how pins survive a restart or arrive from a peer, which
 * view shows which pin types and colours, and the server's per-peer tracking interest and client
 * heartbeats. Tracked objects are linked to pins by a Guid stored in their ZDO under GuidVar, and
 * the tests reach pins through the ZDO with FindPin. Ready waits 3.5 seconds after setting god
 * mode so start-up work has run before anything is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenMap.Example;
using static Minimap;
using static ZenMap.Configs;
using VT = ZenMap.MapPinType.VisibleTypes;

namespace ZenMap.Tests;

public class TrackingTests : WorldTest
{
    static readonly int GuidVar = "GUID|".GetStableHashCode();
    static Minimap Map => instance;
    static Vector3 At(float x) => new(x, 0, 0);
    static ZDO Zdo(GameObject go) => go.GetComponent<ZNetView>().GetZDO();
    static PinData PinOf(GameObject go) => Zdo(go).FindPin();
    /// <summary>
    /// Shown is false when there is no pin or no UI element, not only when the element is inactive.
    /// </summary>
    static bool Shown(GameObject go) => PinOf(go)?.m_uiElement?.gameObject.activeSelf == true;
    static void Mode(MapMode mode) { Map.SetMapMode(mode); Seconds(0.1f); }
    ItemDrop.ItemData Give(string item) => Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), 5);
    void Ready(bool god) { Player.SetGodMode(god); Seconds(3.5f); }

    /// <summary>
    /// Spawns a Lox at x 5, marks it tamed in its ZDO and saddles it with a SaddleLox from the
    /// inventory.
    /// </summary>
    GameObject Saddled()
    {
        var lox = Host.Spawn("Lox", At(5));
        Zdo(lox).Set(ZDOVars.s_tamed, true);
        lox.GetComponent<Tameable>().UseItem(Player, Give("SaddleLox"));
        return lox;
    }

    [Fact]
    public void AutoPinFollowsObject()
    {
        Ready(true);
        GameObject karve = Host.Spawn("Karve", At(10));
        Mode(MapMode.Large);
        var pin = PinOf(karve);
        // Moving the ZDO to x 40 moves the pin within a second, and once the ship is destroyed the
        // pin is gone on the next map refresh.
        Assert.Equal(((PinType)258, "$ship_karve"), (pin.m_type, pin.GetLabel()));
        Zdo(karve).SetPosition(At(40));
        Seconds(1f);
        Assert.Equal(40f, pin.m_pos.x, 1);
        ZNetScene.instance.Destroy(karve);
        Mode(MapMode.Large);
        Assert.DoesNotContain(pin, Map.m_pins);
    }

    [Fact]
    public void StartRebuildAndReceivedObjects()
    {
        // The cart ZDO carries a Guid, and a saved pin already has a label built from the same
        // Guid. The rebuild after Ready links them, so FindPin returns that very pin rather than a
        // new one.
        ZDO cart = ZDOMan.instance.CreateNewZDO(At(30), MapTrack.Pin.Cart), table = ZDOMan.instance.CreateNewZDO(At(60), MapTrack.Pin.MapTable);
        var guid = Guid.NewGuid();
        cart.Set(GuidVar, guid.ToByteArray());
        var saved = Map.AddPin(At(30), (PinType)260, MapTrack.CreateTrackingLabel("Cart", guid), true, false);
        Ready(false);
        Assert.Same(saved, cart.FindPin());
        Assert.Equal(PinType.Icon1, table.FindPin().m_type);
        var peer = new ZNetPeer { m_uid = 77 };
        ZDOMan.instance.AddPeer(peer);
        // The package mimics a ZDO sent by peer 77 with the catapult prefab at x 500. Once
        // received, it gets its own pin, making three in all.
        ZPackage data = new(), pkg = new();
        data.Write(MapTrack.Pin.Catapult); data.Write(0);
        pkg.Write(0); pkg.Write(new ZDOID(77, 1)); pkg.Write(1u); pkg.Write(77L); pkg.Write(At(500)); pkg.Write(data); pkg.Write(ZDOID.None);
        ZDOMan.instance.RPC_ZDOData(peer.m_rpc, new ZPackage(pkg.GetArray()));
        Assert.Equal((PinType)260, ZDOMan.instance.GetZDO(new ZDOID(77, 1)).FindPin().m_type);
        Assert.Equal(3, Map.m_pins.Count);
    }

    [Fact]
    public void SaddleTracksMount()
    {
        Ready(false);
        GameObject lox = Saddled();
        Assert.Equal((PinType)263, PinOf(lox).m_type);
        // Dropping the saddle removes the pin and empties the Guid bytes. With only Asksvin
        // tracked, a newly saddled Lox gets no pin.
        Assert.True(lox.GetComponent<Tameable>().DropSaddle(Vector3.zero) && PinOf(lox) == null);
        Assert.Empty(Zdo(lox).GetByteArray(GuidVar));
        With(TrackedMounts, new() { "Asksvin" }, () => Assert.Null(PinOf(Saddled())));
    }

    [Fact]
    public void TombstoneReplacesDeathPin()
    {
        Ready(true);
        Player.OnDeath();
        Mode(MapMode.Large);
        // Death leaves exactly one death pin, labelled Viking.
        Assert.Equal("Viking", Assert.Single(Map.m_pins, p => p.m_type == PinType.Death).GetLabel());
    }

    [Fact]
    public void BonfireShownWhenLit()
    {
        ZoneSystem.instance.RemoveGlobalKey("nomap"); // the small map shows only without nomap
        Ready(false);
        // An unowned bonfire gets no pin, while one with a creator gets an Icon0 pin that stays
        // hidden while unlit.
        Assert.Null(PinOf(Host.Spawn("bonfire", At(20))));
        var fire = Host.Spawn("bonfire", At(10));
        fire.GetComponent<Piece>().SetCreator(1L);
        Mode(MapMode.Small);
        Assert.False(PinOf(fire).m_type != PinType.Icon0 || Shown(fire));
        Give("Wood");
        // Lighting it flags a pin update and shows the pin on the small map. Three seconds later
        // it is hidden again, while the large map in god mode shows it as checked.
        Assert.True(fire.GetComponent<Fireplace>().Interact(Player, false, false) && Map.m_pinUpdateRequired);
        Mode(MapMode.Small);
        Assert.True(Shown(fire));
        Seconds(3f);
        Assert.False(Shown(fire));
        Player.SetGodMode(true);
        Mode(MapMode.Large);
        Assert.True(Shown(fire) && PinOf(fire).m_checked);
        // With the map rule on, the pin stays hidden until the ZDO's Zen_InfiniteFuel flag is set.
        With(ShowBonfiresOnlyWhenLitMap, true, () =>
        {
            Mode(MapMode.Large);
            Assert.False(Shown(fire));
            Zdo(fire).Set("Zen_InfiniteFuel".GetStableHashCode(), true);
            Mode(MapMode.Large);
            Assert.True(Shown(fire));
        });
    }

    [Fact]
    public void PinRulesByView()
    {
        ZoneSystem.instance.RemoveGlobalKey("nomap"); // the small map shows only without nomap
        Ready(false);
        var player = Map.AddPin(At(5), PinType.Player, "", false, false);
        var cart = Host.Spawn("Cart", At(10));
        Mode(MapMode.Small);
        // Without the map item, the compass uses the CompassNoMap table and hides the cart. A pin
        // added before the cart stays last in m_pins.
        Assert.True(Map.m_visibleIconTypes == VT.CompassNoMap && !Shown(cart));
        Assert.Same(player, Map.m_pins.Last());
        Give("ZenMap");
        Mode(MapMode.Small);
        Assert.True(Shown(cart));
        // Sign plus Mount rebuilds the CompassWithMap table and flags a pin update, and the cart
        // pin disappears.
        With(PinShowCompassWithMap, PinOption.Sign | PinOption.Mount, () =>
        {
            var types = VT.CompassWithMap;
            Assert.True(types[263] && types[264] && types[304] && types[3] && !types[260] && !types[9] && Map.m_pinUpdateRequired);
            Mode(MapMode.Small);
            Assert.False(Shown(cart));
        });
        Player.GetInventory().RemoveOneItem(Player.GetInventory().GetItem("ZenMap", -1, true));
        Mode(MapMode.Small);
        // Removing the map item puts back the same CompassNoMap table instance.
        Assert.Same(VT.CompassNoMap, Map.m_visibleIconTypes);
    }

    [Fact]
    public void SteeringHidesShipPins()
    {
        Ready(true);
        GameObject karve = Host.Spawn("Karve", At(10)), cart = Host.Spawn("Cart", At(20));
        var table = Host.Spawn("piece_cartographytable", At(2)).GetComponent<MapTable>();
        // While the karve is steered, its pin stays hidden in both views and the large map shows
        // the ship marker. Reading a map table without god mode swaps that, hiding the marker and
        // showing the pin.
        Player.m_doodadController = karve.GetComponentInChildren<ShipControlls>();
        Mode(MapMode.Small);
        Assert.True(!Shown(karve) && Shown(cart));
        Mode(MapMode.Large);
        Assert.True(Map.m_largeShipMarker.gameObject.activeSelf && !Shown(karve));
        Player.SetGodMode(false);
        table.m_readSwitch.Interact(Player, false, false);
        Mode(MapMode.Large);
        Assert.True(!Map.m_largeShipMarker.gameObject.activeSelf && Shown(karve));
        Mode(MapMode.Small);
    }

    [Fact]
    public void PinColoursByKind()
    {
        Ready(true);
        GameObject lox = Saddled(), cart = Host.Spawn("Cart", At(10));
        Player.OnDeath();
        PinData boss = Map.AddPin(At(3), PinType.Boss, "", true, false), special = Map.AddPin(At(4), PinType.Icon2, "", true, false);
        Mode(MapMode.Small);
        // Configured colours are matched in order to the death, boss, saddled mount, cart and
        // Icon2 pins. With colours off, the cart pin is white.
        Assert.Equal(new[] { PinColorDeath, PinColorBoss, PinColorPrivate, PinColorShared, PinColorSpecial }.Select(c => c.Value),
            new[] { Map.m_pins.Single(p => p.m_type == PinType.Death), boss, PinOf(lox), PinOf(cart), special }.Select(p => p.m_iconElement.color));
        With(PinColorEnabled, false, () => { Mode(MapMode.Small); Assert.Equal(Color.white, PinOf(cart).m_iconElement.color); });
    }

    [Fact]
    public void ServerTrackingInterest()
    {
        // The cart at x 1000 reaches peer 9's sync list at first and again 4 seconds on. A
        // heartbeat from uid 9 keeps it there 4 seconds later, but 6.1 seconds after the heartbeat
        // it is dropped. Adding and removing the peer again also clears it.
        ZNet.m_openServer = true;
        Ready(false);
        ZDO cart = Zdo(Host.Spawn("Cart", At(1000)));
        var peer = new ZNetPeer { m_uid = 9 };
        ZNet.instance.m_peers.Add(peer);
        ZDOMan.instance.AddPeer(peer);
        var zp = ZDOMan.instance.m_peers.Last();
        var list = new List<ZDO>();
        bool Sent(float wait) { Seconds(wait); ZDOMan.instance.CreateSyncList(zp, list); return list.Contains(cart); }
        Assert.True(Sent(0f) && Sent(4f));
        ZRoutedRpc.instance.m_functions["RPC_MapPeerTrackingInterestHeartbeat".GetStableHashCode()].DynamicInvoke(9L);
        Assert.True(Sent(4f));
        Assert.False(Sent(2.1f));
        ZDOMan.instance.AddPeer(peer);
        ZDOMan.instance.RemovePeer(peer);
        Assert.False(Sent(0f));
    }

    [Fact]
    public void ClientHeartbeats()
    {
        // The log count is cumulative: three warnings after 4 seconds of the large map as a
        // client, and none added on the small map or as server.
        int Beats(MapMode mode) { Mode(mode); Seconds(4f); return Log.Count(l => l.StartsWith("Only the server should")); }
        Seconds(1f);
        try { ZNet.m_isServer = false; Assert.Equal(3, Beats(MapMode.Large)); Assert.Equal(3, Beats(MapMode.Small)); }
        finally { ZNet.m_isServer = true; }
        Assert.Equal(3, Beats(MapMode.Large));
    }

    [Fact]
    public void LegacyData()
    {
        // Each call creates a ZDO with prefab hash 1 and 16 bytes under GuidVar, then waits for
        // the start-up scan. By default the data is kept and counted; with RemoveLegacyData on, a
        // restart clears it.
        ZDO Legacy() { ZDO zdo = ZDOMan.instance.CreateNewZDO(At(0), 1); zdo.Set(GuidVar, new byte[16]); Seconds(3.5f); return zdo; }
        Assert.Equal(16, Legacy().GetByteArray(GuidVar).Length);
        Assert.Contains("Legacy ZenMap data found in 1 ZDOs", Log);
        With(RemoveLegacyData, true, () =>
        {
            Host.StopWorld();
            Host.StartWorld();
            Assert.Empty(Legacy().GetByteArray(GuidVar));
            Assert.Contains("Legacy ZenMap data removed from 1 ZDOs", Log);
        });
    }
}
