/*
 * Shows a pin-icon picker made from a copy of the inventory's variant dialog. Init clones the
 * dialog under the HUD, resizes it and builds a stand-alone item whose icon variants are the
 * PinnableTypes sprites. Choose opens the picker with a callback, and OnSelected maps the chosen
 * variant index to a PinType, invokes the callback and closes. Harmony prefixes make
 * InventoryGui.IsVisible report true while it is open, close it when the inventory is shown, and
 * on close clear the callback and delay player input. Init needs InventoryGui, Hud, ZNetScene and
 * Minimap to exist already.
 */
#nullable disable
using System;
using System.Linq;
using HarmonyLib;
using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zen.Lib.UI;
using static Zen.Logging<ZenMap.Plugin>;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

namespace ZenMap
{
  [HarmonyPatch]
  internal static class MapPinSelect
  {
    /// <summary>
    /// Callback for the currently open picker only. The OnClose prefix clears it.
    /// </summary>
    private static Action<Minimap.PinType> _onSelect;
    private static VariantDialog _dialog = null;
    private static ItemDrop.ItemData _mapPinsIconData;

    /// <summary>
    /// The Unity object conversion is false when the dialog was never created or has been
    /// destroyed.
    /// </summary>
    public static bool IsOpen => (bool) _dialog && _dialog.gameObject.activeSelf;

    public static void Init()
    {
      _dialog = Object.Instantiate(InventoryGui.instance.m_variantDialog, Hud.instance.m_rootObject.transform);
      _dialog.gameObject.SetActive(false);
      _dialog.name = "ZenMap_PinSelect";
      // The dialog passes the chosen variant index to OnSelected.
      _dialog.m_selected = OnSelected;
      _dialog.m_elementPrefab.transform.Find("Button").GetComponent<Image>().material = Materials.IconCleanTransparency;
      _mapPinsIconData = CreateMapPinsIconData();
      RectTransform rect = (RectTransform) _dialog.m_listRoot.parent;
      Vector2 v = rect.anchoredPosition;
      v.y = -590f;
      rect.anchoredPosition = v;
      rect.sizeDelta = new Vector2(448f, 515f);
    }

    /// <summary>
    /// Order of the pins in the picker grid. Each name is resolved through
    /// MapPinIcon.GetPinTypeFromResourceName.
    /// </summary>
    private static readonly string[] PinDisplayOrder = new[]
    {
      "pickaxe",
      "axe",
      "sword",
      "bow",
      "anvil",
      "armor",
      "chest",
      "stackedbars",
      "potion",
      "cauldron",
      "tree",
      "berries",
      "berries2",
      "carrot",
      "turnip",
      "onion",
      "mushroom",
      "fish",
      "bee",
      "flower",
      "bread",
      "grain",
      "pig",
      "chicken",
      "wolf",
      "castle",
      "castle2",
      "tent",
      "bridge",
      "cave",
      "crystal",
      "magic_circle",
      "magic_eye",
      "magic_book",
      "swirl",
      "monster",
      "monster_trex",
      "dragon",
      "dragon2",
      "kraken",
      "question",
    };

    /// <summary>
    /// Icon3 comes first, then the display order. Union drops repeated types, so a name that
    /// resolves to a type already listed does not get its own slot.
    /// </summary>
    private static readonly Minimap.PinType[] PinnableTypes = new[] {Minimap.PinType.Icon3}.Union(PinDisplayOrder.Select(MapPinIcon.GetPinTypeFromResourceName)).ToArray();

    private static ItemDrop.ItemData CreateMapPinsIconData()
    {
      ItemDrop.ItemData item = ZNetScene.instance.GetPrefab(MapPin.PrefabName).GetComponent<ItemDrop>().m_itemData.Clone();
      // The item keeps only the icons and the variant count, giving one dialog button per
      // PinnableTypes entry in the same order. OnSelected relies on this to index PinnableTypes.
      item.m_shared = new ItemDrop.ItemData.SharedData (){m_icons = PinnableTypes.Select(Minimap.instance.GetSprite).ToArray(), m_variants = PinnableTypes.Length};
      return item;
    }

    /// <summary>
    /// Clones the back button of the first loaded Settings object, so at least one must exist. It
    /// replaces the button's listeners with one that invokes onClick when it is not null, centers
    /// the pivot, sets the label and size, and localizes it.
    /// </summary>
    private static GameObject CreateButton(Transform parent, string text, Action onClick = null, Vector2 size = default)
    {
      GameObject obj = Object.Instantiate(Resources.FindObjectsOfTypeAll<Settings>()[0].m_backButton.gameObject, parent, false);
      obj.name = "ZenMap_RemovePinBtn";
      GuiButton button = obj.GetComponent<GuiButton>();
      button.navigation = new Navigation() {mode = Navigation.Mode.None};
      button.onClick.RemoveAllListeners();
      button.onClick.AddListener(() => onClick?.Invoke());
      obj.transform.Find("Label").GetComponent<TMP_Text>().text = text;
      RectTransform rect = (RectTransform) obj.transform;
      rect.anchoredPosition = Vector2.one * 0.5f;
      rect.pivot = Vector2.one * 0.5f;
      // A default size keeps the template's size.
      if (size != default)
        rect.sizeDelta = size;
      Localization.instance.Localize(obj.transform);
      return obj;
    }

    private static void OnSelected(int index)
    {
      Info($"Selected index: {index}");
      // The index is a variant index, which equals the position in PinnableTypes.
      _onSelect?.Invoke(PinnableTypes[index]);
      Close();
    }

    public static void Choose(Action<Minimap.PinType> onSelect)
    {
      // A second call while open is ignored, so the first caller's callback stays in place.
      if (IsOpen)
        return;
      _onSelect = onSelect;
      _dialog.Setup(_mapPinsIconData);
    }
    
    /// <summary>
    /// Escape or joystick B closes the picker. This does nothing unless the caller polls it while
    /// the picker is open.
    /// </summary>
    public static void CheckForInput()
    {
      if (!IsOpen) return;
      if (ZInput.GetKeyDown(KeyCode.Escape))
        Close();
      if (ZInput.GetButtonDown("JoyButtonB"))
        Close();
    }

    private static void Close()
    {
      // Closing goes through VariantDialog.OnClose, so the prefix below clears the callback.
      _dialog.OnClose();
    }

    public static void Shutdown()
    {
      if(_dialog)
        Object.Destroy(_dialog.gameObject);
    }
    
    [HarmonyPrefix]
    [HarmonyPatch (typeof(VariantDialog), nameof(VariantDialog.OnClose))]
    private static void VariantDialog_OnClose(VariantDialog __instance)
    {
      // Only this clone is affected; the inventory's own variant dialog closes normally.
      if (__instance != _dialog) return;
      _onSelect = null;
      PlayerController.SetTakeInputDelay(0.5f);
    }

    [HarmonyPrefix]
    [HarmonyPatch (typeof(InventoryGui), nameof(InventoryGui.IsVisible))]
    private static void InventoryGui_IsVisible(ref bool __result, ref bool __runOriginal)
    {
      // While open, the original is skipped and true is returned. Otherwise the original runs and
      // sets the result itself.
      __runOriginal = !IsOpen;
      __result = IsOpen;
    }
    
    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    private static void InventoryGui_Show()
    {
      // Opening the inventory closes the picker first.
      if (IsOpen == false)
        return;
      Close();
    }
  }
}
