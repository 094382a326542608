// Small working replacement for the Zen mod library (RenvoTro.Zen.ModLib): the plug-in life cycle, config, logging and help page, written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Zen
{
    public static class Logging<T> where T : Lib.ZenMod<T>
    {
        public static void Debug(object message) => Lib.ZenMod<T>.Log.Debug(message);
        public static void Info(object message) => Lib.ZenMod<T>.Log.Info(message);
        public static void Warning(object message) => Lib.ZenMod<T>.Log.Warning(message);
        public static void Error(object message) => Lib.ZenMod<T>.Log.Error(message);
        public static void Message(object message, int hud = 1) => Lib.ZenMod<T>.Log.Message(message, hud);
    }
}

namespace Zen.Lib
{
    public class ModLog
    {
        private readonly ManualLogSource _source;
        public ModLog(string name) { _source = new ManualLogSource(name); }
        public void Debug(object message) => _source.LogDebug(message);
        public void Info(object message) => _source.LogInfo(message);
        public void Warning(object message) => _source.LogWarning(message);
        public void Error(object message) => _source.LogError(message);

        /// Logged, and shown to the local player when hud is above zero.
        public void Message(object message, int hud = 1)
        {
            _source.LogMessage(message);
            if (hud > 0 && Player.m_localPlayer) Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, message.ToString());
        }
    }

    internal interface IZenMod
    {
        void OnWorldStart();
        void OnShutdown();
        void Log(string message);
        HelpInfo Help();
    }

    public abstract class ZenMod<T> : BaseUnityPlugin, IZenMod where T : ZenMod<T>
    {
        public static T Instance { get; private set; }
        public static ModLog Log { get; } = new(typeof(T).GetCustomAttribute<BepInPlugin>()?.Name ?? typeof(T).Name);
        public bool RunOnServer { get; protected set; }
        protected event Func<Action> RegisterCraftingItems;
        private readonly List<Action> _craftingActions = new();
        private Harmony _harmony;

        protected abstract void Setup();
        protected virtual void TitleScene(bool isFirstBoot) { }
        protected virtual void WorldStart() { }
        protected virtual void HotRestore() { }
        protected virtual void Shutdown() { }
        protected virtual HelpInfo GetHelpInfo() => null;

        protected void Awake()
        {
            Instance = (T)this;
            Log.Info($"Loading {Info.Name} {Info.Version}");
            ZenLifecycle.Mods.Add(this);
            Lib.Config.Config.Bind(typeof(T).Assembly, Config);
            LoadTranslations();
            Setup();
            _harmony = new Harmony(Info.GUID);
            _harmony.PatchAll(typeof(T).Assembly);
            Log.Info($"Patched {_harmony.GetPatchedMethods().Count()} game methods, every patch class applied");
            ZenLifecycle.Init();
            PrefabManager.OnVanillaPrefabsAvailable += RegisterItems;
            PrefabManager.Init();
            Config.SettingChanged += (_, _) => _craftingActions.ForEach(action => action());
            gameObject.AddComponent<ZenLifecycle>().Mod = this;
            if (ObjectDB.instance) RegisterItems();
            if (ZenLifecycle.IsWorldRunning) HotRestore();
            else TitleScene(true);
        }

        /// A destroyed plug-in (as a reload tool does before loading a fresh copy) leaves no patches and no place in the life cycle.
        protected void OnDestroy()
        {
            _harmony?.UnpatchAll(_harmony.Id);
            ZenLifecycle.Mods.Remove(this);
        }

        /// The plug-in's English strings ship as an embedded Translations.English.json.
        private static void LoadTranslations()
        {
            var assembly = typeof(T).Assembly;
            foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".Translations.English.json", StringComparison.Ordinal)))
            {
                using var stream = assembly.GetManifestResourceStream(name)!;
                foreach (var (key, value) in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!)
                    Localization.instance.AddWord(key, value);
            }
        }

        private void RegisterItems()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterItems;
            foreach (Func<Action> register in RegisterCraftingItems?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                Action action = register();
                if (action != null) _craftingActions.Add(action);
            }

            _craftingActions.ForEach(action => action());
        }

        void IZenMod.OnWorldStart() => WorldStart();
        void IZenMod.OnShutdown() => Shutdown();
        void IZenMod.Log(string message) => Log.Info(message);
        HelpInfo IZenMod.Help() => GetHelpInfo();
    }

    [HarmonyPatch]
    internal class ZenLifecycle : MonoBehaviour
    {
        internal static readonly List<IZenMod> Mods = new();
        private static bool _patched;
        internal IZenMod Mod;
        private bool _started;

        internal static bool IsWorldRunning =>
            ZNet.instance && Minimap.instance && ZRoutedRpc.instance != null && InventoryGui.instance && Hud.instance &&
            Game.instance && !Game.instance.IsShuttingDown();

        internal static void Init()
        {
            if (_patched) return;
            _patched = true;
            new Harmony("RenvoTro.Zen.ModLib").PatchAll(typeof(ZenLifecycle).Assembly);
        }

        private void Update()
        {
            if (_started || !IsWorldRunning) return;
            _started = true;
            Mod.OnWorldStart();
        }

        [HarmonyPrefix, HarmonyPatch(typeof(Game), nameof(Game.Shutdown))]
        private static void Game_Shutdown()
        {
            foreach (ZenLifecycle lifecycle in Resources.FindObjectsOfTypeAll<ZenLifecycle>().Where(l => l._started))
            {
                lifecycle._started = false;
                lifecycle.Mod.OnShutdown();
                lifecycle.Mod.Log("World shutdown");
            }
        }

        [HarmonyPostfix, HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.UpdateTextsList))]
        private static void TextsDialog_UpdateTextsList(TextsDialog __instance)
        {
            foreach (HelpInfo help in Mods.Select(mod => mod.Help()).Where(help => help != null))
                __instance.m_texts.Add(new TextsDialog.TextInfo(help.Title, help.Text));
        }
    }

    public class HelpInfo
    {
        public string Title { get; }
        public string Text { get; }
        public HelpInfo(string title, string text) { Title = title; Text = text; }

        public static string Format(string title, string text, string value = null, bool showText = true, bool highlight = false) =>
            (highlight ? $"<color={UIColor.ValheimOrange}>{title}</color>" : $"<color={UIColor.ValheimBeige}>{title}</color>") +
            (value != null ? ": " + value : "") + (showText ? "\n" + text : "") + "\n";

        public static string Format(ConfigEntryBase entry, bool showValue = true, bool showText = true, bool highlight = false) =>
            Format(entry.Definition.Key, entry.Description.Description.Split('[')[0].Trim(), showValue ? entry.BoxedValue.ToString() : null, showText, highlight);
    }
}

namespace Zen.Lib.Config
{
    public class StringList : List<string>
    {
        public override string ToString() => string.Join(", ", this);
    }

    public static class Config
    {
        private static ConfigFile _file;

        /// Runs the static initialisers of the plug-in's config classes, binding their entries to the plug-in's file.
        internal static void Bind(Assembly assembly, ConfigFile file)
        {
            _file = file;
            foreach (Type type in assembly.GetTypes().Where(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                         .Any(f => typeof(ConfigEntryBase).IsAssignableFrom(f.FieldType))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        public static ConfigEntry<T> Define<T>(bool isAdminOnly, string section, string key, T defaultValue, string description) =>
            Define(isAdminOnly, section, key, defaultValue, null, description);

        public static ConfigEntry<T> Define<T>(bool isAdminOnly, string section, string key, T defaultValue, AcceptableValueBase acceptableValues, string description) =>
            (_file ?? throw new InvalidOperationException("Config is bound when the plug-in wakes"))
            .Bind(section, key, defaultValue, new ConfigDescription(description, acceptableValues, isAdminOnly ? "AdminOnly" : "Client"));

        public static AcceptableValueRange<T> AcceptRange<T>(T min, T max) where T : IComparable => new(min, max);
    }
}
