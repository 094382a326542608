using System;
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
    }
}
