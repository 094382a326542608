// Stand-in for the game's (Valheim) Minimap: real pins, explored bits and fog pixels; plain UI objects, not the real game.
using System;
using System.Collections;
using System.Collections.Generic;
using Splatform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    public enum MapMode
    {
        None,
        Small,
        Large
    }

    public enum PinType
    {
        Icon0,
        Icon1,
        Icon2,
        Icon3,
        Death,
        Bed,
        Icon4,
        Shout,
        None,
        Boss,
        Player,
        RandomEvent,
        Ping,
        EventArea,
        Hildir1,
        Hildir2,
        Hildir3
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Sprite m_icon;
        public Vector3 m_pos;
        public bool m_save;
        public long m_ownerID;
        public PlatformUserID m_author;
        public bool m_shouldDelete;
        public bool m_checked;
        public bool m_doubleSize;
        public bool m_animate;
        public float m_worldSize;
        public RectTransform m_uiElement;
        public GameObject m_checkedElement;
        public Image m_iconElement;
        public PinNameData m_NamePinData;
    }

    public class PinNameData
    {
        public readonly PinData ParentPin;
        public TMP_Text PinNameText;
        public GameObject PinNameGameObject;
        public PinNameData(PinData pin) { ParentPin = pin; }
    }

    [Serializable]
    public struct SpriteData
    {
        public PinType m_name;
        public Sprite m_icon;
    }

    public static Minimap instance;
    public MapMode m_mode = MapMode.None;
    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public RawImage m_mapImageSmall;
    public RawImage m_mapImageLarge;
    public RectTransform m_pinRootSmall;
    public RectTransform m_pinRootLarge;
    public RectTransform m_pinNameRootLarge;
    public TMP_Text m_biomeNameSmall;
    public TMP_Text m_biomeNameLarge;
    public RectTransform m_smallMarker;
    public RectTransform m_largeMarker;
    public RectTransform m_smallShipMarker;
    public RectTransform m_largeShipMarker;
    public GameObject m_gamepadCrosshair;
    public GameObject m_sharedMapHint;
    public GameObject m_pinPrefab;
    public List<GameObject> m_hints = new();
    public Image m_selectedIcon0;
    public Image m_selectedIcon1;
    public Image m_selectedIcon2;
    public Image m_selectedIcon3;
    public Image m_selectedIcon4;
    public Image m_selectedIconBoss;
    public Image m_selectedIconDeath;
    public Dictionary<PinType, Image> m_selectedIcons = new();
    public List<SpriteData> m_icons = new();
    public Material m_mapLargeShader;
    public int m_textureSize = 256;
    public float m_pixelSize = 80f;
    public float m_minZoom = 0.01f;
    public float m_maxZoom = 1f;
    public float m_largeZoom = 0.1f;
    public float m_smallZoom = 0.01f;
    public float m_showNamesZoom = 0.5f;
    public float m_pinSizeSmall = 32f;
    public float m_pinSizeLarge = 48f;
    public float m_exploreInterval = 2f;
    public float m_exploreRadius = 100f;
    public float m_removeRadius = 128f;
    public Color m_meadowsColor = new(0.45f, 1f, 0.43f);
    public Color m_forestColor = new(0.1f, 0.5f, 0.1f);
    public Color m_mountainColor = new(0.8f, 0.8f, 0.8f);
    public Color m_waterColor = new(0.1f, 0.3f, 0.8f);
    public Texture2D m_mapTexture;
    public Texture2D m_forestMaskTexture;
    public Texture2D m_heightTexture;
    public Texture2D m_fogTexture;
    public BitArray m_explored;
    public BitArray m_exploredOthers;
    public List<PinData> m_pins = new();
    public List<PinData> m_shoutPins = new();
    public List<PinData> m_pingPins = new();
    public List<PinData> m_playerPins = new();
    public List<ZNet.PlayerInfo> m_tempPlayerInfo = new();
    public bool[] m_visibleIconTypes;
    public bool m_pinUpdateRequired;
    public float inputDelay;
    public Vector3 m_mapCenter;
    public PinData m_namePin;
    private float m_exploreTimer;

    private static T Create<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    private Image CreateFilterIcon(string name, Transform parent)
    {
        Image icon = Create<Image>(name, parent);
        icon.rectTransform.sizeDelta = new Vector2(32f, 32f);
        icon.gameObject.AddComponent<Button>();
        icon.gameObject.AddComponent<MouseClick>();
        return Create<Image>("Selected", icon.transform);
    }

    /// <summary>
    /// Builds the panels, markers, filter icons and pin prefab as bare named UI objects with blank
    /// 32x32 sprites, where the game takes them from its designed prefab.
    /// </summary>
    public void Awake()
    {
        instance = this;
        m_visibleIconTypes = new bool[Enum.GetValues(typeof(PinType)).Length];
        for (int i = 0; i < m_visibleIconTypes.Length; i++) m_visibleIconTypes[i] = true;
        m_smallRoot = Create<RectTransform>("small", transform).gameObject;
        m_largeRoot = Create<RectTransform>("large", transform).gameObject;
        m_mapImageSmall = Create<RawImage>("map", m_smallRoot.transform);
        m_mapImageLarge = Create<RawImage>("map", m_largeRoot.transform);
        m_mapImageSmall.rectTransform.sizeDelta = new Vector2(256f, 256f);
        m_mapImageLarge.rectTransform.sizeDelta = new Vector2(1620f, 1080f);
        m_pinRootSmall = Create<RectTransform>("pin_root", m_smallRoot.transform);
        m_pinRootLarge = Create<RectTransform>("pin_root", m_largeRoot.transform);
        m_pinNameRootLarge = Create<RectTransform>("pin_name_root", m_largeRoot.transform);
        m_biomeNameSmall = Create<TextMeshProUGUI>("biome", m_smallRoot.transform);
        m_biomeNameLarge = Create<TextMeshProUGUI>("biome", m_largeRoot.transform);
        m_smallMarker = Create<Image>("player_marker", m_smallRoot.transform).rectTransform;
        m_largeMarker = Create<Image>("player_marker", m_largeRoot.transform).rectTransform;
        m_smallShipMarker = Create<Image>("ship_marker", m_smallRoot.transform).rectTransform;
        m_largeShipMarker = Create<Image>("ship_marker", m_largeRoot.transform).rectTransform;
        m_gamepadCrosshair = Create<Image>("crosshair", m_largeRoot.transform).gameObject;
        m_sharedMapHint = Create<TextMeshProUGUI>("shared_map_hint", m_largeRoot.transform).gameObject;
        m_hints.Add(Create<RectTransform>("hints", m_largeRoot.transform).gameObject);
        Transform iconPanel = Create<RectTransform>("IconPanel", m_largeRoot.transform);
        Create<RectTransform>("iconhints", iconPanel);
        Create<RectTransform>("IconPanel2", m_largeRoot.transform);
        Create<RectTransform>("KeyHints", m_largeRoot.transform);
        Create<RectTransform>("SharedPanel", m_largeRoot.transform).anchoredPosition = new Vector2(0f, 40f);
        Create<RectTransform>("PublicPanel", m_largeRoot.transform).anchoredPosition = new Vector2(0f, 0f);
        m_selectedIcon0 = CreateFilterIcon("Icon0", iconPanel);
        m_selectedIcon1 = CreateFilterIcon("Icon1", iconPanel);
        m_selectedIcon2 = CreateFilterIcon("Icon2", iconPanel);
        m_selectedIcon3 = CreateFilterIcon("Icon3", iconPanel);
        m_selectedIcon4 = CreateFilterIcon("Icon4", iconPanel);
        m_selectedIconBoss = CreateFilterIcon("IconBoss", iconPanel);
        m_selectedIconDeath = CreateFilterIcon("IconDeath", iconPanel);
        m_selectedIcons[PinType.Icon0] = m_selectedIcon0;
        m_selectedIcons[PinType.Icon1] = m_selectedIcon1;
        m_selectedIcons[PinType.Icon2] = m_selectedIcon2;
        m_selectedIcons[PinType.Icon3] = m_selectedIcon3;
        m_selectedIcons[PinType.Icon4] = m_selectedIcon4;
        m_selectedIcons[PinType.Boss] = m_selectedIconBoss;
        m_selectedIcons[PinType.Death] = m_selectedIconDeath;
        m_pinPrefab = new GameObject("pin", typeof(RectTransform));
        m_pinPrefab.SetActive(false);
        m_pinPrefab.AddComponent<Image>();
        Create<Image>("Checked", m_pinPrefab.transform);
        Create<TextMeshProUGUI>("Name", m_pinPrefab.transform);
        m_mapLargeShader = new Material(Shader.Find("Minimap/Large"));
        foreach (PinType type in Enum.GetValues(typeof(PinType)))
        {
            var texture = new Texture2D(32, 32);
            m_icons.Add(new SpriteData { m_name = type, m_icon = Sprite.Create(texture, new Rect(0, 0, 32, 32), Vector2.zero) });
        }
    }

    public void Start()
    {
        m_mapTexture = new Texture2D(m_textureSize, m_textureSize, TextureFormat.RGBA32, false);
        m_forestMaskTexture = new Texture2D(m_textureSize, m_textureSize, TextureFormat.RGBA32, false);
        m_heightTexture = new Texture2D(m_textureSize, m_textureSize, TextureFormat.RFloat, false);
        m_fogTexture = new Texture2D(m_textureSize, m_textureSize, TextureFormat.RGBA32, false);
        m_explored = new BitArray(m_textureSize * m_textureSize);
        m_exploredOthers = new BitArray(m_textureSize * m_textureSize);
        m_mapLargeShader.SetTexture("_CloudTex", new Texture2D(64, 64));
        GenerateWorldMap();
        LoadMapData();
        m_mapImageLarge.texture = m_mapTexture;
        m_mapImageSmall.texture = m_mapTexture;
        SetMapMode(Game.m_noMap ? MapMode.None : MapMode.Small);
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void GenerateWorldMap()
    {
        int half = m_textureSize / 2;
        var colors = new Color[m_textureSize * m_textureSize];
        var forest = new Color[colors.Length];
        var heights = new Color[colors.Length];
        for (int y = 0; y < m_textureSize; y++)
        for (int x = 0; x < m_textureSize; x++)
        {
            float wx = (x - half) * m_pixelSize + m_pixelSize / 2f;
            float wy = (y - half) * m_pixelSize + m_pixelSize / 2f;
            Heightmap.Biome biome = WorldGenerator.instance.GetBiome(wx, wy);
            float height = WorldGenerator.instance.GetHeight(wx, wy);
            int i = y * m_textureSize + x;
            colors[i] = biome switch
            {
                Heightmap.Biome.Ocean => m_waterColor,
                Heightmap.Biome.Mountain => m_mountainColor,
                Heightmap.Biome.BlackForest => m_forestColor,
                Heightmap.Biome.Meadows => m_meadowsColor,
                Heightmap.Biome.Swamp => new Color(0.6f, 0.5f, 0.3f),
                Heightmap.Biome.Plains => new Color(0.9f, 0.8f, 0.4f),
                Heightmap.Biome.Mistlands => new Color(0.3f, 0.3f, 0.3f),
                Heightmap.Biome.AshLands => new Color(0.6f, 0.1f, 0.1f),
                _ => Color.white
            };
            forest[i] = biome == Heightmap.Biome.BlackForest || biome == Heightmap.Biome.Mistlands ? Color.white : Color.clear;
            heights[i] = new Color(height, height, height, 1f);
        }

        m_mapTexture.SetPixels(colors);
        m_mapTexture.Apply();
        m_forestMaskTexture.SetPixels(forest);
        m_forestMaskTexture.Apply();
        m_heightTexture.SetPixels(heights);
        m_heightTexture.Apply();
    }

    /// <summary>
    /// Only clears the fog and both explored bit sets. The game instead restores the explored area
    /// and pins saved in the player's profile.
    /// </summary>
    public void LoadMapData()
    {
        Reset();
    }

    public static bool IsOpen() => instance && instance.m_mode == MapMode.Large;

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (!player || Game.instance == null) return;
        float dt = Time.deltaTime;
        if (inputDelay > 0f) inputDelay -= dt;
        // Unless the large map is open, the map mode follows nomap.
        MapMode closed = Game.m_noMap ? MapMode.None : MapMode.Small;
        if (!Game.m_noMap && (ZInput.GetButtonDown("Map") || ZInput.GetButtonDown("JoyMap")))
            SetMapMode(m_mode == MapMode.Large ? MapMode.Small : MapMode.Large);
        else if (m_mode == MapMode.Large && (ZInput.GetKeyDown(KeyCode.Escape) || ZInput.GetButtonDown("Map")))
            SetMapMode(closed);
        else if (m_mode != MapMode.Large && m_mode != closed)
            SetMapMode(closed);
        UpdateExplore(dt, player);
        UpdateMap(player, dt, inputDelay <= 0f);
        UpdatePins();
        UpdateDynamicPins(dt);
        UpdateBiome(player);
    }

    public void SetMapMode(MapMode mode)
    {
        if (mode == m_mode) return;
        m_mode = mode;
        m_smallRoot.SetActive(mode == MapMode.Small);
        m_largeRoot.SetActive(mode == MapMode.Large);
        m_pinUpdateRequired = true;
    }

    public void ShowPointOnMap(Vector3 point)
    {
        if (Game.m_noMap) return;
        SetMapMode(MapMode.Large);
        CenterMap(point);
    }

    public void CenterMap(Vector3 centerPoint)
    {
        m_mapCenter = centerPoint;
        float zoom = m_mode == MapMode.Large ? m_largeZoom : m_smallZoom;
        Vector2 uv = WorldToMapPoint(centerPoint);
        Rect rect = new Rect(uv.x - zoom / 2f, uv.y - zoom / 2f, zoom, zoom);
        m_pinUpdateRequired |= rect != m_mapImageLarge.uvRect;
        m_mapImageLarge.uvRect = rect;
        m_mapImageSmall.uvRect = rect;
    }

    public void UpdatePlayerMarker(Player player, Quaternion playerRot)
    {
        RawImage map = m_mode == MapMode.Large ? m_mapImageLarge : m_mapImageSmall;
        RectTransform marker = m_mode == MapMode.Large ? m_largeMarker : m_smallMarker;
        marker.anchoredPosition = MapPointToLocalGuiPos(player.transform.position, map);
        marker.rotation = playerRot;
    }

    public Vector2 WorldToMapPoint(Vector3 p)
    {
        float size = m_textureSize * m_pixelSize;
        return new Vector2(p.x / size + 0.5f, p.z / size + 0.5f);
    }

    public Vector3 ScreenToWorldPoint(Vector3 screenPos)
    {
        float size = m_textureSize * m_pixelSize * m_largeZoom;
        return m_mapCenter + new Vector3((screenPos.x - Screen.width / 2f) / Screen.height * size, 0f, (screenPos.y - Screen.height / 2f) / Screen.height * size);
    }

    public Vector2 MapPointToLocalGuiPos(Vector3 p, RawImage map)
    {
        Vector2 uv = WorldToMapPoint(p);
        Rect rect = map.uvRect;
        Vector2 size = map.rectTransform.rect.size;
        return new Vector2((uv.x - rect.x) / rect.width * size.x - size.x / 2f, (uv.y - rect.y) / rect.height * size.y - size.y / 2f);
    }

    public bool IsPointVisible(Vector3 p, RawImage map)
    {
        Vector2 uv = WorldToMapPoint(p);
        Rect rect = map.uvRect;
        return uv.x >= rect.xMin && uv.x <= rect.xMax && uv.y >= rect.yMin && uv.y <= rect.yMax;
    }

    public void UpdateMap(Player player, float dt, bool takeInput)
    {
        if (m_mode == MapMode.Large)
        {
            if (takeInput)
            {
                m_largeZoom = Mathf.Clamp(m_largeZoom - ZInput.GetMouseScrollWheel() * m_largeZoom * 2f, m_minZoom, m_maxZoom);
                if (ZInput.GetMouseButtonDown(1) && RemovePin(ScreenToWorldPoint(ZInput.mousePosition), m_removeRadius * (m_largeZoom * 2f)))
                    inputDelay = 0.2f;
            }

            UpdatePlayerMarker(player, Quaternion.identity);
            CenterMap(m_mapCenter);
            return;
        }

        UpdatePlayerMarker(player, player.transform.rotation);
        CenterMap(player.transform.position);
    }

    public void RemovePinUnderPointer()
    {
        RemovePin(ScreenToWorldPoint(ZInput.mousePosition), m_removeRadius * (m_largeZoom * 2f));
    }

    public void UpdateExplore(float dt, Player player)
    {
        m_exploreTimer += dt;
        if (m_exploreTimer < m_exploreInterval) return;
        m_exploreTimer = 0f;
        if (Explore(player.transform.position, m_exploreRadius)) m_fogTexture.Apply();
    }

    private void WorldToPixel(Vector3 p, out int px, out int py)
    {
        int half = m_textureSize / 2;
        px = Mathf.RoundToInt(p.x / m_pixelSize + half - 0.5f);
        py = Mathf.RoundToInt(p.z / m_pixelSize + half - 0.5f);
    }

    public bool Explore(Vector3 p, float radius)
    {
        int r = (int)Mathf.Ceil(radius / m_pixelSize);
        WorldToPixel(p, out int cx, out int cy);
        bool changed = false;
        for (int y = cy - r; y <= cy + r; y++)
        for (int x = cx - r; x <= cx + r; x++)
        {
            if (x < 0 || y < 0 || x >= m_textureSize || y >= m_textureSize) continue;
            if (new Vector2(x - cx, y - cy).magnitude > r) continue;
            changed |= Explore(x, y);
        }

        m_fogTexture.Apply();
        return changed;
    }

    public bool Explore(int x, int y)
    {
        if (m_explored[y * m_textureSize + x]) return false;
        m_fogTexture.SetPixel(x, y, Color.clear);
        m_explored[y * m_textureSize + x] = true;
        return true;
    }

    public bool IsExplored(Vector3 worldPos)
    {
        WorldToPixel(worldPos, out int x, out int y);
        if (x < 0 || y < 0 || x >= m_textureSize || y >= m_textureSize) return false;
        return m_explored[y * m_textureSize + x] || m_exploredOthers[y * m_textureSize + x];
    }

    public void ExploreAll()
    {
        for (int y = 0; y < m_textureSize; y++)
        for (int x = 0; x < m_textureSize; x++)
            Explore(x, y);
        m_fogTexture.Apply();
    }

    public void Reset()
    {
        var fog = new Color32[m_textureSize * m_textureSize];
        for (int i = 0; i < fog.Length; i++) fog[i] = new Color32(255, 255, 255, 255);
        m_fogTexture.SetPixels32(fog);
        m_fogTexture.Apply();
        m_explored.SetAll(false);
        m_exploredOthers.SetAll(false);
    }

    /// <summary>
    /// Returns one byte per map pixel, 1 where this player or others explored it, and 0 otherwise.
    /// The game instead returns a versioned, compressed package that also carries the shared pins.
    /// </summary>
    public byte[] GetSharedMapData()
    {
        var data = new byte[m_explored.Length];
        for (int i = 0; i < data.Length; i++) data[i] = (byte)(m_explored[i] || m_exploredOthers[i] ? 1 : 0);
        return data;
    }

    /// <summary>
    /// Reads the plain one-byte-per-pixel form built by GetSharedMapData, stopping at the shorter
    /// of the array and the map. The game expects its own compressed package and also merges the
    /// shared pins it contains.
    /// </summary>
    public bool AddSharedMapData(byte[] data)
    {
        bool changed = false;
        for (int i = 0; i < data.Length && i < m_exploredOthers.Length; i++)
        {
            if (data[i] == 0 || m_explored[i] || m_exploredOthers[i]) continue;
            m_exploredOthers[i] = true;
            m_fogTexture.SetPixel(i % m_textureSize, i / m_textureSize, Color.clear);
            changed = true;
        }

        m_fogTexture.Apply();
        return changed;
    }

    public Sprite GetSprite(PinType type) => m_icons.Find(x => x.m_name == type).m_icon;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L, PlatformUserID author = default)
    {
        var pin = new PinData
        {
            m_type = type,
            m_name = name ?? "",
            m_pos = pos,
            m_icon = GetSprite(type),
            m_save = save,
            m_checked = isChecked,
            m_ownerID = ownerID,
            m_author = author
        };
        m_pins.Add(pin);
        if ((int)type < m_visibleIconTypes.Length && !m_visibleIconTypes[(int)type])
            ToggleIconFilter(type);
        m_pinUpdateRequired = true;
        return pin;
    }

    public bool DiscoverLocation(Vector3 pos, PinType type, string name, bool showMap)
    {
        if (m_pins.Exists(pin => pin.m_type == type && pin.m_pos == pos)) return false;
        AddPin(pos, type, name, true, false, 0L);
        if (showMap) ShowPointOnMap(pos);
        return true;
    }

    public void ToggleIconFilter(PinType type)
    {
        m_visibleIconTypes[(int)type] = !m_visibleIconTypes[(int)type];
        m_pinUpdateRequired = true;
    }

    public PinData GetClosestPin(Vector3 pos, float radius, bool mustBeVisible = true)
    {
        PinData closest = null;
        float best = radius;
        foreach (PinData pin in m_pins)
        {
            if (mustBeVisible && !pin.m_uiElement) continue;
            float distance = Utils.DistanceXZ(pos, pin.m_pos);
            if (distance < best)
            {
                best = distance;
                closest = pin;
            }
        }

        return closest;
    }

    public void RemovePin(PinData pin)
    {
        DestroyPinMarker(pin);
        m_pins.Remove(pin);
        m_pinUpdateRequired = true;
    }

    public bool RemovePin(Vector3 pos, float radius)
    {
        PinData pin = GetClosestPin(pos, radius);
        if (pin == null) return false;
        RemovePin(pin);
        return true;
    }

    public void DestroyPinMarker(PinData pin)
    {
        if (pin.m_uiElement != null) Destroy(pin.m_uiElement.gameObject);
        pin.m_uiElement = null;
        pin.m_iconElement = null;
        pin.m_checkedElement = null;
        if (pin.m_NamePinData != null) pin.m_NamePinData.PinNameText = null;
    }

    /// <summary>
    /// Adds the pin at once, with an empty name and always as Icon3. The game opens a text field
    /// for the name and uses the pin type currently selected.
    /// </summary>
    public void ShowPinNameInput(Vector3 pos)
    {
        m_namePin = AddPin(pos, PinType.Icon3, "", true, false, 0L);
    }

    public void UpdatePins()
    {
        RawImage map = m_mode == MapMode.Large ? m_mapImageLarge : m_mapImageSmall;
        RectTransform pinRoot = m_mode == MapMode.Large ? m_pinRootLarge : m_pinRootSmall;
        float pinSize = m_mode == MapMode.Large ? m_pinSizeLarge : m_pinSizeSmall;
        bool showNames = m_mode == MapMode.Large && m_largeZoom >= m_showNamesZoom;
        m_pinUpdateRequired = false;
        Color sharedColor = new Color(0.7f, 0.7f, 0.7f, 0.8f);
        foreach (PinData pin in m_pins)
        {
            int typeIndex = (int)pin.m_type;
            bool typeVisible = typeIndex < m_visibleIconTypes.Length && m_visibleIconTypes[typeIndex];
            if (m_mode != MapMode.None && typeVisible && IsPointVisible(pin.m_pos, map))
            {
                if (pin.m_uiElement == null)
                {
                    GameObject marker = Instantiate(m_pinPrefab, pinRoot);
                    marker.SetActive(true);
                    pin.m_iconElement = marker.GetComponent<Image>();
                    pin.m_iconElement.sprite = pin.m_icon;
                    pin.m_uiElement = (RectTransform)marker.transform;
                    float size = pin.m_doubleSize ? pinSize * 2f : pinSize;
                    pin.m_uiElement.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
                    pin.m_uiElement.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
                    pin.m_checkedElement = marker.transform.Find("Checked").gameObject;
                    pin.m_NamePinData ??= new PinNameData(pin);
                    pin.m_NamePinData.PinNameText = marker.transform.Find("Name").GetComponent<TMP_Text>();
                }

                Color color = pin.m_ownerID != 0L ? sharedColor : Color.white;
                pin.m_iconElement.color = color;
                Vector2 anchoredPos = MapPointToLocalGuiPos(pin.m_pos, map);
                pin.m_uiElement.anchoredPosition = anchoredPos;
                pin.m_checkedElement.SetActive(pin.m_checked);
                if (pin.m_NamePinData?.PinNameText != null)
                {
                    pin.m_NamePinData.PinNameText.text = Localization.instance.Localize(pin.m_name);
                    pin.m_NamePinData.PinNameText.color = color;
                    pin.m_NamePinData.PinNameText.gameObject.SetActive(showNames && anchoredPos != Vector2.zero);
                }
            }
            else
            {
                DestroyPinMarker(pin);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateDynamicPins(float dt)
    {
        UpdateShoutPins();
        UpdatePingPins();
        UpdatePlayerPins(dt);
    }

    public void UpdateShoutPins()
    {
        List<Chat.WorldTextInstance> texts = Chat.instance.GetShoutWorldTexts();
        if (texts.Count == m_shoutPins.Count) return;
        foreach (PinData pin in m_shoutPins) RemovePin(pin);
        m_shoutPins.Clear();
        foreach (Chat.WorldTextInstance text in texts)
            m_shoutPins.Add(AddPin(text.m_position, PinType.Shout, text.m_name + ": " + text.m_text, false, false, 0L));
    }

    public void UpdatePingPins()
    {
        List<Chat.WorldTextInstance> texts = Chat.instance.GetPingWorldTexts();
        if (texts.Count == m_pingPins.Count) return;
        foreach (PinData pin in m_pingPins) RemovePin(pin);
        m_pingPins.Clear();
        foreach (Chat.WorldTextInstance text in texts)
            m_pingPins.Add(AddPin(text.m_position, PinType.Ping, text.m_name, false, false, 0L));
    }

    public void UpdatePlayerPins(float dt)
    {
        m_tempPlayerInfo.Clear();
        ZNet.instance.GetOtherPublicPlayers(m_tempPlayerInfo);
        if (m_playerPins.Count != m_tempPlayerInfo.Count)
        {
            foreach (PinData pin in m_playerPins) RemovePin(pin);
            m_playerPins.Clear();
            foreach (ZNet.PlayerInfo info in m_tempPlayerInfo)
                m_playerPins.Add(AddPin(info.m_position, PinType.Player, info.m_name, false, false, 0L));
        }

        for (int i = 0; i < m_playerPins.Count; i++)
        {
            m_playerPins[i].m_pos = Vector3.MoveTowards(m_playerPins[i].m_pos, m_tempPlayerInfo[i].m_position, 200f * dt);
            m_playerPins[i].m_name = m_tempPlayerInfo[i].m_name;
        }
    }

    public void UpdateBiome(Player player)
    {
        if (m_mode == MapMode.Large)
        {
            Vector3 pos = ScreenToWorldPoint(ZInput.IsGamepadActive() ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0f) : ZInput.mousePosition);
            m_biomeNameLarge.text = IsExplored(pos)
                ? Localization.instance.Localize("$biome_" + WorldGenerator.instance.GetBiome(pos).ToString().ToLowerInvariant())
                : "";
            return;
        }

        m_biomeNameSmall.text = Localization.instance.Localize("$biome_" + WorldGenerator.instance.GetBiome(player.transform.position).ToString().ToLowerInvariant());
    }
}

public class MouseClick : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent m_leftClick = new();
    public UnityEngine.Events.UnityEvent m_rightClick = new();
    public UnityEngine.Events.UnityEvent m_middleClick = new();
}
