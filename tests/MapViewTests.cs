/*
 * Checks how the large map looks and reacts in a running world: hidden biomes built over a few
 * seconds, cloud textures, the fog cache, the pin filter panel, god mode, the info key, player
 * pins and GUI scale. Open switches the map mode and lets a tenth of a second pass so per-frame
 * code runs. Hold presses a key around a check and releases it in finally, so a failed assertion
 * cannot leave the key down. Several tests first wait three seconds, the time the map stays
 * Loading before it can be opened.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZenMap.Example;

namespace ZenMap.Tests;

public class MapViewTests : WorldTest
{
    static Minimap Map => Minimap.instance;
    static Texture Clouds => Map.m_mapLargeShader.GetTexture("_CloudTex");
    static bool AllExplored => Map.m_explored.Cast<bool>().All(b => b);

    static void Open(Minimap.MapMode mode = Minimap.MapMode.Large)
    {
        Map.SetMapMode(mode);
        Seconds(0.1f);
    }

    static void Hold(KeyCode key, Action act)
    {
        ZInput.m_keys.Add(key);
        try { Seconds(0.1f); act(); }
        finally { ZInput.m_keys.Remove(key); Seconds(0.1f); }
    }

    [Fact]
    public void HiddenBiomesBuiltOverFramesAdminKeyShowsThem()
    {
        Open();
        // Opening the map before its data is ready is refused with a Loading message.
        Assert.Equal(Minimap.MapMode.None, Map.m_mode);
        Assert.Equal("Loading...", MessageHud.instance.m_centerText);
        Seconds(3f);
        // Finds the first pixel whose centre point lies in the Black Forest. Row and column come
        // from p / n and p % n, so for the middle column, where p % n is n / 2, x is 0 * 80 + 40 =
        // 40.
        int n = Map.m_textureSize, i = Enumerable.Range(0, n * n).First(p =>
            WorldGenerator.instance.GetBiome((p % n - n / 2) * 80 + 40, (p / n - n / 2) * 80 + 40) == Heightmap.Biome.BlackForest);
        Color Pixel() => Map.m_mapTexture.GetPixel(i % n, i / n);
        // A hidden biome is drawn in the meadows colour with green scaled by 0.9, and the forest
        // mask stays clear.
        Color land = Map.m_meadowsColor with { g = Map.m_meadowsColor.g * 0.9f };
        Assert.Equal(land, Pixel());
        Assert.Equal(Color.clear, Map.m_forestMaskTexture.GetPixel(i % n, i / n));
        Player.SetGodMode(true);
        Open();
        // In god mode the biome name line starts empty until the reveal key is held.
        Assert.Equal("", Map.m_biomeNameLarge.text.Split('\n')[0]);
        Hold(KeyCode.Space, () =>
        {
            // While Space is held, the true forest colour and the biome name appear. Releasing it
            // restores the hidden colour.
            Assert.Equal(Map.m_forestColor, Pixel());
            Assert.StartsWith("Meadows", Map.m_biomeNameLarge.text);
        });
        Assert.Equal(land, Pixel());
        Map.LoadMapData(); // the map data loads again in the same session
        Seconds(3f);
        // The reveal still works after the data is rebuilt.
        Hold(KeyCode.Space, () => Assert.Equal(Map.m_forestColor, Pixel()));
    }

    [Fact]
    public void CloudsAndBiomeNameOnTableCloudKeyRestore()
    {
        Seconds(3f);
        Material shader = Map.m_mapLargeShader;
        Texture original = Clouds;
        var table = Host.Spawn("piece_cartographytable", Vector3.one).GetComponent<MapTable>();
        Seconds(0.1f);
        table.m_readSwitch.Interact(Player, false, false);
        Seconds(0.1f);
        Assert.True(MapLocation.IsMapTable());
        // At a table, the cloud texture is swapped for one a single pixel wide, and the biome name
        // stays blank unless ShowMapBiomes includes map tables.
        Assert.Equal(1, Clouds.width);
        Assert.Equal("", Map.m_biomeNameLarge.text);
        With(Configs.ShowMapBiomes, MapType.MapTable, () => { Seconds(0.1f); Assert.Equal("Meadows", Map.m_biomeNameLarge.text); });
        ZInput.PressDown("Escape");
        Seconds(0.1f);
        Player.SetGodMode(true);
        Open();
        // In god mode the original clouds come back. Holding Right Alt or pressing the joystick
        // button swaps them out again.
        Assert.Same(original, Clouds);
        Hold(KeyCode.RightAlt, () => Assert.Equal(1, Clouds.width));
        Assert.Same(original, Clouds);
        ZInput.m_buttons.Add("JoyRStick");
        Seconds(0.1f);
        Assert.Equal(1, Clouds.width);
        With(Configs.ShowMapClouds, MapType.All, () => Assert.Same(original, shader.GetTexture("_CloudTex")));
        Seconds(0.1f);
        // Stopping the world while the button is still held must still put the original texture
        // back on the shader.
        Host.StopWorld();
        ZInput.m_buttons.Clear();
        Assert.Same(original, shader.GetTexture("_CloudTex"));
    }

    [Fact]
    public void FogCacheExploresAndResetsAndFollowsSetting()
    {
        Map.ExploreAll();
        // ExploreAll takes the cached path, which logs that the fog became no fog.
        Assert.Contains("Set the fog texture to no fog", Log);
        Assert.True(AllExplored);
        Assert.Equal(Color.clear, Map.m_fogTexture.GetPixel(5, 5));
        Map.m_sharedMapHint.SetActive(true);
        // Reset hides the shared-map hint and fogs the whole map again.
        Map.Reset();
        Assert.False(Map.m_sharedMapHint.activeSelf);
        Assert.Equal(Color.white, Map.m_fogTexture.GetPixel(5, 5));
        Assert.DoesNotContain(true, Map.m_explored.Cast<bool>());
        Log.Clear();
        With(Configs.DisableFogCache, true, () =>
        {
            Map.ExploreAll();
            // With the cache disabled, the map is still fully explored, just without that log
            // line.
            Assert.DoesNotContain("Set the fog texture to no fog", Log);
            Assert.True(AllExplored);
        });
        // A fog texture of a different size makes Reset report a 128 map against a 256 cache.
        Map.m_fogTexture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
        Map.Reset();
        Assert.Contains("Map: 128x128 Cache: 256x256", Log);
        Assert.Contains("Set the fog texture to all fog", Log);
    }

    [Fact]
    public void FilterButtonsPanelsAndArrow()
    {
        Seconds(3f);
        Assert.False(Map.m_selectedIcon0.transform.parent.gameObject.activeSelf);
        Transform panel = Map.m_largeRoot.transform.Find("IconPanel");
        Assert.Equal(new[] { "Sign", "Town", "Bonfire", "Vehicle", "Ship", "Portal", "TombStone", "BossAlter" },
            panel.GetComponentsInChildren<Button>().Where(b => b.gameObject.activeSelf).Select(b => b.name));
        var shared = (RectTransform)panel.parent.Find("SharedPanel");
        Image arrow = Map.m_largeMarker.GetComponent<Image>();
        // The shared panel must sit at y 0 whether or not the icon panel is shown.
        void Check(bool shown) { Open(); Assert.Equal(shown, panel.gameObject.activeSelf); Assert.Equal(shown, arrow.enabled); Assert.Equal(0f, shared.anchoredPosition.y); Open(0); }
        Check(false);
        Player.SetGodMode(true);
        Check(true);
        Open();
        // Clicking Ship flips the visible flag at that index, and a second click logs its group
        // index 4.
        bool ships = Map.m_visibleIconTypes[258];
        var ship = panel.Find("Ship").GetComponent<Button>();
        ship.onClick.Invoke();
        Assert.NotEqual(ships, Map.m_visibleIconTypes[258]);
        ship.onClick.Invoke();
        Assert.Contains("Selected pin group index: 4", Log);
        Open(0);
        // Without the nomap key, the panel still follows god mode.
        ZoneSystem.instance.RemoveGlobalKey("nomap");
        Check(true);
        Player.SetGodMode(false);
        Check(false);
        With(Configs.HidePlayerArrow, false, () => { Open(); Assert.True(arrow.enabled); });
    }

    [Fact]
    public void GodModeOpensFullMapAndHidesInventory()
    {
        Seconds(3f);
        Player.SetGodMode(true);
        // With GodModeFullMap off, god mode does not explore the whole map.
        With(Configs.GodModeFullMap, false, () => { Open(); Assert.False(AllExplored); Open(0); });
        InventoryGui.instance.Show(null);
        Open();
        // Opening with the inventory shown explores everything, hides the inventory and shows the
        // god mode message.
        Assert.Equal("God mode: Unrestricted map", MessageHud.instance.m_centerText);
        Assert.True(AllExplored);
        Assert.False(InventoryGui.IsVisible());
    }

    [Fact]
    public void InfoKeyHidesPinsAndBiomeName()
    {
        Seconds(3f);
        Open();
        Hold(KeyCode.LeftAlt, () =>
        {
            // Left Alt hides the pins and the biome name while it is held.
            Assert.False(Map.m_pinRootLarge.gameObject.activeSelf);
            Assert.False(Map.m_biomeNameLarge.gameObject.activeSelf);
        });
        Assert.True(Map.m_pinRootLarge.gameObject.activeSelf);
    }

    [Fact]
    public void PlayerPinsFollowShareRulePvPAndGodMode()
    {
        // Peer 7 shares its position, peer 8 does not, and peer 9 has no character.
        ZNet.instance.m_peers.Add(new ZNetPeer { m_uid = 7, m_playerName = "Other", m_characterID = new ZDOID(7, 1), m_publicRefPos = true });
        ZNet.instance.m_peers.Add(new ZNetPeer { m_uid = 8, m_playerName = "Hidden", m_characterID = new ZDOID(8, 1) });
        ZNet.instance.m_peers.Add(new ZNetPeer { m_uid = 9, m_playerName = "Ghost" });
        // Each read waits just over a second so the player pins can update first.
        string Pins() { Seconds(1.1f); return string.Join(",", Map.m_playerPins.Select(p => p.m_name)); }
        Assert.Equal("Other", Pins());
        Player.SetPVP(true);
        // Turning on PvP hides every player pin, unless PinPvPBlind is off.
        Assert.Equal("", Pins());
        With(Configs.PinPvPBlind, false, () => Assert.Equal("Other", Pins()));
        Player.SetGodMode(true);
        // God mode adds the peer that does not share its position, but never the one without a
        // character.
        Assert.Equal("Other,Hidden", Pins());
        Player.SetGodMode(false);
        Player.SetPVP(false);
        // With PinShowCompassNoMap set to MapTable, the player, who carries no map here, sees no
        // pins.
        With(Configs.PinShowCompassNoMap, PinOption.MapTable, () => Assert.Equal("", Pins()));
    }

    [Fact]
    public void PinIconsAndLargeMapFollowGuiScale()
    {
        Seconds(3f);
        PlayerPrefs.SetFloat("GuiScale", 2f);
        try
        {
            var pin = Map.AddPin(Player.transform.position, Minimap.PinType.Icon0, "x", true, false);
            Player.SetGodMode(true);
            Open();
            // At GUI scale 2, a pin icon is 24 wide and the large map root's width offset is -300.
            Assert.Equal(24f, pin.m_uiElement.rect.width);
            Assert.Equal(-300f, ((RectTransform)Map.m_largeRoot.transform).sizeDelta.x);
        }
        finally { PlayerPrefs.SetFloat("GuiScale", 1f); }
    }
}
