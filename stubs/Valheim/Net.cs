// Stand-in for the game's (Valheim) networking and world objects: plain single-process behaviour, not the real game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Imitates the game's networking and world objects inside one process. RPCs call the handler
/// registered on the linked ZRpc object directly, and routed RPCs reach only handlers on this same
/// instance. Object data moves through ZPackage streams, so none of this shows how the real network
/// behaves.
/// </summary>
public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            // Hashes from this loop differ from the game's own GetStableHashCode, so hash keys
            // computed here will not match values saved by the real game.
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(string name)
    {
        int i = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (i >= 0 ? name.Substring(0, i) : name).Trim();
    }

    public static string GetPrefabName(GameObject go) => GetPrefabName(go.name);
    public static float DistanceXZ(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;
}

public static class ZLog
{
    public static void Log(object o) => System.Console.WriteLine("[Game] " + o);
    public static void LogWarning(object o) => System.Console.WriteLine("[Game] Warning: " + o);
    public static void LogError(object o) => System.Console.WriteLine("[Game] Error: " + o);
    public static bool m_devLog;
    public static void DevLog(object o) { if (m_devLog) Log(o); }
}

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;
    public long UserID;
    public uint ID;
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public bool IsNone() => UserID == 0 && ID == 0;
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID o && Equals(o);
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

public static class ZDOVars
{
    public static readonly int s_text = "text".GetStableHashCode();
    public static readonly int s_tamedName = "TamedName".GetStableHashCode();
    public static readonly int s_ownerName = "ownerName".GetStableHashCode();
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_lastTime = "lastTime".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_haveSaddleHash = "HaveSaddle".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_data = "data".GetStableHashCode();
    public static readonly int s_playerID = "playerID".GetStableHashCode();
    public static readonly int s_playerName = "playerName".GetStableHashCode();
}

public class ZDO
{
    public ZDOID m_uid;
    public bool m_destroyed;
    public uint m_dataRevision;
    private int m_prefab;
    private Vector3 m_position;
    private long m_owner;
    private readonly Dictionary<int, object> m_data = new();

    public bool IsValid() => !m_destroyed;
    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public long GetOwner() => m_owner;
    public bool HasOwner() => m_owner != 0;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    public void SetOwner(long uid) => m_owner = uid;

    private void SetValue(int hash, object value) { m_data[hash] = value; m_dataRevision++; }
    private T Get<T>(int hash, T defaultValue) => m_data.TryGetValue(hash, out var v) && v is T t ? t : defaultValue;
    public void Set(int hash, string value) => SetValue(hash, value);
    public void Set(int hash, float value) => SetValue(hash, value);
    public void Set(int hash, int value) => SetValue(hash, value);
    public void Set(int hash, long value) => SetValue(hash, value);
    public void Set(int hash, bool value) => SetValue(hash, value ? 1 : 0);
    public void Set(int hash, byte[] value) => SetValue(hash, value);
    public void Set(int hash, Vector3 value) => SetValue(hash, value);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
    public bool GetString(int hash, out string value) => (value = Get<string>(hash, null)) != null;
    public float GetFloat(int hash, float defaultValue = 0f) => Get(hash, defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue ? 1 : 0) != 0;
    public byte[] GetByteArray(int hash, byte[] defaultValue = null) => Get(hash, defaultValue);
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => Get(hash, defaultValue);

    public void Serialize(ZPackage pkg)
    {
        pkg.Write(m_prefab);
        pkg.Write(m_data.Count);
        foreach (var (key, value) in m_data)
        {
            pkg.Write(key);
            switch (value)
            {
                case string s: pkg.Write((byte)0); pkg.Write(s); break;
                case float f: pkg.Write((byte)1); pkg.Write(f); break;
                case int i: pkg.Write((byte)2); pkg.Write(i); break;
                case long l: pkg.Write((byte)3); pkg.Write(l); break;
                case byte[] b: pkg.Write((byte)4); pkg.Write(b); break;
                case Vector3 v: pkg.Write((byte)5); pkg.Write(v); break;
            }
        }
    }

    public void Deserialize(ZPackage pkg)
    {
        m_prefab = pkg.ReadInt();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            int key = pkg.ReadInt();
            m_data[key] = pkg.ReadByte() switch
            {
                0 => pkg.ReadString(),
                1 => pkg.ReadSingle(),
                2 => pkg.ReadInt(),
                3 => pkg.ReadLong(),
                4 => pkg.ReadByteArray(),
                _ => (object)pkg.ReadVector3()
            };
        }
    }
}

public class ZPackage
{
    private MemoryStream m_stream = new();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage() { m_writer = new BinaryWriter(m_stream); m_reader = new BinaryReader(m_stream); }
    public ZPackage(byte[] data) : this() { m_writer.Write(data); m_stream.Position = 0; }
    public ZPackage(string base64) : this(Convert.FromBase64String(base64)) { }

    public void Write(int v) => m_writer.Write(v);
    public void Write(uint v) => m_writer.Write(v);
    public void Write(long v) => m_writer.Write(v);
    public void Write(float v) => m_writer.Write(v);
    public void Write(double v) => m_writer.Write(v);
    public void Write(bool v) => m_writer.Write(v);
    public void Write(byte v) => m_writer.Write(v);
    public void Write(string v) => m_writer.Write(v ?? "");
    public void Write(byte[] v) { m_writer.Write(v.Length); m_writer.Write(v); }
    public void Write(ZDOID v) { m_writer.Write(v.UserID); m_writer.Write(v.ID); }
    public void Write(Vector3 v) { m_writer.Write(v.x); m_writer.Write(v.y); m_writer.Write(v.z); }
    public void Write(ZPackage pkg) => Write(pkg.GetArray());

    public int ReadInt() => m_reader.ReadInt32();
    public uint ReadUInt() => m_reader.ReadUInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public double ReadDouble() => m_reader.ReadDouble();
    public bool ReadBool() => m_reader.ReadBoolean();
    public byte ReadByte() => m_reader.ReadByte();
    public string ReadString() => m_reader.ReadString();
    public byte[] ReadByteArray() => m_reader.ReadBytes(m_reader.ReadInt32());
    public ZDOID ReadZDOID() => new(m_reader.ReadInt64(), m_reader.ReadUInt32());
    public Vector3 ReadVector3() => new(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
    public ZPackage ReadPackage() => new(ReadByteArray());

    public byte[] GetArray() => m_stream.ToArray();
    public string GetBase64() => Convert.ToBase64String(GetArray());
    public int Size() => (int)m_stream.Length;
    public void SetPos(int pos) => m_stream.Position = pos;
}

public class ZRpc
{
    public ZRpc m_remote;
    public readonly Dictionary<int, Action<ZRpc, ZPackage>> m_functions = new();
    public void Register(string name, Action<ZRpc, ZPackage> f) => m_functions[name.GetStableHashCode()] = f;

    public void Invoke(string method, ZPackage pkg)
    {
        // Unlike the game's ZRpc, which sends the package over a network connection, this runs the
        // remote handler at once on the calling thread. The handler gets a fresh package built
        // from a copy of the bytes.
        if (m_remote != null && m_remote.m_functions.TryGetValue(method.GetStableHashCode(), out var f))
            f(m_remote, new ZPackage(pkg.GetArray()));
    }
}

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName = "";
    public Vector3 m_refPos;
    public bool m_publicRefPos;
    public ZDOID m_characterID;
    public ZRpc m_rpc = new();
    public bool IsReady() => m_uid != 0L;
}

public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    public long m_id;
    public readonly Dictionary<int, Delegate> m_functions = new();

    public ZRoutedRpc(long id) { m_id = id; instance = this; }
    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name.GetStableHashCode()] = f;

    public void InvokeRoutedRPC(string methodName, params object[] parameters) =>
        InvokeRoutedRPC(ZNet.instance.IsServer() ? m_id : ZNet.instance.GetServerPeerID(), methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        // Unlike the game, which routes calls to other peers through the server, only Everybody or
        // this instance's own id reaches a handler here. Only handlers registered on this same
        // object are ever run.
        if (targetPeerID != Everybody && targetPeerID != m_id) return;
        if (m_functions.TryGetValue(methodName.GetStableHashCode(), out var f))
            f.DynamicInvoke(new object[] { m_id }.Concat(parameters).ToArray());
    }
}

public class ZNetView : MonoBehaviour
{
    public static ZDO m_initZDO;
    public ZDO m_zdo;

    public void Awake()
    {
        if (ZDOMan.instance == null) return;
        m_zdo = m_initZDO ?? ZDOMan.instance.CreateNewZDO(transform.position, GetPrefabName().GetStableHashCode());
        m_initZDO = null;
        ZNetScene.instance?.m_instances.Add(m_zdo, this);
    }

    public void OnDestroy()
    {
        if (m_zdo != null) ZNetScene.instance?.m_instances.Remove(m_zdo);
    }

    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public void ClaimOwnership() { if (IsValid()) m_zdo.SetOwner(ZDOMan.GetSessionID()); }
    public string GetPrefabName() => Utils.GetPrefabName(gameObject);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();
    public readonly Dictionary<int, GameObject> m_namedPrefabs = new();
    public readonly Dictionary<ZDO, ZNetView> m_instances = new();

    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public void OnDestroy() { if (instance == this) instance = null; }
    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out var go) ? go : null;
    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public ZNetView FindInstance(ZDO zdo) => zdo != null && m_instances.TryGetValue(zdo, out var view) ? view : null;

    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (!prefab) return null;
        ZNetView.m_initZDO = zdo;
        return Instantiate(prefab, zdo.GetPosition(), Quaternion.identity);
    }

    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view && view.GetZDO() != null) ZDOMan.instance.DestroyZDO(view.GetZDO());
        Object.Destroy(go);
    }
}

public class ZDOMan
{
    public class ZDOPeer
    {
        public ZNetPeer m_peer;
        public readonly HashSet<ZDOID> m_forceSend = new();
        public void ForceSendZDO(ZDOID id) => m_forceSend.Add(id);
    }

    public static ZDOMan instance;
    private static long s_sessionID;
    public readonly Dictionary<ZDOID, ZDO> m_objectsByID = new();
    public readonly List<ZDOPeer> m_peers = new();
    public float m_syncDistance = 64f * 3;
    private uint m_nextUid = 1;

    public ZDOMan(long sessionID)
    {
        instance = this;
        s_sessionID = sessionID;
    }

    public static long GetSessionID() => s_sessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO { m_uid = new ZDOID(s_sessionID, m_nextUid++) };
        zdo.SetPosition(position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(s_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => !id.IsNone() && m_objectsByID.TryGetValue(id, out var zdo) ? zdo : null;

    public void DestroyZDO(ZDO zdo)
    {
        HandleDestroyedZDO(zdo.m_uid);
    }

    public void HandleDestroyedZDO(ZDOID uid)
    {
        if (!m_objectsByID.Remove(uid, out var zdo)) return;
        zdo.m_destroyed = true;
        ZNetView view = ZNetScene.instance?.FindInstance(zdo);
        if (view) Object.Destroy(view.gameObject);
    }

    public void AddPeer(ZNetPeer netPeer) => m_peers.Add(new ZDOPeer { m_peer = netPeer });
    public void RemovePeer(ZNetPeer netPeer) => m_peers.RemoveAll(p => p.m_peer == netPeer);
    public ZDOPeer FindPeer(ZRpc rpc) => m_peers.Find(p => p.m_peer.m_rpc == rpc);

    public bool FilterZDO(ZDO zdo, ZDOPeer peer) => zdo.IsValid() && zdo.GetOwner() != peer.m_peer.m_uid;

    public void CreateSyncList(ZDOPeer peer, List<ZDO> toSync)
    {
        toSync.Clear();
        foreach (ZDO zdo in m_objectsByID.Values)
        {
            if (Utils.DistanceXZ(zdo.GetPosition(), peer.m_peer.m_refPos) < m_syncDistance && FilterZDO(zdo, peer))
                toSync.Add(zdo);
        }

        foreach (ZDOID id in peer.m_forceSend)
        {
            ZDO zdo = GetZDO(id);
            if (zdo != null && !toSync.Contains(zdo)) toSync.Add(zdo);
        }

        peer.m_forceSend.Clear();
    }

    public void SendZDOs(ZDOPeer peer)
    {
        var toSync = new List<ZDO>();
        CreateSyncList(peer, toSync);
        var pkg = new ZPackage();
        pkg.Write(0);
        foreach (ZDO zdo in toSync)
        {
            pkg.Write(zdo.m_uid);
            pkg.Write(zdo.m_dataRevision);
            pkg.Write(zdo.GetOwner());
            pkg.Write(zdo.GetPosition());
            var data = new ZPackage();
            zdo.Serialize(data);
            pkg.Write(data);
        }

        pkg.Write(ZDOID.None);
        peer.m_peer.m_rpc.Invoke("ZDOData", pkg);
    }

    public void RPC_ZDOData(ZRpc rpc, ZPackage pkg)
    {
        ZDOPeer peer = FindPeer(rpc);
        if (peer == null) return;
        float time = Time.time;
        int received = 0;
        int invalidCount = pkg.ReadInt();
        List<ZDOID> invalid = new List<ZDOID>(invalidCount);
        for (int i = 0; i < invalidCount; i++)
        {
            ZDOID invalidId = pkg.ReadZDOID();
            invalid.Add(invalidId);
        }

        invalid.ForEach(HandleDestroyedZDO);
        for (ZDOID uid = pkg.ReadZDOID(); !uid.IsNone(); uid = pkg.ReadZDOID())
        {
            uint dataRevision = pkg.ReadUInt();
            long owner = pkg.ReadLong();
            Vector3 position = pkg.ReadVector3();
            ZPackage data = pkg.ReadPackage();
            ZDO zdo = GetZDO(uid);
            bool isNew = zdo == null;
            if (isNew)
            {
                zdo = new ZDO { m_uid = uid };
                m_objectsByID[uid] = zdo;
            }
            else if (zdo.m_dataRevision >= dataRevision && zdo.GetOwner() == owner)
            {
                continue;
            }

            zdo.Deserialize(data);
            zdo.m_dataRevision = dataRevision;
            zdo.SetOwner(owner);
            zdo.SetPosition(position);
            received++;
            if (isNew && ZNetScene.instance && !ZNetScene.instance.FindInstance(zdo))
                ZNetScene.instance.CreateObject(zdo);
        }

        if (received > 0) ZLog.Log($"Received {received} ZDOs from {peer.m_peer.m_playerName} at {time}");
    }
}

public class ZNet : MonoBehaviour
{
    public struct PlayerInfo
    {
        public string m_name;
        public ZDOID m_characterID;
        public bool m_publicPosition;
        public Vector3 m_position;
    }

    public static ZNet instance;
    public static bool m_isServer = true;
    public static bool m_openServer;
    public static bool IsSinglePlayer => m_isServer && !m_openServer;
    public bool m_isDedicated;
    public double m_netTime = 2040.0;
    public ZDOID m_characterID;
    public bool m_publicReferencePosition;
    public Vector3 m_referencePosition;
    public List<PlayerInfo> m_players = new();
    public List<ZNetPeer> m_peers = new();
    public ZNetPeer m_serverPeer;
    private float m_periodicTimer;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }

    public void Update()
    {
        m_netTime += Time.deltaTime;
        if (Player.m_localPlayer) m_referencePosition = Player.m_localPlayer.transform.position;
        m_periodicTimer += Time.deltaTime;
        if (m_periodicTimer < 1f) return;
        m_periodicTimer = 0f;
        SendServerSyncPlayerData();
        if (IsServer()) UpdatePlayerList();
    }

    public bool IsServer() => m_isServer;
    public bool IsDedicated() => m_isDedicated;
    public long GetServerPeerID() => m_serverPeer?.m_uid ?? ZDOMan.GetSessionID();
    public double GetTimeSeconds() => m_netTime;
    public DateTime GetTime() => new((long)(m_netTime * TimeSpan.TicksPerSecond));
    public ZNetPeer GetPeer(long uid) => m_peers.Find(p => p.m_uid == uid);
    public void SetPublicReferencePosition(bool pub) => m_publicReferencePosition = pub;
    public void SetCharacterID(ZDOID id) => m_characterID = id;

    public void SendServerSyncPlayerData()
    {
        if (IsServer() || m_serverPeer == null) return;
        var pkg = new ZPackage();
        pkg.Write(m_referencePosition);
        pkg.Write(m_publicReferencePosition);
        pkg.Write(m_characterID);
        m_serverPeer.m_rpc.Invoke("ServerSyncedPlayerData", pkg);
    }

    public void GetOtherPublicPlayers(List<PlayerInfo> playerList)
    {
        foreach (PlayerInfo info in m_players)
        {
            if (info.m_publicPosition && !info.m_characterID.IsNone() && info.m_characterID != m_characterID)
                playerList.Add(info);
        }
    }

    public void UpdatePlayerList()
    {
        m_players.Clear();
        if (!m_isDedicated && Player.m_localPlayer)
        {
            PlayerInfo host = new PlayerInfo
            {
                m_name = Player.m_localPlayer.GetPlayerName(),
                m_characterID = m_characterID,
                m_publicPosition = m_publicReferencePosition
            };
            if (host.m_publicPosition)
            {
                host.m_position = new Vector3(m_referencePosition.x, m_referencePosition.y, m_referencePosition.z);
                if (float.IsNaN(host.m_position.x) || float.IsNaN(host.m_position.y) || float.IsNaN(host.m_position.z))
                    host.m_position = Vector3.zero;
                ZLog.DevLog("Sharing position of " + host.m_name + " at " + host.m_position.ToString());
            }

            m_players.Add(host);
        }

        foreach (ZNetPeer peer in m_peers)
        {
            PlayerInfo info = new PlayerInfo
            {
                m_name = peer.m_playerName,
                m_characterID = peer.m_characterID,
                m_publicPosition = peer.m_publicRefPos
            };
            if (info.m_publicPosition)
            {
                info.m_position = new Vector3(peer.m_refPos.x, peer.m_refPos.y, peer.m_refPos.z);
                if (float.IsNaN(info.m_position.x) || float.IsNaN(info.m_position.y) || float.IsNaN(info.m_position.z))
                    info.m_position = Vector3.zero;
                ZLog.DevLog("Sharing position of " + info.m_name + " at " + info.m_position.ToString());
            }

            m_players.Add(info);
        }

        var pkg = new ZPackage();
        pkg.Write(m_players.Count);
        foreach (PlayerInfo info in m_players) WritePlayerInfo(pkg, info);
        foreach (ZNetPeer peer in m_peers) peer.m_rpc.Invoke("PlayerList", pkg);
    }

    public void WritePlayerInfo(ZPackage pkg, PlayerInfo info)
    {
        pkg.Write(info.m_name);
        pkg.Write(info.m_characterID);
        pkg.Write(info.m_publicPosition);
        if (info.m_publicPosition)
        {
            pkg.Write(info.m_position.x);
            pkg.Write(info.m_position.y);
            pkg.Write(info.m_position.z);
            ZLog.DevLog("Writing position of " + info.m_name + " at " + info.m_position.ToString() + " for " + info.m_characterID.ToString());
        }
    }

    public void RPC_PlayerList(ZRpc rpc, ZPackage pkg)
    {
        m_players.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            PlayerInfo info = new PlayerInfo
            {
                m_name = pkg.ReadString(),
                m_characterID = pkg.ReadZDOID(),
                m_publicPosition = pkg.ReadBool()
            };
            if (info.m_publicPosition)
            {
                float x = pkg.ReadSingle();
                float y = pkg.ReadSingle();
                float z = pkg.ReadSingle();
                info.m_position = new Vector3(x, y, z);
                ZLog.DevLog("Reading position of " + info.m_name + " at " + info.m_position.ToString() + " for " + info.m_characterID.ToString());
            }

            m_players.Add(info);
        }
    }

    public void Shutdown()
    {
        ZLog.Log("ZNet shutdown");
        m_peers.Clear();
    }
}

public enum GlobalKeys
{
    PlayerDamage,
    NoBuildCost,
    NoMap,
    NoPortals
}

public class ZoneSystem : MonoBehaviour
{
    public struct LocationInstance
    {
        public string m_name;
        public Vector3 m_position;
    }

    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    public HashSet<string> m_globalKeys = new();
    public List<LocationInstance> m_locationInstances = new();

    public bool FindClosestLocation(string name, Vector3 point, out LocationInstance closest)
    {
        closest = default;
        float best = float.MaxValue;
        foreach (LocationInstance location in m_locationInstances)
        {
            float distance = Vector3.Distance(location.m_position, point);
            if (location.m_name != name || distance >= best) continue;
            best = distance;
            closest = location;
        }

        return best < float.MaxValue;
    }

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name.ToLowerInvariant());
    public bool GetGlobalKey(GlobalKeys key) => GetGlobalKey(key.ToString());
    public void SetGlobalKey(GlobalKeys key) => SetGlobalKey(key.ToString());

    public void SetGlobalKey(string name)
    {
        m_globalKeys.Add(name.ToLowerInvariant());
        Game.UpdateNoMap();
    }

    public void RemoveGlobalKey(string name)
    {
        m_globalKeys.Remove(name.ToLowerInvariant());
        Game.UpdateNoMap();
    }
}
