// Stand-in for the game's (Valheim) inventory screen, dialogs and popups: plain UI objects, not the real game.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GUIFramework
{
    public class GuiButton : Button
    {
    }
}

public class Container : MonoBehaviour
{
    public Inventory m_inventory;
    public Inventory GetInventory() => m_inventory;
}

public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";

    public void Set(string topic, string text)
    {
        m_topic = Localization.instance.Localize(topic);
        m_text = Localization.instance.Localize(text);
    }
}

public class Settings : MonoBehaviour
{
    public Button m_backButton;
}

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier
    {
        Select,
        Split,
        Move,
        Drop
    }

    public Inventory m_inventory;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;

    public Inventory GetInventory() => m_inventory;
    public void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip) => tooltip.Set(item.m_shared.m_name, item.GetTooltip());
    public void OnLeftClick(ItemDrop.ItemData item, Modifier mod) => m_onSelected?.Invoke(this, item, item.m_gridPos, mod);
    public void OnRightClick(ItemDrop.ItemData item) => m_onRightClick?.Invoke(this, item, item.m_gridPos);
}

public class TextsDialog : MonoBehaviour
{
    public class TextInfo
    {
        public string m_topic;
        public string m_text;
        public TextInfo(string topic, string text) { m_topic = topic; m_text = text; }
    }

    public List<TextInfo> m_texts = new();

    /// <summary>
    /// Shows the dialog and refills a fixed list with one entry, whose keys say no effects are
    /// active. The player argument is ignored here, whereas the game builds the list from that
    /// player's effects and known texts.
    /// </summary>
    public void Setup(Player player)
    {
        gameObject.SetActive(true);
        UpdateTextsList();
    }

    public void UpdateTextsList()
    {
        m_texts.Clear();
        m_texts.Add(new TextInfo("$inventory_activeeffects", "$inventory_noactiveeffects"));
    }
}

public class VariantDialog : MonoBehaviour
{
    public GameObject m_elementPrefab;
    public RectTransform m_listRoot;
    public Action<int> m_selected;
    public List<GameObject> m_elements = new();

    public void Setup(ItemDrop.ItemData item)
    {
        gameObject.SetActive(true);
        foreach (GameObject element in m_elements) Destroy(element);
        m_elements.Clear();
        for (int i = 0; i < item.m_shared.m_variants; i++)
        {
            int index = i;
            GameObject element = Instantiate(m_elementPrefab, m_listRoot);
            element.SetActive(true);
            Transform button = element.transform.Find("Button");
            button.GetComponent<Image>().sprite = item.m_shared.m_icons[i];
            button.GetComponent<Button>().onClick.AddListener(() => OnClicked(index));
            m_elements.Add(element);
        }
    }

    public void OnClicked(int index)
    {
        ZLog.Log("Clicked variant " + index);
        m_selected?.Invoke(index);
    }

    public void OnClose() => gameObject.SetActive(false);
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public VariantDialog m_variantDialog;
    public InventoryGrid m_playerGrid;
    public TextsDialog m_textsDialog;
    public UITooltip m_tooltip;
    public bool m_isVisible;

    public void Awake()
    {
        instance = this;
        var dialog = new GameObject("VariantDialog", typeof(RectTransform));
        dialog.transform.SetParent(transform);
        dialog.SetActive(false);
        m_variantDialog = dialog.AddComponent<VariantDialog>();
        var frame = new GameObject("frame", typeof(RectTransform));
        frame.transform.SetParent(dialog.transform);
        var list = new GameObject("list", typeof(RectTransform));
        list.transform.SetParent(frame.transform);
        m_variantDialog.m_listRoot = (RectTransform)list.transform;
        var element = new GameObject("element", typeof(RectTransform));
        element.transform.SetParent(dialog.transform);
        element.SetActive(false);
        var button = new GameObject("Button", typeof(RectTransform));
        button.transform.SetParent(element.transform);
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        m_variantDialog.m_elementPrefab = element;
        m_playerGrid = new GameObject("PlayerGrid", typeof(RectTransform)).AddComponent<InventoryGrid>();
        m_playerGrid.transform.SetParent(transform);
        m_playerGrid.m_onSelected = OnSelectedItem;
        m_playerGrid.m_onRightClick = OnRightClickItem;
        m_textsDialog = new GameObject("Texts", typeof(RectTransform)).AddComponent<TextsDialog>();
        m_textsDialog.transform.SetParent(transform);
        m_tooltip = new GameObject("Tooltip", typeof(RectTransform)).AddComponent<UITooltip>();
        m_tooltip.transform.SetParent(transform);
    }

    public void OnDestroy() { if (instance == this) instance = null; }
    public static bool IsVisible() => instance && instance.m_isVisible;

    /// <summary>
    /// Only marks the screen visible and binds the local player's inventory to the player grid. The
    /// container and activeGroup arguments are ignored here, whereas the game also opens the given
    /// container beside the player's inventory.
    /// </summary>
    public void Show(Container container, int activeGroup = 1)
    {
        m_isVisible = true;
        if (Player.m_localPlayer) m_playerGrid.m_inventory = Player.m_localPlayer.GetInventory();
    }

    public void Hide() => m_isVisible = false;

    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        if (item == null) return;
        if (mod == InventoryGrid.Modifier.Drop)
        {
            grid.GetInventory().RemoveItem(item, item.m_stack);
            return;
        }

        grid.CreateItemTooltip(item, m_tooltip);
    }

    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        if (item != null && Player.m_localPlayer) Player.m_localPlayer.UseItem(grid.GetInventory(), item, true);
    }
}

public delegate void PopupButtonCallback();

public class PopupBase
{
    public string m_header;
    public string m_text;
}

public class YesNoPopup : PopupBase
{
    public readonly PopupButtonCallback m_yesCallback;
    public readonly PopupButtonCallback m_noCallback;

    public YesNoPopup(string header, string text, PopupButtonCallback yesCallback, PopupButtonCallback noCallback, bool localizeText = true, bool shouldCloseOnEscape = true)
    {
        m_header = localizeText ? Localization.instance.Localize(header) : header;
        m_text = localizeText ? Localization.instance.Localize(text) : text;
        m_yesCallback = yesCallback;
        m_noCallback = noCallback;
    }
}

public static class UnifiedPopup
{
    public static readonly Stack<PopupBase> s_popups = new();
    public static bool IsVisible() => s_popups.Count > 0;

    /// <summary>
    /// Only records the popup on the stack and logs its header and text. Nothing is drawn on screen
    /// here, unlike the game, which displays the popup with its buttons.
    /// </summary>
    public static void Push(PopupBase popup)
    {
        s_popups.Push(popup);
        ZLog.Log("Popup: " + popup.m_header + " / " + popup.m_text);
    }

    public static void Pop()
    {
        if (s_popups.Count > 0) s_popups.Pop();
    }
}
