// Stand-in for the game's (Valheim) world, input, text and HUD classes: plain behaviour, not the real game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace Splatform
{
    public struct PlatformUserID
    {
        public string m_userID;
        public PlatformUserID(string id) { m_userID = id; }
        public override string ToString() => m_userID ?? "";
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public static bool m_noMap;
    public GameObject m_playerPrefab;
    public bool m_shuttingDown;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public bool IsShuttingDown() => m_shuttingDown;

    public static void UpdateNoMap()
    {
        m_noMap = ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoMap);
        if (m_noMap && Minimap.instance && Minimap.instance.m_mode == Minimap.MapMode.Small)
            Minimap.instance.SetMapMode(Minimap.MapMode.None);
    }

    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        GameObject go = Instantiate(m_playerPrefab, spawnPoint, Quaternion.identity);
        Player player = go.GetComponent<Player>();
        Player.m_localPlayer = player;
        ZNet.instance.SetCharacterID(player.m_nview.GetZDO().m_uid);
        player.OnSpawned();
        return player;
    }

    public void DiscoverClosestLocation(string name, Vector3 point, string pinName, int pinType, bool showMap = true, bool discoverAll = false)
    {
        if (ZoneSystem.instance.FindClosestLocation(name, point, out ZoneSystem.LocationInstance location))
            Minimap.instance.DiscoverLocation(location.m_position, (Minimap.PinType)pinType, pinName, showMap);
    }

    public void Shutdown()
    {
        m_shuttingDown = true;
        ZNet.instance?.Shutdown();
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public long m_dayLengthSec = 1200L;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public int GetDay(double time) => (int)(time / m_dayLengthSec);
    public int GetCurrentDay() => GetDay(ZNet.instance.GetTimeSeconds());
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512
    }
}

/// <summary>
/// Terrain here is two layers of Unity Perlin noise that fade out over the last 1000 units before
/// the 10000 radius, and biomes come from fixed height, distance and noise cut-offs. The game's
/// generator builds heights and biomes from its own, far more detailed noise, so the same seed
/// gives a different world in this stub.
/// </summary>
public class WorldGenerator
{
    public static WorldGenerator instance;
    private readonly int m_seed;
    private readonly float m_offset;
    public const float worldSize = 10000f;

    public WorldGenerator(int seed)
    {
        m_seed = seed;
        m_offset = new System.Random(seed).Next(1000, 9000);
        instance = this;
    }

    public int GetSeed() => m_seed;
    public static float GetHeightMultiplier() => 200f;
    private float Noise(float x, float y, float scale) => Mathf.PerlinNoise((x + m_offset) * scale, (y + m_offset) * scale);

    public float GetBaseHeight(float wx, float wy, bool menuTerrain)
    {
        float distance = new Vector2(wx, wy).magnitude;
        float edge = Mathf.Clamp01((worldSize - distance) / 1000f);
        return (Noise(wx, wy, 0.0007f) * 0.6f + Noise(wx, wy, 0.003f) * 0.2f) * edge;
    }

    public float GetHeight(float wx, float wy) => GetBaseHeight(wx, wy, false) * GetHeightMultiplier();

    public Heightmap.Biome GetBiome(float wx, float wy)
    {
        float height = GetHeight(wx, wy);
        float distance = new Vector2(wx, wy).magnitude;
        if (height < ZoneSystem.instance.m_waterLevel - 4f) return Heightmap.Biome.Ocean;
        if (IsAshlands(wx, wy)) return Heightmap.Biome.AshLands;
        if (IsDeepnorth(wx, wy)) return Heightmap.Biome.DeepNorth;
        if (height > 90f) return Heightmap.Biome.Mountain;
        float n = Noise(wx, wy, 0.001f);
        if (distance > 6000f && n > 0.5f) return Heightmap.Biome.Mistlands;
        if (distance > 3000f && n > 0.55f) return Heightmap.Biome.Plains;
        if (height < ZoneSystem.instance.m_waterLevel + 2f && distance > 2000f) return Heightmap.Biome.Swamp;
        if (distance > 1000f && n > 0.45f) return Heightmap.Biome.BlackForest;
        return Heightmap.Biome.Meadows;
    }

    public Heightmap.Biome GetBiome(Vector3 point) => GetBiome(point.x, point.z);
    public static bool IsAshlands(float x, float y) => y < -worldSize * 0.6f;
    public static bool IsDeepnorth(float x, float y) => y > worldSize * 0.6f;
    public static float GetAshlandsOceanGradient(float x, float y) => (-worldSize * 0.6f - y) / 200f;
    public double CreateAshlandsGap(float wx, float wy) => Mathf.Clamp01(Math.Abs(wy + worldSize * 0.6f) / 400f);
    public static double CreateDeepNorthGap(float wx, float wy) => Mathf.Clamp01(Math.Abs(wy - worldSize * 0.6f) / 400f);
    public float GetPlainsHeight(float wx, float wy) => 0.2f + Noise(wx, wy, 0.002f) * 0.1f;

    public float GetAshlandsHeight(float wx, float wy, out Color mask)
    {
        mask = Color.black;
        return GetBaseHeight(wx, wy, false);
    }

    public void GetRiverWeight(float wx, float wy, out float weight, out float width)
    {
        float n = Noise(wx, wy, 0.004f);
        weight = Mathf.Abs(n - 0.5f) * 2f;
        width = 30f;
    }
}

/// <summary>
/// Input here never reads a device: held keys and buttons are only what calling code puts into
/// m_keys and m_buttons, and a Down query is true only in the one frame after PressDown was called,
/// unlike the game's ZInput, which reads the player's keyboard, mouse and gamepad.
/// </summary>
public static class ZInput
{
    public static readonly HashSet<KeyCode> m_keys = new();
    public static readonly HashSet<string> m_buttons = new();
    private static readonly Dictionary<string, int> s_downFrames = new();
    public static float m_scrollWheel;
    public static bool m_gamepadActive;
    public static Vector3 mousePosition = new(Screen.width / 2f, Screen.height / 2f, 0f);

    public static void PressDown(string buttonOrKey) => s_downFrames[buttonOrKey] = Time.frameCount + 1;
    public static bool GetKey(KeyCode key, bool logWarning = true) => m_keys.Contains(key);
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => GetButtonDown(key.ToString());
    public static bool GetButton(string name) => m_buttons.Contains(name);
    public static bool GetButtonDown(string name) => s_downFrames.TryGetValue(name, out int f) && f == Time.frameCount;
    public static bool GetMouseButtonDown(int button) => GetButtonDown("Mouse" + button);
    public static float GetMouseScrollWheel() => m_scrollWheel;
    public static bool IsGamepadActive() => m_gamepadActive;
}

/// <summary>
/// The table is a fixed set of English words plus whatever AddWord adds, unlike the game, which
/// loads its translations for the chosen language.
/// </summary>
public class Localization
{
    private static Localization s_instance;
    public static Localization instance => s_instance ??= new Localization();
    public readonly Dictionary<string, string> m_translations = new()
    {
        ["KEY_Use"] = "E", ["KEY_AltPlace"] = "Shift", ["piece_sign"] = "Sign", ["piece_cartographytable"] = "Cartography table",
        ["piece_readmap"] = "Read map", ["piece_writemap"] = "Record discoveries", ["piece_useitem"] = "Use item",
        ["piece_use"] = "Use", ["hud_rename"] = "Rename", ["hud_reloading"] = "Loading", ["hud_removepin"] = "Remove pin",
        ["hud_mapday"] = "Day", ["msg_noroom"] = "Not enough room", ["msg_removed"] = "Removed",
        ["msg_donthaveany"] = "You don't have any", ["msg_mapsynced"] = "Map synced", ["msg_confirm"] = "Are you sure?",
        ["piece_toofar"] = "Too far", ["msg_added"] = "Added", ["piece_tombstone_recovered"] = "Recovered",
        ["biome_meadows"] = "Meadows", ["biome_blackforest"] = "Black forest", ["biome_swamp"] = "Swamp",
        ["biome_mountain"] = "Mountain", ["biome_plains"] = "Plains", ["biome_ocean"] = "Ocean",
        ["biome_mistlands"] = "Mistlands", ["biome_ashlands"] = "Ashlands", ["biome_deepnorth"] = "Deep North"
    };

    public void AddWord(string key, string value) => m_translations[key] = value;

    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$([A-Za-z0-9_]+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var t) ? t : m.Value);

    public string Localize(string text, params string[] words)
    {
        string result = Localize(text);
        for (int i = 0; i < words.Length; i++) result = result.Replace("$" + (i + 1), words[i]);
        return result;
    }

    public void Localize(Transform root)
    {
        foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>()) text.text = Localize(text.text);
    }
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public TextReceiver m_queuedSign;
    public string m_topic = "";
    public string m_text = "";
    public int m_charLimit;
    public bool m_visible;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public static bool IsVisible() => instance && instance.m_visible;

    /// <summary>
    /// No input panel is drawn here, unlike the game, where the player types into one. OnEnter
    /// hands the receiver whatever m_text holds at that moment, cut to m_charLimit characters when
    /// the limit is above zero.
    /// </summary>
    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_topic = Localization.instance.Localize(topic);
        m_text = sign.GetText();
        m_charLimit = charLimit;
        m_visible = true;
    }

    public void OnEnter()
    {
        m_visible = false;
        string text = m_charLimit > 0 && m_text.Length > m_charLimit ? m_text.Substring(0, m_charLimit) : m_text;
        m_queuedSign?.SetText(text);
        m_queuedSign = null;
    }

    public void OnCancel()
    {
        m_visible = false;
        m_queuedSign = null;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public class MsgData
    {
        public string m_text;
        public int m_amount;
        public Sprite m_icon;
    }

    public static MessageHud instance;
    public string m_centerText = "";
    public readonly Queue<MsgData> m_msgQeue = new();

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>
    /// Messages are only logged and kept here: center text goes into m_centerText and every other
    /// type into m_msgQeue. The game's MessageHud draws them on screen instead.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        text = Localization.instance.Localize(text);
        ZLog.Log($"Message {type}: {text}" + (amount > 1 ? " x" + amount : ""));
        if (type == MessageType.Center)
            m_centerText = text;
        else
            m_msgQeue.Enqueue(new MsgData { m_text = text, m_amount = amount, m_icon = icon });
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;

    public void Awake()
    {
        instance = this;
        m_rootObject ??= new GameObject("hudroot", typeof(RectTransform));
        m_rootObject.transform.SetParent(transform);
    }

    public void OnDestroy() { if (instance == this) instance = null; }
}

public class Talker : MonoBehaviour
{
    public enum Type
    {
        Whisper,
        Normal,
        Shout,
        Ping
    }
}

public class Chat : MonoBehaviour
{
    public class WorldTextInstance
    {
        public long m_talkerID;
        public Vector3 m_position;
        public float m_timer;
        public GameObject m_gui;
        public TMP_Text m_textMeshField;
        public Talker.Type m_type;
        public string m_name;
        public string m_text;
    }

    public static Chat instance;
    public bool m_hasFocus;
    public float m_worldTextTTL = 5f;
    public readonly List<WorldTextInstance> m_worldTexts = new();

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public bool HasFocus() => m_hasFocus;

    public void OnNewChatMessage(GameObject go, long senderID, Vector3 pos, Talker.Type type, string user, string text)
    {
        if (type != Talker.Type.Ping) ZLog.Log($"Chat {type} {user}: {text}");
        AddInworldText(go, senderID, pos, type, user, text);
    }

    public void AddInworldText(GameObject go, long senderID, Vector3 position, Talker.Type type, string user, string text)
    {
        WorldTextInstance wt = m_worldTexts.Find(w => w.m_talkerID == senderID && w.m_type == type);
        if (wt == null)
        {
            wt = new WorldTextInstance { m_talkerID = senderID, m_type = type, m_gui = new GameObject("worldtext", typeof(RectTransform)) };
            wt.m_gui.transform.SetParent(transform);
            wt.m_textMeshField = wt.m_gui.AddComponent<TextMeshProUGUI>();
            m_worldTexts.Add(wt);
        }

        wt.m_position = position;
        wt.m_name = user;
        wt.m_text = text;
        wt.m_timer = 0f;
        UpdateWorldTextField(wt);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateWorldTextField(WorldTextInstance wt)
    {
        wt.m_textMeshField.text = wt.m_type == Talker.Type.Ping ? "PING" : wt.m_name + ": " + wt.m_text;
    }

    public void Update()
    {
        foreach (WorldTextInstance wt in m_worldTexts.ToList())
        {
            wt.m_timer += Time.deltaTime;
            if (wt.m_timer > m_worldTextTTL)
            {
                Destroy(wt.m_gui);
                m_worldTexts.Remove(wt);
            }
        }
    }

    public List<WorldTextInstance> GetShoutWorldTexts() => m_worldTexts.FindAll(w => w.m_type == Talker.Type.Shout);
    public List<WorldTextInstance> GetPingWorldTexts() => m_worldTexts.FindAll(w => w.m_type == Talker.Type.Ping);
}

public class Console : MonoBehaviour
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}
