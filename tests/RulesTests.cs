/*
 * Runs ZenMap's rule settings inside a live test world: who may build map tables, PvP hiding of
 * the public position, pings and shouts, boss reveal modes, nomap handling, the Maps help page,
 * and live config changes across a plugin reload. The tests drive the game's own singletons
 * directly. They advance time with Seconds or Engine.RunFrame, so each check reads state only
 * after the plugin's periodic updates have had a chance to run. Config changes go through With, so
 * the shared entries are put back for the next test.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using static Xunit.Assert;
using static Talker.Type;
using static ZenMap.PinBoss.RevealMode;
using ZenMap.Example;
using Object = UnityEngine.Object;
using C = ZenMap.Configs;

namespace ZenMap.Tests;

public class RulesTests : WorldTest
{
    /// <summary>
    /// Sets each entry in turn, runs act, then restores every entry in finally, even if act or a
    /// later assignment throws. Old values are all read before any assignment, so an entry listed
    /// twice still ends on its original value.
    /// </summary>
    private static void With(Action act, params (ConfigEntryBase e, object v)[] set)
    {
        object[] old = set.Select(s => s.e.BoxedValue).ToArray();
        try { foreach (var (e, v) in set) e.BoxedValue = v; act(); }
        finally { for (int i = 0; i < set.Length; i++) set[i].e.BoxedValue = old[i]; }
    }

    [Fact]
    public void AdminOnlyMapTable()
    {
        // Pointing m_buildPieces at the hammer's table makes UpdateAvailablePiecesList rebuild
        // m_availablePieces from it, and Has then searches that list by the piece's name token.
        PieceTable hammer = Player.m_buildPieces = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<PieceTable>();
        Piece table = hammer.m_pieces[0].GetComponent<Piece>();
        bool Has(string name = "$piece_cartographytable") { Player.UpdateAvailablePiecesList(); return hammer.m_availablePieces.Exists(p => p.m_name == name); }
        True(Has());
        With(() =>
        {
            // With the admin-only rule on, the table drops out of a normal player's list while the
            // sign stays available.
            False(Has());
            True(Has("$piece_sign"));
            // God mode brings the table back. Disabling the prefab's first piece then hides it
            // again, so this check relies on that piece being the table. The shared prefab is
            // re-enabled in finally.
            Player.SetGodMode(true);
            True(Has());
            table.m_enabled = false;
            try { False(Has()); }
            finally { table.m_enabled = true; }
        }, (C.BuildMapTableAdminOnly, true));
    }

    [Fact]
    public void PvPStealthAndPlayerList()
    {
        ZNet net = ZNet.instance;
        // The loopback peer routes the PlayerList send back into RPC_PlayerList, so net.m_players
        // shows what other players would receive.
        var loopback = new ZRpc();
        loopback.Register("PlayerList", net.RPC_PlayerList);
        net.m_peers.Add(new ZNetPeer { m_refPos = new Vector3(5, 0, 7), m_rpc = { m_remote = loopback } });
        Player.transform.position = new Vector3(10, 0, 20);
        // Waits just over a second before reading the flag, giving the plugin's update time to
        // apply the current PvP and god state.
        bool Public() { Seconds(1.1f); return net.m_publicReferencePosition; }
        Player.SetPVP(true);
        False(Public());
        // Even while the position is hidden publicly, the list still carries both the local player
        // at (10,0,20) and the peer at (5,0,7).
        Equal(new[] { new Vector3(10, 0, 20), new Vector3(5, 0, 7) }, net.m_players.Select(p => p.m_position));
        Player.SetPVP(false);
        True(Public());
        // God mode does not force the flag back on: after it is turned off by hand, it stays off.
        Player.SetGodMode(true);
        net.SetPublicReferencePosition(false);
        False(Public());
        Player.SetGodMode(false);
        Player.SetPVP(true);
        // With PvP on again, only turning the stealth rule off keeps the position public.
        With(() => True(Public()), (C.PinPvPStealth, false));
    }

    [Fact]
    public void PingsAndShoutPins()
    {
        Chat chat = Chat.instance;
        Minimap map = Minimap.instance;
        // Messages come from sender 9 at (50,0,50) unless another id is given.
        void Say(Talker.Type type, long id = 9) => chat.OnNewChatMessage(null, id, new Vector3(50, 0, 50), type, "O", "hi");
        while (!Map.IsMapReady) Engine.RunFrame();
        Say(Ping);
        // With the map closed, a ping produces no world text, while a shout produces one and shows
        // it.
        Empty(chat.GetPingWorldTexts());
        Say(Shout);
        True(Single(chat.GetShoutWorldTexts()).m_gui.activeSelf);
        Engine.RunFrame();
        map.SetMapMode(Minimap.MapMode.Large);
        Say(Ping);
        // On the large map the ping text exists but stays inactive. No shout pin is added until
        // god mode, after which exactly one appears in m_shoutPins.
        False(Single(chat.GetPingWorldTexts()).m_gui.activeSelf);
        Engine.RunFrame();
        DoesNotContain(map.m_pins, p => p.m_type == Minimap.PinType.Shout);
        Player.SetGodMode(true);
        Engine.RunFrame();
        Single(map.m_shoutPins);
        map.SetMapMode(Minimap.MapMode.None);
        // With the in-world hiding rule off, a ping from sender 8 ends up as the last text and is
        // visible.
        With(() => Say(Ping, 8), (C.HideMapPingInWorld, false));
        True(chat.GetPingWorldTexts().Last().m_gui.activeSelf);
    }

    [Fact]
    public void BossReveal()
    {
        // The altar sits at x 2000, the near vegvisir at x 1000, and the far one at x -2000, which
        // is 4000 units away.
        var altar = new Vector3(2000, 0, 0);
        ZoneSystem.instance.m_locationInstances.Add(new ZoneSystem.LocationInstance { m_name = "Eikthyrnir", m_position = altar });
        GameObject near = Host.Spawn("Vegvisir_Eikthyr", altar / 2), far = Host.Spawn("Vegvisir_Eikthyr", -altar);
        bool Reveals(PinBoss.RevealMode mode, GameObject vegvisir)
        {
            // Each call interacts under one reveal mode, then removes any boss pin found at the
            // altar so the next call starts without it.
            With(() => Player.Interact(vegvisir, false, false), (C.PinBossReveal, mode));
            Minimap.PinData pin = Minimap.instance.m_pins.Find(p => p.m_type == Minimap.PinType.Boss && p.m_pos == altar);
            if (pin != null) Minimap.instance.RemovePin(pin);
            return pin != null;
        }
        True(Reveals(Anywhere, far));
        False(Reveals(NearOnly, far));
        True(Reveals(NearOnly, near));
        False(Reveals(Never, near));
    }

    [Fact]
    public void NoMapSettings()
    {
        // The world starts with the NoMap modifier, and god mode alone does not lift it while
        // GodModeMapEnabled is off.
        Contains("World modifier enabled: NoMap", Log);
        Player.SetGodMode(true);
        With(() => Seconds(1.1f), (C.GodModeMapEnabled, false));
        True(Game.m_noMap);
        Minimap.MapMode Mode() { Seconds(1.1f); return Minimap.instance.m_mode; } // the small map follows nomap
        Equal(Minimap.MapMode.Small, Mode());
        Player.SetGodMode(false);
        Equal(Minimap.MapMode.None, Mode());
        // Restarting with AutoSetNoMap off leaves the global key unset, so the small map returns
        // for a normal player.
        Host.StopWorld();
        With(() => Host.StartWorld(), (C.AutoSetNoMap, false));
        Equal(Minimap.MapMode.Small, Mode());
        False(ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoMap));
        False(Game.m_noMap);
    }

    [Fact]
    public void HelpListsRulesThatAreOn()
    {
        string help = "";
        TextsDialog texts = InventoryGui.instance.m_textsDialog;
        // Rebuilds the dialog texts and keeps only the Maps topic. Lists matches a rule key only
        // when it sits between a closing and an opening tag.
        void Help() { texts.Setup(Player); help = texts.m_texts.Single(t => t.m_topic == "Maps").m_text; }
        bool Lists(ConfigEntryBase rule) => help.Contains($">{rule.Definition.Key}<");
        // The shown group is listed at default values and the hidden group is not. The first
        // flipping With changes every one of them, including turning PinColorEnabled off to drop
        // the private pin colour, and the two groups swap.
        ConfigEntryBase[] shown = { C.PinColorPrivate, C.ShowMapClouds, C.CraftMapItemRecraft, C.ShowBonfiresOnlyWhenLitCompass, C.CraftMapPinRefund,
            C.PinPvPBlind, C.PinPvPStealth, C.HideMapPingInWorld, C.HideShoutPings }, hidden = { C.BuildMapTableAdminOnly, C.CalendarDaysPerYear, C.ShowBonfiresOnlyWhenLitMap };
        Help();
        Contains("Use cartography tables", help);
        All(shown, r => True(Lists(r)));
        DoesNotContain(hidden, Lists);
        With(Help, (C.BuildMapTableAdminOnly, true), (C.CalendarDaysPerYear, 40), (C.ShowBonfiresOnlyWhenLitMap, true), (C.PinColorEnabled, false),
            (C.ShowMapClouds, MapType.None), (C.CraftMapItemRecraft, MapRecraftOption.Disabled), (C.ShowBonfiresOnlyWhenLitCompass, false),
            (C.CraftMapPinRefund, false), (C.PinPvPBlind, false), (C.PinPvPStealth, false), (C.HideMapPingInWorld, false), (C.HideShoutPings, false));
        All(hidden, r => True(Lists(r)));
        DoesNotContain(shown, Lists);
        // With every pin view set to PinOption.Sign alone, neither bonfire rule is listed, even
        // with the map one turned on.
        object sign = PinOption.Sign;
        With(Help, (C.PinShowMapTable, sign), (C.PinShowMapItem, sign), (C.PinShowCompassNoMap, sign), (C.PinShowCompassWithMap, sign),
            (C.ShowBonfiresOnlyWhenLitMap, true));
        False(Lists(C.ShowBonfiresOnlyWhenLitCompass) || Lists(C.ShowBonfiresOnlyWhenLitMap));
    }

    [Fact]
    public void LiveConfigShutdownAndHotRestore()
    {
        // Each With checks that a rule takes effect at once, and the line after it checks the
        // restore. The map table drops Death pins under Sign only, and an empty tracked-mount list
        // drops Lox.
        int lox = "Lox".GetStableHashCode(), death = (int)Minimap.PinType.Death;
        With(() => False(MapPinType.VisibleTypes.MapTable[death]), (C.PinShowMapTable, PinOption.Sign));
        True(MapPinType.VisibleTypes.MapTable[death]);
        With(() => DoesNotContain(lox, MapTrack.Pin.Mounts), (C.TrackedMounts, new Zen.Lib.Config.StringList()));
        Contains(lox, MapTrack.Pin.Mounts);
        With(() => Contains("Remove existing fog cache", Log), (C.DisableFogCache, true));
        Contains(Log, l => l.StartsWith("Initialize tex"));
        while (!Map.IsMapReady) Engine.RunFrame();
        Log.Clear(); Object.Destroy(Host.Plugin.gameObject); // reloaded: a rebuilt ZenMap.dll, the same bytes with a new module id
        byte[] dll = File.ReadAllBytes(typeof(Plugin).Assembly.Location), mvid = typeof(Plugin).Module.ModuleVersionId.ToByteArray();
        // The module id bytes are located in the file image and overwritten with a fresh Guid
        // before Assembly.Load.
        Guid.NewGuid().ToByteArray().CopyTo(dll, dll.AsSpan().IndexOf(mvid));
        // The loaded plugin is destroyed right after AddComponent, so only its start-up and
        // shutdown run. Its texture start-up line must still reach the log cleared above.
        Object.Destroy(new GameObject().AddComponent(Assembly.Load(dll).GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null)).gameObject);
        Contains(Log, l => l.StartsWith("Initialize tex"));
        // A fresh plugin from this assembly takes over Host.Plugin and, like the first, survives
        // scene loads.
        Object.DontDestroyOnLoad((Host.Plugin = new GameObject().AddComponent<Plugin>()).gameObject);
        Material mat = Minimap.instance.m_mapLargeShader;
        // Reads the width of the large map shader's cloud texture one frame later. It is 1 with
        // the default setting while reading the table, 64 with MapType.All, and 64 again once the
        // world stops.
        int Clouds() { Engine.RunFrame(); return mat.GetTexture(Shader.PropertyToID("_CloudTex")).width; }
        var table = Host.Spawn("piece_cartographytable", new Vector3(100f, 0f, 0f)).GetComponent<MapTable>();
        Engine.RunFrame();
        Player.Interact(table.m_readSwitch.gameObject, false, false);
        Equal(1, Clouds());
        With(() => Equal(64, Clouds()), (C.ShowMapClouds, MapType.All));
        Equal(1, Clouds());
        Host.StopWorld();
        Equal(64, Clouds());
        // Stopping the world unregisters the tracking heartbeat RPC.
        False(ZRoutedRpc.instance.m_functions.ContainsKey("RPC_MapPeerTrackingInterestHeartbeat".GetStableHashCode()));
        Host.StartWorld(); Engine.RunFrame(); // a new world after a logout with the table's view open
        // After the restart, the table view is no longer in use and the map centres on the local
        // player.
        Equal((false, Player.m_localPlayer.transform.position), (MapLocation.InUse, Minimap.instance.m_mapCenter));
    }
}
