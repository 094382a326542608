// Small working replacement for the Zen mod library's UI, asset, timing and interop helpers, written from their callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;

namespace Zen.Lib
{
    public class UIColor
    {
        public static readonly UIColor LightYellow = new(new Color(1f, 1f, 0.7f));
        public static readonly UIColor ValheimOrange = new(new Color(1f, 0.63f, 0.24f));
        public static readonly UIColor ValheimYellow = new(new Color(1f, 0.85f, 0.3f));
        public static readonly UIColor ValheimBeige = new(new Color(0.9f, 0.85f, 0.7f));
        public static readonly UIColor MinorInfo = new(new Color(0.7f, 0.7f, 0.7f));
        public static readonly UIColor Red = new(Color.red);
        public Color Color { get; }
        public UIColor(Color color) { Color = color; }

        public override string ToString()
        {
            Color32 c = Color;
            return $"#{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
        }
    }

    public static class AssetIO
    {
        public static Sprite LoadSpriteFromResource(BaseUnityPlugin mod, string name)
        {
            var assembly = mod.GetType().Assembly;
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith("." + name, StringComparison.Ordinal))
                              ?? throw new ArgumentException($"Resource not found: {name}");
            using var stream = assembly.GetManifestResourceStream(resource)!;
            var bytes = new byte[stream.Length];
            stream.ReadExactly(bytes);
            var texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            texture.name = name;
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        }
    }

    public static class Timing
    {
        public static Coroutine Delay(MonoBehaviour owner, float seconds, Action action) => owner.StartCoroutine(Run(seconds, action));

        private static IEnumerator Run(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }

    public static class GlobalStatic
    {
        public static T GetPrefab<T>(string name) where T : Component =>
            ZNetScene.instance.GetPrefab(name)?.GetComponent<T>() ?? ObjectDB.instance.GetItemPrefab(name)?.GetComponent<T>();
    }

    public static class TextPrompt
    {
        private class Receiver : TextReceiver
        {
            public string Text;
            public Action<string> OnOk;
            public string GetText() => Text;
            public void SetText(string text) => OnOk(text);
        }

        public static void Show(string title, string text, Action<string> onOk, int maxLength) =>
            TextInput.instance.RequestText(new Receiver { Text = text, OnOk = onOk }, title, maxLength);
    }

    public enum HintType
    {
        Keyboard,
        Gamepad,
        Steam
    }

    public enum HintName
    {
        Use,
        Drop,
        Split
    }

    /// Key hint labels that hold for the frame they are set in.
    public static class KeyHint
    {
        private static readonly Dictionary<HintName, (string Label, int Frame)> Labels = new();
        public static HintType ActiveType => ZInput.IsGamepadActive() ? HintType.Gamepad : HintType.Keyboard;
        public static void SetLabelOneFrame(HintName name, string label) => Labels[name] = (label, Time.frameCount);
        public static string GetLabel(HintName name) => Labels.TryGetValue(name, out var l) && l.Frame == Time.frameCount ? l.Label : null;
    }

    /// Icons shown beside the hover text for the frame they are set in.
    public static class HoverItem
    {
        public static Sprite[] Icons { get; private set; } = Array.Empty<Sprite>();
        public static void UpdateIcons(params Sprite[] icons) => Icons = icons;
    }
}

namespace Zen.Lib.UI
{
    public static class Materials
    {
        private static Material _iconCleanTransparency;
        public static Material IconCleanTransparency => _iconCleanTransparency ??= new Material(Shader.Find("UI/IconCleanTransparency"));
    }
}

namespace Zen.Lib.Controls
{
    public static class ControlInputs
    {
        public const string JoyAlt = "JoyAltKeys";
    }

    public static class UI
    {
        public const string PromptInteract = "[<color=yellow><b>$KEY_Use</b></color>]";
        public const string PromptInteractAlt = "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>]";
        public const string PromptUseItem = "[<color=yellow><b>1-8</b></color>]";

        public static bool IsOpen =>
            InventoryGui.IsVisible() || TextInput.IsVisible() || Console.IsVisible() || UnifiedPopup.IsVisible() ||
            (Chat.instance && Chat.instance.HasFocus());

        public static float ScaleFactor => Mathf.Min(Screen.width / 1920f, Screen.height / 1080f) * PlayerPrefs.GetFloat("GuiScale", 1f);
    }
}

namespace Zen.Interop
{
    /// The portal mod that names portals by symbols is not present here, so it answers as when it is absent.
    public static class Portal
    {
        public static string RequestPortalSymbols(ZDO zdo) => null;
    }
}
