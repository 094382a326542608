/*
 * Links in-world objects (ZDOs) to minimap pins through a random Guid. The Guid is stored as 16
 * bytes on the ZDO under ZDOVarGUID, and as 32 hex digits appended to the pin's name after
 * DataDelimiter. Harmony patches on ZDOMan and Minimap keep two dictionaries current: Guid to
 * ZDOID and Guid to PinData, with a PinData-to-Guid parse cache in front of name parsing. Init
 * registers the RPCs and rebuilds the indexes after a 3 s delay; until then _isIndexReady blocks
 * the per-frame UpdatePins, which slides pins toward their ZDO and removes tracked pins whose ZDO
 * is gone. On a server, clients that send a heartbeat every 2 s stay interested for 6 s, and every
 * indexed ZDO is force-sent to them in each sync list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using Splatform;
using UnityEngine;
using UnityEngine.UI;
using Zen.Interop;
using Zen.Lib;
using Logging = Zen.Logging<ZenMap.Plugin>;

namespace ZenMap;

[HarmonyPatch]
internal static class MapTrack
{
    /// <summary>
    /// Maps a prefab hash to its config category; two prefabs can share one, e.g. Raft and Karve
    /// both give SmallBoat. Being a key here is also what makes a ZDO trackable in IsTrackable.
    /// </summary>
    internal static readonly Dictionary<int, PinOption> PinToOption = new()
    {
        { Pin.Sign, PinOption.Sign },
        { Pin.Raft, PinOption.SmallBoat },
        { Pin.Karve, PinOption.SmallBoat },
        { Pin.Longship, PinOption.LargeShip },
        { Pin.Drakkar, PinOption.LargeShip },
        { Pin.Cart, PinOption.Cart },
        { Pin.Catapult, PinOption.WarMachine },
        { Pin.BatteringRam, PinOption.WarMachine },
        { Pin.Tombstone, PinOption.Tombstone },
        { Pin.MapTable, PinOption.MapTable },
        { Pin.Bonfire, PinOption.Bonfire },
        { Pin.PortalWood, PinOption.Portal },
        { Pin.PortalStone, PinOption.Portal }
    };

    /// <summary>
    /// Stable hashes of prefab names, compared with ZDO.GetPrefab() and the keys of PinToOption.
    /// </summary>
    public static class Pin
    {
        public static readonly int Sign = "sign".GetStableHashCode();
        public static readonly int Tombstone = "Player_tombstone".GetStableHashCode();
        public static readonly int MapTable = "piece_cartographytable".GetStableHashCode();
        public static readonly int Bonfire = "bonfire".GetStableHashCode();
        public static readonly int Raft = "Raft".GetStableHashCode();
        public static readonly int Karve = "Karve".GetStableHashCode();
        public static readonly int Longship = "VikingShip".GetStableHashCode();
        public static readonly int Drakkar = "VikingShip_Ashlands".GetStableHashCode();
        public static readonly int Cart = "Cart".GetStableHashCode();
        public static readonly int Catapult = "Catapult".GetStableHashCode();
        public static readonly int BatteringRam = "BatteringRam".GetStableHashCode();
        public static readonly int PortalWood = "portal_wood".GetStableHashCode();
        public static readonly int PortalStone = "portal_stone".GetStableHashCode();
        /// <summary>
        /// Starts empty. Hashes in it count as trackable but are never auto-pinned, and
        /// VerifyMountPins forces their pins to MountPinType.
        /// </summary>
        public static readonly HashSet<int> Mounts = new();
    }

    private const string GuidPrefix = "GUID|";
    /// <summary>
    /// ZDO key under which the 16-byte Guid is stored; an empty byte array at this key means the
    /// ZDO is no longer tracked.
    /// </summary>
    private static readonly int ZDOVarGUID = GuidPrefix.GetStableHashCode();

    /// <summary>
    /// Filled by UpdateIndex(ZDO) from FilterZDO, GetZDO, RPC_ZDOData, TrackZDO and RebuildIndex;
    /// on a server its values are the ZDOs force-sent to interested peers.
    /// </summary>
    private static readonly Dictionary<Guid, ZDOID> GuidIndexZDOID = new();
    /// <summary>
    /// Filled by UpdateIndex(PinData) after Minimap.AddPin and during RebuildIndex; entries are
    /// removed by the Minimap.RemovePin postfix.
    /// </summary>
    private static readonly Dictionary<Guid, Minimap.PinData> GuidIndexPin = new();
    /// <summary>
    /// Keyed by PinData reference and holding only successful parses, so untracked pins are parsed
    /// again on every call. Entries must be removed when a pin is removed; RebuildIndex clears it
    /// entirely.
    /// </summary>
    private static readonly Dictionary<Minimap.PinData, Guid> PinToGuidCache = new();

    /// <summary>
    /// False from Init until the delayed rebuild finishes; UpdatePins does not run while it is
    /// false, so it never reads a half-built index.
    /// </summary>
    private static bool _isIndexReady;

    /// <summary>
    /// A null character followed by '#', placed between the visible label and the Guid text.
    /// </summary>
    private const string DataDelimiter = "\0#";
    /// <summary>
    /// Length of a Guid in "N" format: 32 hex digits with no hyphens.
    /// </summary>
    private static readonly int DataSize = Guid.Empty.ToString("N").Length;

    internal const Minimap.PinType MountPinType = MapPinIcon.Mount;

    /// <summary>
    /// Holds pins whose UI element was positioned by the UpdatePins transpiler; entries are removed
    /// when their marker is destroyed. UpdatePins walks only this set.
    /// </summary>
    private static readonly HashSet<Minimap.PinData> VisiblePins = new();
    private const double GlobalTrackingInterestTimeout = 6.0; // seconds - ensure server retains client interest throughout connection
    private const double GlobalTrackingInterestHeartbeatInterval = 2.0; // seconds
    private const double GlobalTrackingInterestNone = 0.0;

    /// <summary>
    /// Client side: whether heartbeats are being sent, and the Time.timeAsDouble at which the next
    /// one is due.
    /// </summary>
    private static bool _clientWantsGlobalTracking;
    private static double _clientNextTrackingInterestHeartbeat;
    /// <summary>
    /// Server side: peer uid to the Time.timeAsDouble after which that peer's interest has expired.
    /// </summary>
    private static readonly Dictionary<long, double> PeerInterestedInGlobalTrackingUntil = new();

    /// <summary>
    /// Registers both RPCs right away but defers index work for 3 s. VisiblePins is cleared
    /// synchronously, before the delayed callback runs.
    /// </summary>
    internal static void Init()
    {
        Configs.UpdatePinOptions();
        ZRoutedRpc.instance.Register<ZDOID>("RPC_MapStopTrackingZDO", RPC_MapStopTrackingZDO);
        ZRoutedRpc.instance.Register("RPC_MapPeerTrackingInterestHeartbeat", RPC_MapPeerTrackingInterestHeartbeat);
        _isIndexReady = false;
        Logging.Info("Waiting before rebuilding index...");
        // It may take a moment for the Client's ZDO objects to be fully synced from the server
        // If we start building the index too early, the Client's Minimap PinData will point to
        // incorrect ZDO objects
        Timing.Delay(ZenMod<Plugin>.Instance, 3f, () =>
        {
            // RebuildIndex must run first, because SetupAutoPins walks GuidIndexZDOID; the flag is
            // set last so per-frame updates start only on a complete index.
            RebuildIndex();
            SetupAutoPins();
            _isIndexReady = true;
        });
        VisiblePins.Clear();
    }

    /// <summary>
    /// Uses null-conditional calls because ZRoutedRpc.instance may already be gone. The
    /// dictionaries are not cleared here; the next Init's rebuild clears them.
    /// </summary>
    internal static void Shutdown()
    {
        _isIndexReady = false;
        ZRoutedRpc.instance?.Unregister("RPC_MapStopTrackingZDO");
        ZRoutedRpc.instance?.Unregister("RPC_MapPeerTrackingInterestHeartbeat");
    }

    public static PinOption GetPinOption(int prefabHash)
    {
        // An unknown hash gives PinOption.None, including the 0 that GetPrefabHash returns for an
        // untracked pin.
        return PinToOption.TryGetValue(prefabHash, out PinOption result) ? result : PinOption.None;
    }

    private static void SetupAutoPins()
    {
        Logging.Debug("Refreshing AutoPins");
        // Iterates a snapshot because ZDOMan.GetZDO has a postfix that writes back into
        // GuidIndexZDOID, which would change the dictionary being enumerated.
        foreach (ZDOID uid in GuidIndexZDOID.Values.ToArray())
        {
            var zdo = ZDOMan.instance.GetZDO(uid);
            if (zdo == null)
            {
                Logging.Warning($"ZDO is null for ZDOID: {uid} - skipping.");
                continue;
            }
            AutoPinIfReq(zdo);
        }
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.AddPin))]
    private static IEnumerable<CodeInstruction> Minimap_AddPin(IEnumerable<CodeInstruction> codes)
    {
        // Remove the icon filter check in Minimap.AddPin()
        // so pins are always added regardless of the filter
        CodeMatch[] matches =
        {
            new(OpCodes.Ldarg_0),
            new(OpCodes.Ldarg_2),
            new(OpCodes.Call, AccessTools.DeclaredMethod(typeof(Minimap), nameof(Minimap.ToggleIconFilter)))
        };

        // Turns the two argument loads and the ToggleIconFilter call into nops, so nothing is
        // pushed or consumed. ThrowIfInvalid makes the patch fail if the sequence is not found,
        // rather than doing nothing.
        return new CodeMatcher(codes)
            .MatchStartForward(matches)
            .ThrowIfInvalid("Unable to match IL")
            .SetAndAdvance(OpCodes.Nop, null)
            .SetAndAdvance(OpCodes.Nop, null)
            .SetAndAdvance(OpCodes.Nop, null)
            .InstructionEnumeration();
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdatePins))]
    private static void Minimap_UpdatePins(Minimap __instance)
    {
        // Rewrite the Visible Icon Types check to allow more flexibility
        bool isCompassMode = __instance.m_mode != Minimap.MapMode.Large;
        // Checked in priority order: god mode, map item, map table, then compass modes. For
        // example, with no god mode, map item or table, the large map gets Nothing, while the
        // small map gets CompassWithMap or CompassNoMap depending on InventoryCheck.HaveMap.
        Minimap.instance.m_visibleIconTypes = Player.m_localPlayer.InGodMode() ? MapPinType.VisibleTypes.Everything
            : MapLocation.IsMapItem() ? MapPinType.VisibleTypes.MapItem
            : MapLocation.IsMapTable() ? MapPinType.VisibleTypes.MapTable
            : isCompassMode ? InventoryCheck.HaveMap ? MapPinType.VisibleTypes.CompassWithMap : MapPinType.VisibleTypes.CompassNoMap
            : MapPinType.VisibleTypes.Nothing;

        // Put Player Icons in front
        __instance.m_pins.Sort((pinA, pinB) =>
        {
            // The comparison ranks Player pins above all others, so ascending sort moves them to
            // the end of m_pins. Order among the other pins is not preserved, since List.Sort is
            // unstable.
            var staysInFront = pinA.m_type == Minimap.PinType.Player;
            var otherPinStaysInFront = pinB.m_type == Minimap.PinType.Player;

            if (staysInFront != otherPinStaysInFront)
            {
                return staysInFront ? 1 : -1;
            }
            return 0;
        });
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdatePins))]
    private static IEnumerable<CodeInstruction> Minimap_UpdatePins_Transpiler(IEnumerable<CodeInstruction> codes)
    {
        // Its parameters match what the rewritten IL leaves on the stack: the minimap instance,
        // the pin (whose m_pos load was nopped) and loc_0's RawImage.
        bool IsPointVisibleIntercept(Minimap minimap, Minimap.PinData pin, RawImage map)
        {
            if (!minimap.IsPointVisible(pin.m_pos, map))
            {
                return false;
            }

            // Pins that are not bonfires keep the vanilla visibility result.
            if (!IsBonfire(pin, out var zdo)) return true;

            bool isLit = FireplaceUtils.IsLit(zdo);
            // important for Config.ShowBonfiresOnlyWhenLitMap where we need to refresh this bool
            // since IsPointVisible skips position calcs if this is already checked and we don't set it to false
            pin.m_checked = !isLit;
            // For example, with ShowBonfiresOnlyWhenLitMap on, an unlit bonfire on the large map
            // returns false and gets m_checked true; once it is lit it returns true.
            var configToRead = minimap.m_mode == Minimap.MapMode.Large
                ? Configs.ShowBonfiresOnlyWhenLitMap
                : Configs.ShowBonfiresOnlyWhenLitCompass;
            return configToRead.Value == false || isLit;
        }

        RectTransform PinUIElementIntercept(Minimap.PinData pin)
        {
            // Reached only for pins whose anchoredPosition is about to be set, so VisiblePins
            // collects exactly the pins the game placed this update.
            VisiblePins.Add(pin);
            return pin.m_uiElement;
        }

        // Delegates are made only to obtain MethodInfo for the injected call instructions.
        var pointVisibleIntercept = IsPointVisibleIntercept;
        var pinUiElementIntercept = PinUIElementIntercept;

        // replace the IsPointVisible check with a custom method
        CodeMatch[] pointVisibleMatches =
        {
            new(OpCodes.Ldloc_S), // loads pin into stack
            new(OpCodes.Ldfld, AccessTools.DeclaredField(typeof(Minimap.PinData), nameof(Minimap.PinData.m_pos))),
            new(OpCodes.Ldloc_0),
            new(OpCodes.Call, AccessTools.DeclaredMethod(typeof(Minimap), nameof(Minimap.IsPointVisible)))
        };

        // track the point by replacing the uiElement field load with a custom method
        CodeMatch[] uiElementMatches =
        {
            new(OpCodes.Ldloc_S), // loads pin into stack
            new(OpCodes.Ldfld,
                AccessTools.DeclaredField(typeof(Minimap.PinData), nameof(Minimap.PinData.m_uiElement))),
            new(OpCodes.Ldloc_S), // loads anchoredPos
            new(OpCodes.Callvirt,
                AccessTools.DeclaredPropertySetter(typeof(RectTransform), nameof(RectTransform.anchoredPosition)))
        };

        // First rewrite: the m_pos field load is nopped and IsPointVisible is swapped for the
        // intercept. Second rewrite: the m_uiElement field load becomes a call that takes the pin
        // and returns the same RectTransform, so the stack is unchanged.
        return new CodeMatcher(codes)
            .MatchStartForward(pointVisibleMatches)
            .ThrowIfInvalid("Unable to match IL sequence1")
            .Advance(1) // select the field
            .SetAndAdvance(OpCodes.Nop, null) // nop out the field load
            .Advance(1) // select the method call
            .Set(OpCodes.Call, pointVisibleIntercept.Method) // replace method call
            // ---
            .MatchStartForward(uiElementMatches)
            .ThrowIfInvalid("Unable to match IL sequence2")
            .Advance(1) // select the field load
            .SetAndAdvance(OpCodes.Call, pinUiElementIntercept.Method) // replace field load with custom method
            .InstructionEnumeration();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.DestroyPinMarker))]
    private static void Minimap_DestroyPinMarker(Minimap.PinData pin)
    {
        // Keeps VisiblePins from holding pins whose marker no longer exists.
        VisiblePins.Remove(pin);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateDynamicPins))]
    private static void Minimap_UpdateDynamicPins(float dt)
    {
        // The heartbeat runs before the readiness check, so server interest is kept alive during
        // the 3 s delay after Init.
        UpdateClientGlobalTrackingInterestHeartbeat();
        if (!_isIndexReady)
        {
            return;
        }

        UpdatePins(dt);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.AddPin))]
    private static void Minimap_AddPin(Minimap.PinData __result)
    {
        // Indexes the new pin by the Guid parsed from its name; pins without a tracking suffix are
        // not indexed.
        if (__result == null) return;
        UpdateIndex(__result);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.RemovePin), typeof(Minimap.PinData))]
    private static void Minimap_RemovePin(Minimap.PinData pin)
    {
        if (pin is null) return;
        // GetGuid may re-parse and cache the name, so the cache entry is removed after the index
        // entry, not before.
        GuidIndexPin.Remove(pin.GetGuid());
        RemoveFromCache(pin);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(ZDOMan), nameof(ZDOMan.CreateSyncList))]
    private static void ZDOMan_CreateSyncList(ZDOMan __instance, ZDOMan.ZDOPeer peer)
    {
        // Runs only on a multiplayer server and only for peers with unexpired interest. Every
        // indexed ZDO is queued for the peer regardless of its distance.
        if (ZNet.IsSinglePlayer || !ZNet.instance.IsServer()) return;

        if (!PeerWantsGlobalTracking(peer.m_peer)) return;

        Logging.Debug($"Peer is interested in tracking: {peer.m_peer.m_playerName} @ {peer.m_peer.m_refPos.XZY()}");

        foreach (var zdoId in GuidIndexZDOID.Values)
        {
            peer.ForceSendZDO(zdoId);
        }
    }

    private static bool PeerWantsGlobalTracking(ZNetPeer peer)
    {
        // Reading an expired entry also deletes it. For example, a heartbeat at t=100 keeps the
        // peer until t=106; a check at 106.5 removes it and returns false.
        if (!PeerInterestedInGlobalTrackingUntil.TryGetValue(peer.m_uid, out var expirationTime)) return false;
        if (Time.timeAsDouble <= expirationTime) return true;
        ServerSetPeerGlobalTrackingInterest(peer, GlobalTrackingInterestNone);

        return false;
    }

    private static void RPC_MapPeerTrackingInterestHeartbeat(long sender)
    {
        if (!ZNet.instance.IsServer())
        {
            Logging.Warning($"Only the server should be receiving these heartbeat messages");
            return;
        }

        // GetPeer may return null for an unknown sender; ServerSetPeerGlobalTrackingInterest
        // ignores null or not-ready peers.
        ServerSetPeerGlobalTrackingInterest(ZNet.instance.GetPeer(sender), GlobalTrackingInterestTimeout);
    }

    private static void ServerSetPeerGlobalTrackingInterest(ZNetPeer peer, double duration)
    {
        if (peer is null || !peer.IsReady()) return;

        var uid = peer.m_uid;
        // Zero or a negative duration removes the peer entirely; otherwise its expiry becomes now
        // plus duration, replacing any earlier value.
        if (duration <= GlobalTrackingInterestNone)
        {
            Logging.Info($"Removing peer from global tracking interest: {peer.m_playerName} / {uid}");
            PeerInterestedInGlobalTrackingUntil.Remove(uid);
            return;
        }

        PeerInterestedInGlobalTrackingUntil[uid] = Time.timeAsDouble + duration;
    }

    /// <summary>
    /// Does nothing in single player or on the server. Without force, repeating the current value
    /// does nothing. Switching to false sends nothing; the server's window simply runs out.
    /// Switching to true sends a heartbeat at once and schedules the next one 2 s later.
    /// </summary>
    internal static void ClientSetGlobalTrackingInterest(bool wantsTracking, bool force = false)
    {
        if (ZNet.IsSinglePlayer || ZNet.instance.IsServer()) return;
        if (!force && _clientWantsGlobalTracking == wantsTracking) return;

        _clientWantsGlobalTracking = wantsTracking;

        if (!_clientWantsGlobalTracking) return;

        _clientNextTrackingInterestHeartbeat = Time.timeAsDouble + GlobalTrackingInterestHeartbeatInterval;
        ZRoutedRpc.instance.InvokeRoutedRPC("RPC_MapPeerTrackingInterestHeartbeat");
    }

    private static void UpdateClientGlobalTrackingInterestHeartbeat()
    {
        // Called on every dynamic pin update. Sending every 2 s against a 6 s window lets interest
        // survive a late heartbeat or two.
        if (!_clientWantsGlobalTracking || Time.timeAsDouble < _clientNextTrackingInterestHeartbeat) return;
        ClientSetGlobalTrackingInterest(true, true);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(ZDOMan), nameof(ZDOMan.AddPeer))]
    private static void ZDOMan_AddPeer(ZNetPeer netPeer)
    {
        if (!ZNet.instance.IsServer() || ZNet.IsSinglePlayer) return;

        Logging.Info(
            $"Client connected to server. Map pin tracking interest for {netPeer.m_playerName}: {GlobalTrackingInterestTimeout} seconds");

        // A new client gets an initial 6 s window, so its first sync lists already include tracked
        // ZDOs before it sends any heartbeat.
        ServerSetPeerGlobalTrackingInterest(netPeer, GlobalTrackingInterestTimeout);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(ZDOMan), nameof(ZDOMan.RemovePeer))]
    private static void ZDOMan_RemovePeer(ZNetPeer netPeer)
    {
        if (!ZNet.instance.IsServer())
        {
            return;
        }

        // A duration of GlobalTrackingInterestNone removes the departing peer's entry.
        ServerSetPeerGlobalTrackingInterest(netPeer, GlobalTrackingInterestNone);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(ZDOMan), nameof(ZDOMan.HandleDestroyedZDO))]
    private static void ZDOMan_HandleDestroyedZDO(ZDOID uid)
    {
        // The game's own destroy handling still runs after this prefix returns.
        if (Game.instance.IsShuttingDown())
        {
            // This ZDO may not exist in the index. - The game is shutting down, the clients are shifting from whatever
            // map they were at to the Login screen, each running their own copy of the game.
            // So if we Task or Invoke something to run a few frames later the ZDO may not exist and be null.
            return;
        }

        // Runs as a prefix, so the ZDO can usually still be fetched and its Guid read before the
        // game removes it.
        RemoveIndexAndPin(uid, out ZDO _);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(ZDOMan), nameof(ZDOMan.FilterZDO))]
    private static void ZDOMan_FilterZDO(ZDO zdo)
    {
        if (zdo is not null)
        {
            // Every ZDO that passes through FilterZDO is indexed if it carries a Guid.
            UpdateIndex(zdo);
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(ZDOMan), nameof(ZDOMan.GetZDO))]
    private static void ZDOMan_GetZDO(ZDO __result)
    {
        if (__result is not null)
        {
            // Every successful lookup re-indexes the ZDO, including lookups made from this class.
            UpdateIndex(__result);
        }
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(ZDOMan), nameof(ZDOMan.RPC_ZDOData))]
    [HarmonyPriority(Priority.Last)]
    private static IEnumerable<CodeInstruction> ZDOMan_RPC_ZDOData(IEnumerable<CodeInstruction> codes)
    {
        // Indexes each freshly deserialized ZDO and gives it an auto-pin if its prefab qualifies.
        void ApplyIndexIfReq(ZDO zdo)
        {
            // Note: very noisy
            Logging.Debug($"ZDO Received: {zdo.GetPrefabName()} {zdo.GetPosition().XZY()}");
            UpdateIndex(zdo);
            AutoPinIfReq(zdo);
        }

        // add custom method after ZDO is deserialized
        CodeMatch[] matches =
        [
            new(OpCodes.Callvirt, AccessTools.DeclaredMethod(typeof(ZDO), nameof(ZDO.Deserialize))) // ZDO.Deserialize()
        ];

        var applyIndexIntercept = ApplyIndexIfReq;
        // Local slot 12 must hold the ZDO just deserialized in RPC_ZDOData; the injected code
        // passes whatever that slot holds.
        var codeInstructions = new CodeInstruction[]
        {
            new(OpCodes.Ldloc_S, (byte)12), // loads zdo from earlier
            new(OpCodes.Call, applyIndexIntercept.Method) // calls our injected method
        };

        // Priority.Last applies this transpiler after others, and Advance(1) moves past the
        // Deserialize call so the insert lands directly after it.
        return new CodeMatcher(codes)
            .MatchEndForward(matches)
            .ThrowIfInvalid("Unable to match IL sequence")
            .Advance(1)
            .Insert(codeInstructions)
            .InstructionEnumeration();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(ZNetView), nameof(ZNetView.Awake))]
    private static void ZNetView_Awake(ZNetView __instance)
    {
        // Covers objects whose instance spawns on this machine, as long as the view has a ZDO.
        if (!__instance.IsValid()) return;
        AutoPinIfReq(__instance.GetZDO());
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
    private static void Piece_SetCreator(Piece __instance, long uid)
    {
        // frequently we get a SetCreator() call with uid 0 and they're not actually player created
        if (uid == 0) return;

        // Auto-pins a piece once a nonzero creator is set, provided its network view is valid.
        if (__instance.m_nview && __instance.m_nview.IsValid())
        {
            AutoPinIfReq(__instance.m_nview.GetZDO());
        }
    }

    // Pin Extensions

    public static int GetPrefabHash(this Minimap.PinData pin)
    {
        // Returns 0 when the pin has no Guid or its ZDO is not loaded here.
        return pin.TryGetZDO(out var zdo) ? zdo.GetPrefab() : 0;
    }

    /// <summary>
    /// A ZDO is trackable when its prefab is a PinToOption key or a mount; bonfires also need
    /// IsPlayerCreated, so naturally placed bonfires are never tracked.
    /// </summary>
    private static bool IsTrackable(ZDO zdo)
    {
        int hash = zdo.GetPrefab();

        // Only track Bonfires if they are player Created
        if (hash == Pin.Bonfire && !zdo.IsPlayerCreated())
        {
            return false;
        }

        return PinToOption.ContainsKey(hash) || Pin.Mounts.Contains(hash);
    }

    /// <summary>
    /// Signs and mounts are trackable but excluded here, so they get pins only through an explicit
    /// AddPin call.
    /// </summary>
    private static bool IsAutoPinPrefab(ZDO zdo)
    {
        if (!IsTrackable(zdo))
        {
            return false;
        }

        int hash = zdo.GetPrefab();

        // exclusion enforcement
        if (hash == Pin.Sign) return false;
        if (Pin.Mounts.Contains(hash)) return false;

        return true;
    }

    /// <summary>
    /// A dedicated server has no minimap, and AddPin throws there, so it only assigns a Guid. A
    /// client adds an unsaved pin unless the pin index already holds one for this ZDO's Guid.
    /// </summary>
    private static void AutoPinIfReq(ZDO zdo)
    {
        if (!IsAutoPinPrefab(zdo))
        {
            return;
        }

        // Servers should track all pins regardless of player proximity because we can't know what
        // each client is actually loaded that we have to follow the ZDO around as the players move
        // around the world or from the moment loaded into the world.
        if (ZNet.instance.IsDedicated())
        {
            TrackZDO(zdo);
            return;
        }

        Minimap.PinData existingPin = zdo.FindPin();
        if (existingPin != null)
        {
            return;
        }

        Logging.Info($"Adding autopin for ZDO: {zdo.GetPrefabName()} {zdo.m_uid}");
        AddPin(zdo, false);
    }

    private static void RebuildIndex()
    {
        // Check runs before UpdateIndex for each ZDO, so a Guid removed in clean mode is already
        // gone when indexing reads it.
        LegacyDataScan.ResetState();

        Logging.Info("Rebuilding Guid to ZDO index");

        GuidIndexZDOID.Clear();
        foreach (ZDO zdo in ZDOMan.instance.m_objectsByID.Values)
        {
            LegacyDataScan.Check(zdo);
            UpdateIndex(zdo);
            if (ZNet.instance.IsServer() && IsAutoPinPrefab(zdo))
            {
                // The server also gives every auto-pin ZDO a Guid, so clients receive
                // already-tagged objects.
                TrackZDO(zdo);
            }
        }

        LegacyDataScan.ShowResults();
        Logging.Info("Rebuilding Guid to PinData index");

        GuidIndexPin.Clear();
        // The cache is cleared before pins are re-indexed, so every pin name is parsed afresh.
        PinToGuidCache.Clear();
        foreach (Minimap.PinData pin in Minimap.instance.m_pins)
        {
            UpdateIndex(pin);
            VerifyMountPins(pin);
        }
    }

    /// <summary>
    /// Restores the mount icon on a pin whose type was changed. Works only while the pin's ZDO is
    /// loaded; otherwise GetPrefabHash returns 0.
    /// </summary>
    private static void VerifyMountPins(Minimap.PinData pin)
    {
        if (pin.m_type != MountPinType
            && Pin.Mounts.Contains(pin.GetPrefabHash()))
        {
            Logging.Message("Restoring mount pin type for " + pin.GetLabel());
            pin.m_type = MountPinType;
            pin.m_icon = Minimap.instance.GetSprite(pin.m_type);
        }
    }

    /// <summary>
    /// Guid.Empty is never stored as a key. An existing key is overwritten, so the most recent pin
    /// with a given Guid wins.
    /// </summary>
    private static Guid UpdateIndex(Minimap.PinData pin)
    {
        var guid = pin.GetGuid();
        if (guid != Guid.Empty)
        {
            GuidIndexPin[guid] = pin;
        }

        return guid;
    }

    /// <summary>
    /// Same rule for ZDOs: the latest ZDOID for a Guid replaces the earlier one.
    /// </summary>
    private static Guid UpdateIndex(ZDO zdo)
    {
        var guid = zdo.GetGuid();
        if (guid != Guid.Empty)
        {
            GuidIndexZDOID[guid] = zdo.m_uid;
        }

        return guid;
    }

    /// <summary>
    /// An empty or unknown Guid gives ZDOID.None.
    /// </summary>
    private static ZDOID LookupZDOID(Guid guid)
    {
        if (guid == Guid.Empty)
        {
            return ZDOID.None;
        }

        return GuidIndexZDOID.TryGetValue(guid, out var zid) ? zid : ZDOID.None;
    }

    /// <summary>
    /// Only a 16-byte array counts as a Guid; a missing array, or the empty array written when
    /// tracking stops, gives Guid.Empty.
    /// </summary>
    private static Guid GetGuid(this ZDO zdo)
    {
        var guidBytes = zdo?.GetByteArray(ZDOVarGUID);
        if (guidBytes is null || guidBytes.Length != 16)
        {
            return Guid.Empty;
        }

        return new Guid(guidBytes);
    }

    /// <summary>
    /// For example, label "Home" becomes "Home", then the null character and '#', then the 32 hex
    /// digits of the Guid. A label that already holds the delimiter throws instead of gaining a
    /// second suffix.
    /// </summary>
    public static string CreateTrackingLabel(string label, Guid guid)
    {
        if (label.Contains(DataDelimiter))
            throw new ArgumentException("label already contains guid, double guid encoding is not safe");

        return label + DataDelimiter + guid.ToString("N");
    }

    /// <summary>
    /// Keeps everything before the first delimiter, using ordinal comparison; a name without one is
    /// returned unchanged.
    /// </summary>
    private static string RemoveTrackingFromLabel(string label)
    {
        int delimIndex = label.IndexOf(DataDelimiter, StringComparison.Ordinal);
        return delimIndex >= 0 ? label.Substring(0, delimIndex) : label;
    }

    public static bool IsTracked(this Minimap.PinData pin)
    {
        return pin.GetGuid() != Guid.Empty;
    }

    /// <summary>
    /// Names shorter than 34 characters (32 hex digits plus the 2-character delimiter) are rejected
    /// early. The parse starts at the first null character and needs '#' right after it; for "Home"
    /// plus the suffix the delimiter is at index 4 and the 32 digits are read from index 6.
    /// </summary>
    public static Guid GetGuid(this Minimap.PinData pin)
    {
        if (PinToGuidCache.TryGetValue(pin, out Guid guid))
        {
            return guid;
        }

        if (BepInEx.Utility.IsNullOrWhiteSpace(pin.m_name) || pin.m_name.Length < DataSize + DataDelimiter.Length)
        {
            return Guid.Empty;
        }

        // Find the start of the delimiter in m_name
        int delimiterIndex = pin.m_name.IndexOf(DataDelimiter[0]);

        // Check if the delimiter is valid and there is enough data after it
        if (delimiterIndex < 0 || delimiterIndex >= pin.m_name.Length - 1 ||
            pin.m_name[delimiterIndex + 1] != DataDelimiter[1])
        {
            return Guid.Empty;
        }

        // Parse the Guid from the substring after the delimiter
        guid = Guid.ParseExact(pin.m_name.Substring(delimiterIndex + DataDelimiter.Length, DataSize), "N");
        Logging.Info($"Caching Pin: {guid}");
        PinToGuidCache.Add(pin, guid);
        return guid;
    }

    public static string GetLabel(this Minimap.PinData pin)
    {
        return RemoveTrackingFromLabel(pin.m_name);
    }

    /// <summary>
    /// Looks only in GuidIndexPin. Guid.Empty is never a key, so an untracked ZDO gives null.
    /// </summary>
    public static Minimap.PinData FindPin(this ZDO zdo)
    {
        return FindPin(zdo.GetGuid());
    }

    private static Minimap.PinData FindPin(Guid guid)
    {
        if (GuidIndexPin.TryGetValue(guid, out var pin))
            return pin;
        return null;
    }

    /// <summary>
    /// Goes through Minimap.RemovePin, so the postfix above also drops the index and cache entries.
    /// </summary>
    public static void RemovePin(Minimap.PinData pin)
    {
        Logging.Info($"Remove Pin: {pin.m_name} {pin.m_pos.XZY()}");
        Minimap.instance.RemovePin(pin);
    }

    internal static void RemoveFromCache(Minimap.PinData pin)
    {
        PinToGuidCache.Remove(pin);
    }

    /// <summary>
    /// Runs on every peer that receives it; each one removes its own index entry and pin, but only
    /// the ZDO's owner writes the empty array that clears the Guid.
    /// </summary>
    private static void RPC_MapStopTrackingZDO(long sender, ZDOID zid)
    {
        if (RemoveIndexAndPin(zid, out ZDO zdo) && zdo.IsOwner())
        {
            Logging.Info($"Zero out Guid for ZDO: {zid}");
            zdo.Set(ZDOVarGUID, Array.Empty<byte>());
        }
    }

    public static void StopTracking(ZDO zdo)
    {
        // An ownerless ZDO is claimed first, so at least one peer qualifies as owner when handling
        // the RPC. Target 0 sends the RPC to every peer, this one included.
        if (!zdo.HasOwner()) zdo.SetOwner(ZDOMan.GetSessionID());
        ZRoutedRpc.instance.InvokeRoutedRPC(0, "RPC_MapStopTrackingZDO", zdo.m_uid);
    }

    /// <summary>
    /// When the ZDO is not loaded, its Guid is found by a linear scan over GuidIndexZDOID values.
    /// Returns true only when the ZDO itself was found.
    /// </summary>
    private static bool RemoveIndexAndPin(ZDOID zid, out ZDO removedZDO)
    {
        removedZDO = ZDOMan.instance.GetZDO(zid);
        // An object that is not loaded here has no ZDO, so its Guid is taken from the index.
        Guid guid = removedZDO != null ? removedZDO.GetGuid() : GuidIndexZDOID.FirstOrDefault(kv => kv.Value == zid).Key;

        if (guid != Guid.Empty)
        {
            Logging.Info($"ZDOID: {zid} remove Guid: {guid}");
            GuidIndexZDOID.Remove(guid);
        }

        if (Minimap.instance)
        {
            Minimap.PinData pin = FindPin(guid);
            if (pin != null)
            {
                RemovePin(pin);
            }
        }

        // Even if the ZDO is already dead - the map pin can still exist
        return removedZDO != null;
    }

    /// <summary>
    /// Returns any existing Guid unchanged, so repeated calls do not re-tag. Otherwise it claims
    /// ownership of the loaded instance, if there is one, before writing a new Guid and indexing
    /// it.
    /// </summary>
    private static Guid TrackZDO(ZDO zdo)
    {
        Guid guid = zdo.GetGuid();
        if (guid != Guid.Empty)
        {
            return guid;
        }

        ZNetView znet = ZNetScene.instance.FindInstance(zdo);
        if (znet)
        {
            znet.ClaimOwnership();
        }

        guid = Guid.NewGuid();
        Logging.Info($"Create new Guid: {guid} for zdo {zdo.m_uid}");
        zdo.Set(ZDOVarGUID, guid.ToByteArray());
        UpdateIndex(zdo);
        return guid;
    }

    /// <summary>
    /// An empty or unknown Guid looks up ZDOID.None, and the result is true only when a live ZDO
    /// comes back.
    /// </summary>
    public static bool TryGetZDO(Guid guid, out ZDO zdo)
    {
        var zdoId = LookupZDOID(guid);
        zdo = ZDOMan.instance.GetZDO(zdoId);
        return zdo != null;
    }

    private static bool TryGetZDO(this Minimap.PinData pin, out ZDO zdo)
    {
        return TryGetZDO(pin.GetGuid(), out zdo);
    }

    /// <summary>
    /// Owner 0 is treated as local, so only pins owned by another nonzero player count as shared.
    /// </summary>
    private static bool IsSharedPin(Minimap.PinData pin)
    {
        return (pin.m_ownerID != Player.m_localPlayer.GetPlayerID() && pin.m_ownerID != 0L);
    }

    /// <summary>
    /// First finds the ZNetView the player rides: a controlled ship, else a controlled saddle, else
    /// the ship holding the attach point. Then, for each visible pin, it refreshes labels, moves
    /// the pin and sets its visibility.
    /// </summary>
    private static void UpdatePins(float dt)
    {
        void ShowShipBanana(bool isVisible)
        {
            Minimap.instance.m_largeShipMarker.gameObject.SetActive(isVisible);
        }

        void ShowPin(Minimap.PinData pin, bool isVisible)
        {
            if (pin.m_uiElement)
                pin.m_uiElement.gameObject.SetActive(isVisible);
        }

        if (Game.instance.IsShuttingDown()) return;
        Player player = Player.m_localPlayer;
        ZNetView attached = null;

        void ShowAttachedPin(Minimap.PinData pin, ZDO zdo, bool isVisible)
        {
            // The pin is hidden only when isVisible is false and the pin's ZDO is the one being
            // ridden; every other pin is shown.
            bool exists = attached && zdo == attached.GetZDO();
            ShowPin(pin, isVisible || !exists);
        }

        var ship = player.GetControlled<Ship>();
        if (ship)
        {
            attached = ship.m_nview;
        }

        if (!attached)
        {
            var sadle = player.GetControlled<Sadle>();
            if (sadle)
            {
                attached = sadle.m_nview;
            }
        }

        // if we're attached to a boat, then get the boat's control panel
        if (!attached && player.IsAttachedToShip() && player.m_attachPoint)
        {
            attached = player.m_attachPoint.GetComponentInParent<ZNetView>();
        }

        // Removal waits until after the loop because RemovePin triggers DestroyPinMarker, whose
        // postfix edits VisiblePins while it is being enumerated.
        List<Minimap.PinData> removedPinDataList = new();
        foreach (Minimap.PinData pin in VisiblePins)
        {
            if (Minimap.instance.m_mode == Minimap.MapMode.Large)
            {
                // Labels appear on the large map when the cursor is over a pin or the toggle is
                // held.
                MapPin.ShowLabel(pin, MapPin.IsCursorOver(pin) || Map.IsLabelTogglePressed);
            }

            if (IsSharedPin(pin))
            {
                Logging.Debug("Shared pin found, ignoring");
                continue;
            }

            // if zdo is not valid, remove from minimap
            if (!TryGetZDO(pin, out ZDO zdo))
            {
                // don't delete pins that aren't tracked
                if (pin.GetGuid() != Guid.Empty)
                {
                    removedPinDataList.Add(pin);
                }

                continue;
            }

            // Move around the pin if the zdo is moved
            Vector3 zdoPos = zdo.GetPosition();
            // Moves at most 200 units per second; for example, at dt 0.02 the pin moves up to 4
            // units toward the ZDO.
            pin.m_pos = Vector3.MoveTowards(pin.m_pos, zdoPos, 200f * dt);
            Vector3 compareFlatPinPos = pin.m_pos;
            compareFlatPinPos.y = 0;
            Vector3 compareFlatZdoPos = zdoPos;
            compareFlatZdoPos.y = 0;
            // Height is ignored, so only horizontal drift triggers a pin redraw.
            if (!compareFlatPinPos.Approximately(compareFlatZdoPos))
            {
                Minimap.instance.m_pinUpdateRequired = true;
            }

            switch (Minimap.instance.m_mode)
            {
                case Minimap.MapMode.None:
                case Minimap.MapMode.Small:
                    // On the small map or compass, the pin of the vehicle being ridden is hidden.
                    ShowAttachedPin(pin, zdo, false);
                    break;
                case Minimap.MapMode.Large:
                    // The ship marker shows for a captain unless HideShipBanana is set, though god
                    // mode always shows it; the ridden vehicle's own pin shows only when that
                    // marker is off.
                    bool shipMode = player.IsShipCaptain() &&
                                    (!Configs.HideShipBanana.Value || Player.m_localPlayer.InGodMode());
                    ShowShipBanana(shipMode);
                    ShowAttachedPin(pin, zdo, !shipMode);
                    // The label is re-read from the ZDO every frame, so renamed signs or tames
                    // update live.
                    SetLabel(pin, zdo.GetLabel());
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(Minimap.m_mode));
            }
        }

        removedPinDataList.ForEach(pin => RemovePin(pin));
    }

    /// <summary>
    /// Returns false when the ZDO already has an indexed pin or Minimap.AddPin returns null. The
    /// Guid is ensured before the name is built, so the AddPin postfix can index the pin from its
    /// name.
    /// </summary>
    public static bool AddPin(ZDO zdo, bool save, Minimap.PinType type = Minimap.PinType.None)
    {
        if (ZNet.instance.IsDedicated())
        {
            // passing in the null values to the AddPin() call below will cause an exception on dedi servers
            throw new Exception("AddPin() should not be called on dedicated servers");
        }

        var existingPin = FindPin(zdo);
        if (existingPin != null)
        {
            Logging.Debug($"Pin already exists: {existingPin.GetGuid()} {existingPin.m_name} {existingPin.m_pos}");
            return false;
        }

        string label = zdo.GetLabel();
        Vector3 position = zdo.GetPosition();
        Guid guid = TrackZDO(zdo);
        var tagGuidLabel = CreateTrackingLabel(label, guid);
        Logging.Info($"Tracking Label: {tagGuidLabel}");
        if (type == Minimap.PinType.None)
        {
            // An omitted type is derived from the ZDO by MapPinIcon.GetPinType.
            type = MapPinIcon.GetPinType(zdo);
        }

        // ---
        PinDeath.AllowAdd = true;
        // PinDeath.AllowAdd is true only around this one call and reset right after it.
        var pinData = Minimap.instance.AddPin(position, type, tagGuidLabel, save, false, 0L, default(PlatformUserID));
        PinDeath.AllowAdd = false;
        // ---
        if (pinData is null)
        {
            return false;
        }

        Logging.Info($"Add pin type: {pinData.m_type} {guid} {zdo.GetPrefabName()} ({position.XZY()}) ");
        return true;
    }

    /// <summary>
    /// A blank label leaves the name untouched. Otherwise the name is rebuilt with the same Guid,
    /// so the cache entry stays valid.
    /// </summary>
    private static void SetLabel(this Minimap.PinData pin, string label)
    {
        if (BepInEx.Utility.IsNullOrWhiteSpace(label))
        {
            return;
        }

        pin.m_name = CreateTrackingLabel(label, pin.GetGuid());
        pin.m_NamePinData ??= new Minimap.PinNameData(pin);

        if (pin.m_NamePinData.PinNameText)
        {
            // The displayed text uses GetLabel, so the delimiter and Guid never appear on screen.
            pin.m_NamePinData.PinNameText.text = pin.GetLabel();
        }
    }

    /// <summary>
    /// Components are checked in a fixed order: Sign, Tameable, MapTable, TombStone, portal, then
    /// Piece or Hoverable. A sign still showing its default text gives an empty label, which
    /// SetLabel ignores.
    /// </summary>
    internal static string GetLabel(this ZDO zdo)
    {
        var hash = zdo.GetPrefab();
        GameObject zprefab = ZNetScene.instance.GetPrefab(hash);
        if (zprefab.TryGetComponent(out Sign sign))
        {
            string msg = zdo.GetString(ZDOVars.s_text, sign.m_defaultText);
            return msg == sign.m_defaultText ? string.Empty : msg;
        }

        if (zprefab.TryGetComponent(out Tameable tame))
        {
            if (zdo.GetString(ZDOVars.s_tamedName, out string tameName))
            {
                return tameName;
            }

            if (tame.TryGetComponent(out Character creature))
            {
                return creature.m_name.Localize();
            }

            return string.Empty;
        }

        if (zprefab.TryGetComponent(out MapTable _))
        {
            if (zdo.GetString(ZDOVars.s_text, out string mapName))
            {
                return BepInEx.Utility.IsNullOrWhiteSpace(mapName) ? "$map_region_default".Localize() : mapName;
            }

            return "$map_region_default".Localize();
        }

        if (zprefab.TryGetComponent(out TombStone tomb))
        {
            var owner = zdo.GetString(ZDOVars.s_ownerName, "");
            var name = zdo.GetString(ZDOVars.s_text, "").Localize();

            // For example, an owner name and a stored text give "owner", a line break, then
            // "(text)"; with no text, just the owner.
            return BepInEx.Utility.IsNullOrWhiteSpace(name) ? owner : $"{owner}\n({name})";
        }

        if (zprefab.TryGetComponent(out TeleportWorld portal))
        {
            // A null result falls through to the Piece and Hoverable checks below.
            var portalLabel = Portal.RequestPortalSymbols(zdo);
            if (portalLabel is not null)
            {
                return portalLabel;
            }
        }

        var label = string.Empty;
        if (zprefab.TryGetComponent(out Piece piece))
        {
            // A piece's label can be overridden by a value stored under the tamed-name key;
            // otherwise the piece's own name is used.
            var pieceLabel = zdo.GetString(ZDOVars.s_tamedName, "");
            label = BepInEx.Utility.IsNullOrWhiteSpace(pieceLabel) ? piece.m_name : pieceLabel;
        }
        else if (zprefab.TryGetComponent(out Hoverable hover))
        {
            label = hover.GetHoverName();
        }

        return label.Localize();
    }

    internal static bool IsBonfire(Minimap.PinData pin, out ZDO zdo)
    {
        zdo = null;
        // Only Icon0 pins are checked, and only when their ZDO is loaded; zdo stays null when the
        // type test fails.
        return pin.m_type == Minimap.PinType.Icon0 && pin.TryGetZDO(out zdo) && zdo.GetPrefab() == Pin.Bonfire;
    }

    /// <summary>
    /// Counts ZDOs that are no longer trackable but still carry Guid bytes, grouped by prefab name.
    /// In clean mode those bytes are also cleared.
    /// </summary>
    private static class LegacyDataScan
    {
        private static bool IsCleanMode => Configs.RemoveLegacyData.Value;

        public static void ResetState()
        {
            Results.Clear();
        }

        public static void Check(ZDO zdo)
        {
            // Trackable ZDOs keep their Guid; only the others count as legacy.
            if (IsTrackable(zdo))
            {
                return;
            }

            var guidBytes = zdo.GetByteArray(ZDOVarGUID);
            if (guidBytes is null || guidBytes.Length == 0)
            {
                return;
            }

            if (IsCleanMode)
            {
                zdo.Set(ZDOVarGUID, Array.Empty<byte>());
            }

            string prefabName = zdo.GetPrefabName();
            // Per-prefab counter: the first hit stores 1, each later one adds 1.
            Results[prefabName] = Results.TryGetValue(prefabName, out int count) ? count + 1 : 1;
        }

        public static void ShowResults()
        {
            if (Results.Count == 0)
            {
                if (IsCleanMode)
                {
                    Logging.Message("No legacy data found");
                    return;
                }

                Logging.Info("No legacy data found");
                return;
            }

            // Without clean mode the data is only reported; the totals are the sum of all
            // per-prefab counts.
            if (!IsCleanMode)
            {
                DumpResults("Old data found");
                Logging.Message($"Legacy ZenMap data found in {Results.Sum(kvp => kvp.Value)} ZDOs");
                Logging.Message("This is not harming anything, but it is ZDO bloat");
                Logging.Message("To remove legacy data enable the debug config option and then restart.");
                Logging.Message("Make a backup of your world first!");
                return;
            }

            DumpResults("Old data removed");
            Logging.Message($"Legacy ZenMap data removed from {Results.Sum(kvp => kvp.Value)} ZDOs");
            Logging.Message("Process complete. Turn off the debug config option and then restart.");
        }

        private static void DumpResults(string prefix)
        {
            // Each line shows the prefix, the count right-aligned in 8 characters, then the prefab
            // name.
            foreach (string line in Results.Select(kvp => string.Format("{0}: {1,8} {2}", prefix, kvp.Value, kvp.Key)))
            {
                if (IsCleanMode)
                {
                    Logging.Warning(line);
                }
                else
                {
                    Logging.Message(line);
                }
            }
        }

        private static readonly Dictionary<string, int> Results = new();
    }
}
