// Stand-in for Unity's time, settings, logging, JSON, attributes and small components (UnityEngine): plain behaviour for running the plug-in outside the game; not the real engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        static double t, ut;
        public static float time => (float)t;
        public static double timeAsDouble => t;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)ut;
        public static double unscaledTimeAsDouble => ut;
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// smoothDeltaTime is just deltaTime here, with no smoothing as in Unity.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => (float)t;
        public static int frameCount { get; private set; }
        /// <summary>
        /// realtimeSinceStartup is the sum of the steps passed to Advance, not wall-clock time as
        /// in Unity, so it stays still between Advance calls.
        /// </summary>
        public static float realtimeSinceStartup => (float)ut;
        public static double realtimeSinceStartupAsDouble => ut;
        public static float timeScale { get; set; } = 1f;
        internal static void Advance(float dt) { frameCount++; unscaledDeltaTime = dt; deltaTime = dt * timeScale; ut += dt; t += deltaTime; }
        internal static void Clear() { t = ut = 0; deltaTime = unscaledDeltaTime = 0f; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; }
    }
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
    }
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary for the life of the process, and Save does nothing.
        /// Unity writes them to persistent storage, so they survive a restart there but not here.
        /// </summary>
        static readonly Dictionary<string, object> store = new();
        static T Get<T>(string key, T def) => store.TryGetValue(key, out var v) && v is T t ? t : def;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetFloat(string key, float value) => store[key] = value;
        public static void SetInt(string key, int value) => store[key] = value;
        public static void SetString(string key, string value) => store[key] = value;
        public static bool HasKey(string key) => store.ContainsKey(key);
        public static void DeleteKey(string key) => store.Remove(key);
        public static void DeleteAll() => store.Clear();
        public static void Save() { }
    }
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
        JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
        JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
    }
    public static class JsonUtility
    {
        sealed class FloatConverter : JsonConverter<float>
        {
            public override float Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) =>
                r.TokenType == JsonTokenType.String ? float.Parse(r.GetString(), CultureInfo.InvariantCulture) : r.GetSingle();
            public override void Write(Utf8JsonWriter w, float v, JsonSerializerOptions o)
            {
                var s = v.ToString("R", CultureInfo.InvariantCulture);
                if (!float.IsFinite(v)) w.WriteStringValue(s);
                else w.WriteRawValue(s.IndexOfAny(new[] { '.', 'E' }) < 0 ? s + ".0" : s);
            }
        }
        static JsonSerializerOptions Make(bool pretty)
        {
            var o = new JsonSerializerOptions { IncludeFields = true, WriteIndented = pretty, IndentSize = 4 };
            o.Converters.Add(new FloatConverter());
            o.TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    ti =>
                    {
                        // Only public fields pass this filter, because the serializer lists no
                        // private members, so private fields marked SerializeField are dropped,
                        // unlike in Unity. Dictionary fields are kept and written, where Unity's
                        // JsonUtility skips them.
                        if (ti.Kind != JsonTypeInfoKind.Object) return;
                        for (int i = ti.Properties.Count - 1; i >= 0; i--)
                            if (ti.Properties[i].AttributeProvider is not FieldInfo f || f.IsDefined(typeof(NonSerializedAttribute))) ti.Properties.RemoveAt(i);
                    }
                }
            };
            return o;
        }
        static readonly JsonSerializerOptions compact = Make(false), pretty = Make(true);
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj is null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize(json, type, compact);
    }
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var l = new List<T>();
            foreach (var o in Object.Live.Values) if (o is T t) l.Add(t);
            return l.ToArray();
        }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var l = new List<Object>();
            foreach (var o in Object.Live.Values) if (type.IsInstanceOfType(o)) l.Add(o);
            return l.ToArray();
        }
        /// <summary>
        /// Both Load overloads always return null. Unity loads the asset at that path from a
        /// Resources folder.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;
        public static Object Load(string path) => null;
    }
    public static class Debug
    {
        public static void Log(object message) => System.Console.Out.WriteLine("[Unity] " + message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => System.Console.Error.WriteLine("[Unity] Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => System.Console.Error.WriteLine("[Unity] Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => System.Console.Error.WriteLine("[Unity] Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13, LinuxServer = 43 }
    public static class Application
    {
        public static bool isBatchMode => true;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static string version => "0.0";
        public static string unityVersion => "2022.3.0f1";
        public static string productName => "Valheim";
        public static string persistentDataPath { get { var p = Path.Combine(Path.GetTempPath(), "UnityStandIn"); Directory.CreateDirectory(p); return p; } }
        public static string dataPath => persistentDataPath;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        /// <summary>
        /// Quit does nothing here, where in Unity it ends the player, so code after a call keeps
        /// running.
        /// </summary>
        public static void Quit() { }
        public static void Quit(int exitCode) { }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) => this.header = header; }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) => this.tooltip = tooltip; }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) => m_Type1 = requiredComponent2;
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) => m_Type2 = requiredComponent3;
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var s = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Call(s, "Awake"); Engine.Call(s, "OnEnable");
            return s;
        }
    }
    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// GetMask gives 0 and NameToLayer gives 0 for every name. In Unity, NameToLayer gives -1
        /// for a name that is not a defined layer, so a check for -1 never fires here.
        /// </summary>
        public static int GetMask(params string[] layerNames) => 0;
        public static int NameToLayer(string layerName) => 0;
        public static string LayerToName(int layer) => "";
    }
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { foreach (var o in Object.Live.Values) if (o is Camera c && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c; return null; }
        }
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        /// <summary>
        /// Both conversions return the point unchanged, with no projection by fieldOfView or
        /// orthographic as in Unity.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour { public float scaleFactor { get; set; } = 1f; public int sortingOrder { get; set; } }
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool instanced;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { mats = new[] { value }; instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = (Material[])value.Clone(); instanced = false; } }
        public Material material { get { Instance(); return sharedMaterial; } set => sharedMaterial = value; }
        public Material[] materials { get { Instance(); return sharedMaterials; } set => sharedMaterials = value; }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < mats.Length; i++) if (mats[i]) { var n = mats[i].name; mats[i] = new Material(mats[i]) { name = n + " (Instance)" }; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class Collider : Component { public bool enabled { get; set; } = true; }
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public bool isKinematic { get; set; }
    }
    public class Light : Behaviour { public float intensity { get; set; } = 1f; public Color color { get; set; } = Color.white; public float range { get; set; } = 10f; }
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets the flag, and nothing clears it but Stop. In Unity isPlaying turns false
        /// by itself when the clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
    public class Animator : Behaviour { public float speed { get; set; } = 1f; }
}
