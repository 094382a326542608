using System;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using ZenMap.Example;

namespace ZenMap.Tests;

public class RulesTests : WorldTest
{
    private static void With<T>(ConfigEntry<T> entry, T value, Action act)
    {
        T old = entry.Value;
        entry.Value = value;
        try { act(); }
        finally { entry.Value = old; }
    }

    [Fact]
    public void MapTableIsAdminOnlyOutsideGodModeOtherPiecesFollowTheGame()
    {
        PieceTable hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<PieceTable>();
        Player.m_buildPieces = hammer;
        Piece table = hammer.m_pieces[0].GetComponent<Piece>();
        bool Has(string name) { Player.UpdateAvailablePiecesList(); return hammer.m_availablePieces.Exists(p => p.m_name == name); }
        Assert.True(Has("$piece_cartographytable"));
        With(Configs.BuildMapTableAdminOnly, true, () =>
        {
            Assert.False(Has("$piece_cartographytable"));
            Assert.True(Has("$piece_sign"));
            Player.SetGodMode(true);
            Assert.True(Has("$piece_cartographytable"));
            table.m_enabled = false;
            try { Assert.False(Has("$piece_cartographytable")); }
            finally { table.m_enabled = true; }
        });
    }

    [Fact]
    public void PvPStealthHidesOwnPositionAndPlayerListAlwaysCarriesPositions()
    {
        ZNet net = ZNet.instance;
        var loopback = new ZRpc();
        loopback.Register("PlayerList", net.RPC_PlayerList);
        net.m_peers.Add(new ZNetPeer { m_uid = 7, m_playerName = "Other", m_refPos = new Vector3(5, 0, 7), m_rpc = { m_remote = loopback } });
        Player.transform.position = new Vector3(10, 0, 20);
        Player.SetPVP(true);
        Seconds(1.1f);
        Assert.False(net.m_publicReferencePosition);
        Assert.Equal(new[] { new Vector3(10, 0, 20), new Vector3(5, 0, 7) }, net.m_players.Select(p => p.m_position));
        Player.SetPVP(false);
        Seconds(1.1f);
        Assert.True(net.m_publicReferencePosition);
        Player.SetGodMode(true);
        net.SetPublicReferencePosition(false);
        Seconds(1.1f);
        Assert.False(net.m_publicReferencePosition);
        Player.SetGodMode(false);
        Player.SetPVP(true);
        With(Configs.PinPvPStealth, false, () => Seconds(1.1f));
        Assert.True(net.m_publicReferencePosition);
    }

    [Fact]
    public void PingsHiddenInWorldWhileMapClosedShoutPinsOffLargeMapExceptGodMode()
    {
        Chat chat = Chat.instance;
        Minimap map = Minimap.instance;
        void Say(Talker.Type type, long id = 9) => chat.OnNewChatMessage(null, id, new Vector3(50, 0, 50), type, "Other", "hey");
        while (!Map.IsMapReady) Engine.RunFrame();
        Say(Talker.Type.Ping);
        Assert.Empty(chat.GetPingWorldTexts());
        Say(Talker.Type.Shout);
        Assert.True(Assert.Single(chat.GetShoutWorldTexts()).m_gui.activeSelf);
        map.SetMapMode(Minimap.MapMode.Large);
        Say(Talker.Type.Ping);
        Assert.False(Assert.Single(chat.GetPingWorldTexts()).m_gui.activeSelf);
        Engine.RunFrame();
        Assert.Empty(map.m_shoutPins);
        Assert.DoesNotContain(map.m_pins, p => p.m_type == Minimap.PinType.Shout);
        Player.SetGodMode(true);
        Engine.RunFrame();
        Assert.Single(map.m_shoutPins);
        Player.SetGodMode(false);
        map.SetMapMode(Minimap.MapMode.None);
        With(Configs.HideMapPingInWorld, false, () => Say(Talker.Type.Ping, 8));
        Assert.True(chat.GetPingWorldTexts().Single(w => w.m_talkerID == 8).m_gui.activeSelf);
    }

    [Fact]
    public void BossRevealFollowsNeverAnywhereNearOnly()
    {
        ZoneSystem.instance.m_locationInstances.Add(new ZoneSystem.LocationInstance { m_name = "Eikthyrnir", m_position = new Vector3(2000, 0, 0) });
        GameObject near = Host.Spawn("Vegvisir_Eikthyr", new Vector3(1000, 0, 0)), far = Host.Spawn("Vegvisir_Eikthyr", new Vector3(-2000, 0, 0));
        bool Reveals(PinBoss.RevealMode mode, GameObject vegvisir)
        {
            bool added = false;
            With(Configs.PinBossReveal, mode, () => Player.Interact(vegvisir, false, false));
            foreach (Minimap.PinData pin in Minimap.instance.m_pins.Where(p => p.m_type == Minimap.PinType.Boss).ToList())
            {
                added = pin.m_pos == new Vector3(2000, 0, 0);
                Minimap.instance.RemovePin(pin);
            }
            return added;
        }
        Assert.True(Reveals(PinBoss.RevealMode.Anywhere, far));
        Assert.False(Reveals(PinBoss.RevealMode.NearOnly, far));
        Assert.True(Reveals(PinBoss.RevealMode.NearOnly, near));
        Assert.False(Reveals(PinBoss.RevealMode.Never, near));
    }

    [Fact]
    public void NoMapIsAnnouncedAndFollowsItsSettings()
    {
        Assert.Contains("World modifier enabled: NoMap", Log);
        With(Configs.GodModeMapEnabled, false, () =>
        {
            Player.SetGodMode(true);
            Seconds(1.1f);
            Assert.True(Game.m_noMap);
        });
        Host.StopWorld();
        With(Configs.AutoSetNoMap, false, () => Host.StartWorld());
        Seconds(1.1f);
        Assert.False(ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoMap));
        Assert.False(Game.m_noMap);
    }

    [Fact]
    public void HelpPageListsOnlyRulesThatAreOn()
    {
        string Help()
        {
            InventoryGui.instance.m_textsDialog.Setup(Player);
            return InventoryGui.instance.m_textsDialog.m_texts.Single(t => t.m_topic == "Maps").m_text;
        }
        string help = Help();
        Assert.Contains("Use cartography tables", help);
        Assert.DoesNotContain(">Map Table - Admin Only<", help);
        ConfigEntryBase[] rules = { Configs.CalendarDaysPerYear, Configs.ShowBonfiresOnlyWhenLitMap };
        Assert.All(rules, rule => Assert.DoesNotContain($">{rule.Definition.Key}<", help));
        With(Configs.BuildMapTableAdminOnly, true, () => With(Configs.CalendarDaysPerYear, 40,
            () => With(Configs.ShowBonfiresOnlyWhenLitMap, true, () => help = Help())));
        Assert.Contains(">Map Table - Admin Only<", help);
        Assert.All(rules, rule => Assert.Contains($">{rule.Definition.Key}<", help));
        var bools = new[] { Configs.ShowBonfiresOnlyWhenLitCompass, Configs.CraftMapItemEnabled, Configs.CraftMapPinRefund, Configs.PinPvPBlind,
            Configs.PinPvPStealth, Configs.HideMapPingInWorld, Configs.HideShoutPings };
        Assert.All(bools, rule => With(rule, false, () => Assert.DoesNotContain($">{rule.Definition.Key}<", Help())));
        With(Configs.PinShowMapTable, PinOption.Sign, () => With(Configs.PinShowMapItem, PinOption.Sign, () => With(Configs.PinShowCompassNoMap,
            PinOption.Sign, () => With(Configs.PinShowCompassWithMap, PinOption.Sign, () => help = Help()))));
        Assert.DoesNotContain(">Show Bonfires Only When Lit - Compass<", help);
        With(Configs.PinColorEnabled, false, () => Assert.DoesNotContain(">Color Private<", Help()));
        With(Configs.ShowMapClouds, MapType.None, () => Assert.DoesNotContain(">Show Map - Clouds<", Help()));
    }

    [Fact]
    public void ConfigChangesApplyLiveShutdownRestoresAndHotRestoreRebuilds()
    {
        int lox = "Lox".GetStableHashCode();
        With(Configs.PinShowMapTable, Configs.PinShowMapTable.Value & ~PinOption.Tombstone,
            () => Assert.False(MapPinType.VisibleTypes.MapTable[(int)Minimap.PinType.Death]));
        Assert.True(MapPinType.VisibleTypes.MapTable[(int)Minimap.PinType.Death]);
        With(Configs.TrackedMounts, new Zen.Lib.Config.StringList { "Asksvin" }, () => Assert.DoesNotContain(lox, MapTrack.Pin.Mounts));
        Assert.Contains(lox, MapTrack.Pin.Mounts);
        With(Configs.DisableFogCache, true, () => Assert.Contains("Remove existing fog cache", Log));
        Assert.Contains(Log, l => l.StartsWith("Initialize texture"));
        Log.Clear();
        typeof(Plugin).GetMethod("HotRestore", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Host.Plugin, null);
        Assert.Contains(Log, l => l.StartsWith("Initialize texture"));
        Host.StopWorld();
        Assert.DoesNotContain(ZRoutedRpc.instance.m_functions.Keys, key => key == "RPC_MapPeerTrackingInterestHeartbeat".GetStableHashCode());
    }
}
