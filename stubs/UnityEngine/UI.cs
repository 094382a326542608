// Stand-in for Unity's events, uGUI and TextMeshPro (UnityEngine.Events, UnityEngine.UI, TMPro): plain behaviour for running the plug-in outside the game; not the real engine.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new();
        internal UnityEventBase CloneEvent() { var e = (UnityEventBase)MemberwiseClone(); e.calls = new List<Delegate>(calls); return e; }
        /// <summary>
        /// This always returns 0, because the stub keeps no listeners set in the editor. Unity
        /// counts the persistent listeners.
        /// </summary>
        public int GetPersistentEventCount() => 0;
        public void RemoveAllListeners() => calls.Clear();
        internal void Add(Delegate d) { if (d is not null) calls.Add(d); }
        internal void Remove(Delegate d) => calls.Remove(d);
        internal Delegate[] Snapshot => calls.ToArray();
    }
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Snapshot) a(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot) a(arg0); }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Snapshot) a(arg0, arg1); }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : Behaviour
    {
        Color col = Color.white;
        public virtual Color color { get => col; set => col = value; }
        public virtual Material material { get; set; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public bool raycastTarget { get; set; } = true;
        /// <summary>
        /// Both dirty calls do nothing here, so no mesh or material rebuild is ever scheduled,
        /// unlike uGUI.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
    }
    public class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        Sprite over;
        float fill = 1f;
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => over ? over : sprite; set => over = value; }
        public Type type { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
        public override Texture mainTexture => overrideSprite ? overrideSprite.texture : null;
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture => texture;
    }
    public class Text : MaskableGraphic
    {
        string txt = "";
        public virtual string text { get => txt; set => txt = value ?? ""; }
        public int fontSize { get; set; } = 14;
    }
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        /// <summary>
        /// Select does nothing here, unlike uGUI, which makes this object the current selection of
        /// the event system.
        /// </summary>
        public virtual void Select() { }
        /// <summary>
        /// Only this object's own flag is checked, unlike uGUI, which also honours CanvasGroup
        /// parents that block interaction.
        /// </summary>
        public virtual bool IsInteractable() => interactable;
    }
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new();
    }
    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged { get; set; } = new();
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => on = value;
    }
    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        string txt = "";
        public int characterLimit { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new();
        public OnChangeEvent onValueChanged { get; set; } = new();
        public string text
        {
            get => txt;
            set { var v = value ?? ""; if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit); if (v == txt) return; txt = v; onValueChanged.Invoke(v); }
        }
    }
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : Behaviour
    {
        public RectTransform content { get; set; }
        /// <summary>
        /// This is a plain stored value that is not tied to the content, unlike ScrollRect, which
        /// derives it from the content's position and moves the content when it is set.
        /// </summary>
        public Vector2 normalizedPosition { get; set; }
        public float horizontalNormalizedPosition { get => normalizedPosition.x; set => normalizedPosition = new Vector2(value, normalizedPosition.y); }
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition = new Vector2(normalizedPosition.x, value); }
    }
    public class Scrollbar : Selectable
    {
        float v;
        public float value { get => v; set => v = Mathf.Clamp01(value); }
        public float size { get; set; } = 0.2f;
    }
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both methods do nothing, and the layout components below have no members. No layout is
        /// ever computed, so sizes stay exactly as set.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
    public class HorizontalLayoutGroup : Behaviour { }
    public class VerticalLayoutGroup : Behaviour { }
    public class GridLayoutGroup : Behaviour { }
    public class LayoutElement : Behaviour { }
    public class ContentSizeFitter : Behaviour { }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public class TMP_Text : MaskableGraphic
    {
        string txt = "";
        public virtual string text { get => txt; set => txt = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public FontStyles fontStyle { get; set; }
        /// <summary>
        /// This does nothing. No text mesh or text layout data is ever generated.
        /// </summary>
        public void ForceMeshUpdate() { }
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
    public class TMP_InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        string txt = "";
        public int characterLimit { get; set; }
        public SubmitEvent onSubmit { get; set; } = new();
        public SubmitEvent onEndEdit { get; set; } = new();
        public OnChangeEvent onValueChanged { get; set; } = new();
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public bool isFocused { get; private set; }
        public string text
        {
            get => txt;
            set { var v = Limit(value); if (v == txt) return; txt = v; onValueChanged.Invoke(v); }
        }
        string Limit(string v) { v ??= ""; return characterLimit > 0 && v.Length > characterLimit ? v.Substring(0, characterLimit) : v; }
        public void SetTextWithoutNotify(string value) => txt = Limit(value);
        /// <summary>
        /// Focus is set at once, unlike TMP_InputField, which activates the field on its next
        /// update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() => isFocused = false;
        public override void Select() => isFocused = true;
    }
    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public class OptionData { public string text; public Sprite image; public OptionData() { } public OptionData(string text) => this.text = text; }
        int v;
        public List<OptionData> options { get; set; } = new();
        public DropdownEvent onValueChanged { get; set; } = new();
        /// <summary>
        /// The value is not clamped to the range of the options, unlike TMP_Dropdown, which clamps
        /// it and refreshes the shown caption.
        /// </summary>
        public int value { get => v; set { if (v == value) return; v = value; onValueChanged.Invoke(value); } }
        public void SetValueWithoutNotify(int input) => v = input;
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> names) { foreach (var n in names) options.Add(new OptionData(n)); }
    }
}
