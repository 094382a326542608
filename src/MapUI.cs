/*
 * Rearranges the large map's side UI after Minimap.Start. Init caches panel transforms, the stock
 * icon selector buttons are hidden, and a scaled column of icons is built, one per PinGroups
 * entry. Each new icon's Selected image is registered in m_selectedIcons under its pin type, and a
 * click toggles the minimap's icon filter for that type. Show switches the panels and the player
 * arrow with map visibility, and needs Init to have run.
 */
#nullable disable
using System;
using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;
using Zen.Lib;
using static Zen.Logging<ZenMap.Plugin>;

namespace ZenMap
{
  [HarmonyPatch]
  internal static class MapUI
  {
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.Start))]
    private static void Minimap_Start()
    {
      Init();
      DisableOriginalIcons();
      InitNavIcons();
    }

    private static RectTransform _iconPanel = null;
    private static RectTransform _iconPanel2 = null;
    private static RectTransform _keyHints = null;
    private static RectTransform _sharedPanel = null;
    private static RectTransform _publicPanel = null;
    private static Image _playerMarker = null;

    private const float IconPadding = 15f;
    private const float IconScale = 0.65f;

    private static void DisableOriginalIcons()
    {
      // The selected images sit on the stock buttons, so hiding each parent hides the whole
      // button.
      void Disable(Image img) => img.transform.parent.gameObject.SetActive(false);
      Disable(Minimap.instance.m_selectedIcon0);
      Disable(Minimap.instance.m_selectedIcon1);
      Disable(Minimap.instance.m_selectedIcon2);
      Disable(Minimap.instance.m_selectedIcon3);
      Disable(Minimap.instance.m_selectedIcon4);
      Disable(Minimap.instance.m_selectedIconBoss);
      Disable(Minimap.instance.m_selectedIconDeath);
    }

    public static void Show(bool isVisible)
    {
      _iconPanel.gameObject.SetActive(isVisible);
      _iconPanel2.gameObject.SetActive(isVisible);
      _keyHints.gameObject.SetActive(isVisible);
      // A larger y is higher, so a shared panel above the public panel trades position and pivot
      // with it. After one swap the condition is false, so this runs once.
      if (_sharedPanel.anchoredPosition.y > _publicPanel.anchoredPosition.y)
      {
        (_sharedPanel.anchoredPosition, _publicPanel.anchoredPosition) = (_publicPanel.anchoredPosition, _sharedPanel.anchoredPosition);
        (_sharedPanel.pivot, _publicPanel.pivot) = (_publicPanel.pivot, _sharedPanel.pivot);
      }
      // The shared panel stays visible with the map closed unless Map.IsNoMapKey is set.
      _sharedPanel.gameObject.SetActive(isVisible || !Map.IsNoMapKey);
      _publicPanel.gameObject.SetActive(isVisible);
      // The arrow is hidden only when HidePlayerArrow is set and isVisible is false.
      _playerMarker.enabled = !Configs.HidePlayerArrow.Value | isVisible;
    }

    internal static void Init()
    {
      Transform t = Minimap.instance.m_largeRoot.transform;
      // Find returns null for a missing name, and Show would then throw on that field.
      _iconPanel = (RectTransform) t.Find("IconPanel");
      _iconPanel2 = (RectTransform) t.Find("IconPanel2");
      _keyHints = (RectTransform) t.Find("KeyHints");
      _sharedPanel = (RectTransform) t.Find("SharedPanel");
      _publicPanel = (RectTransform) t.Find("PublicPanel");
      _playerMarker = Minimap.instance.m_largeMarker.GetComponent<Image>();
    }

    internal static void Shutdown()
    {
    }
    
    /// <summary>
    /// Each entry holds the object name, the pin type used for the sprite and the filter, and the
    /// PinOption paired with it. Array order sets the vertical order of the icons.
    /// </summary>
    private static readonly ValueTuple<string, Minimap.PinType, PinOption>[] PinGroups = {
      ("Sign", Minimap.PinType.Icon3, PinOption.Sign), 
      ("Town", Minimap.PinType.Icon1, PinOption.MapTable), 
      ("Bonfire", Minimap.PinType.Icon0, PinOption.Bonfire), 
      ("Vehicle", MapPinIcon.Vehicle, PinOption.Cart | PinOption.WarMachine), 
      ("Ship", MapPinIcon.Ship, PinOption.LargeShip | PinOption.SmallBoat), 
      ("Portal", Minimap.PinType.Icon4, PinOption.Portal),
      ("TombStone", Minimap.PinType.Death, PinOption.Tombstone), 
      ("BossAlter", Minimap.PinType.Boss, PinOption.None)
    };

    private static void InitNavIcons()
    {
      _iconPanel.anchoredPosition = new Vector2(-39f, -100f);
      _iconPanel.anchorMax = new Vector2(1f, 1f);
      _iconPanel.anchorMin = new Vector2(1f, 0f);
      _iconPanel.pivot = new Vector2(0.5f, 0.5f);
      _iconPanel.sizeDelta = new Vector2(100f, -110f);
      // The panel is scaled to 0.65, and iconhints is scaled by 1/0.65 (about 1.54) so the hints
      // keep their original size.
      _iconPanel.localScale = Vector3.one * IconScale;
      _iconPanel.Find("iconhints").localScale = Vector3.one / IconScale;
      GameObject template = Minimap.instance.m_selectedIcon1.transform.parent.gameObject;
      // Clearing the stock mapping means the minimap updates only the Selected images added below.
      Minimap.instance.m_selectedIcons.Clear();
      foreach (var ((name, type, pinOption), i) in PinGroups.WithIndex())
      {
        GameObject obj = UnityEngine.Object.Instantiate(template, _iconPanel);
        Image icon = obj.GetComponent<Image>();
        icon.sprite = Minimap.instance.GetSprite(type);
        if (type.IsTrackedPin())
          icon.color = Color.white * .8f;

        // Each icon moves down i times (icon height + 15). With a 40-unit icon, i = 2 shifts it
        // 110 units below the template.
        obj.transform.localPosition += Vector3.down * (i * (icon.rectTransform.rect.height + IconPadding));
        obj.name = name;
        obj.SetActive(true);
        SetupEventHandlers(obj, i);
        // Dictionary.Add throws on a repeated key, so each PinGroups type must be distinct.
        Minimap.instance.m_selectedIcons.Add(type, obj.transform.Find("Selected").GetComponent<Image>());
      }
    }

    private static void SetupEventHandlers(GameObject obj, int index)
    {
      Button button = obj.GetComponent<Button>();
      button.enabled = true;
      // A new event drops the listeners copied from the template. The closure keeps this icon's
      // index.
      button.onClick = new();
      button.onClick.AddListener(() => OnSelectPinGroup(index));

      MouseClick mouseClick = obj.GetComponent<MouseClick>();
      // MouseClick is disabled and its events emptied, so only the button click acts.
      mouseClick.enabled = false;
      mouseClick.m_leftClick = new();
      mouseClick.m_rightClick = new();
      mouseClick.m_middleClick = new();
    }

    private static void OnSelectPinGroup(int index)
    {
      Info($"Selected pin group index: {index}");
      Minimap.PinType pinType = PinGroups[index].Item2;
      Minimap.instance.ToggleIconFilter(pinType);
    }
  }
}
