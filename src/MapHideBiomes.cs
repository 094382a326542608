/*
 * Hides biome detail on the minimap unless config allows it for the current view. After map data
 * loads, a coroutine clones the forest mask, terrain and height textures. It repaints every pixel
 * outside the allowed biomes as meadow-coloured land, working in 4 ms slices across frames. This
 * yields two sets, hidden and real, and each Minimap.Update copies one of them into the live
 * textures based on config, whether a map table or map item is in use, and an admin key. While the
 * sets are being built, IsMapReady is false: the large map cannot open and updates leave the
 * textures alone. Biome names under the cursor follow the same rules.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Logging = Zen.Logging<ZenMap.Plugin>;

namespace ZenMap;

[HarmonyPatch]
internal static class MapHideBiomes
{
    /// <summary>
    /// False only while the hidden textures are being built; other patches read it to block the
    /// large map and to skip swapping.
    /// </summary>
    public static bool IsMapReady { get; private set; } = true;

    private static MapTextures _biomesVisible;
    private static MapTextures _biomesHidden;

    /// <summary>
    /// Holds independent clones of the three minimap textures; Apply copies them into the live
    /// ones.
    /// </summary>
    private class MapTextures
    {
        public readonly Texture2D ForestMask;
        public readonly Texture2D TerrainMap;
        public readonly Texture2D HeightMap;

        /// <summary>
        /// Shared by all instances and holds the set last applied, so the Apply call made on every
        /// Update copies only when switching sets.
        /// </summary>
        private static MapTextures _current;

        public MapTextures(Minimap map)
        {
            ForestMask = Object.Instantiate(map.m_forestMaskTexture);
            TerrainMap = Object.Instantiate(map.m_mapTexture);
            HeightMap = Object.Instantiate(map.m_heightTexture);
        }

        public void Apply(Minimap map)
        {
            if (_current == this)
            {
                return;
            }

            _current = this;
            CopyTexture(ForestMask, map.m_forestMaskTexture);
            CopyTexture(TerrainMap, map.m_mapTexture);
            CopyTexture(HeightMap, map.m_heightTexture);
        }

        private static void CopyTexture(Texture source, Texture destination)
        {
            // Graphics.CopyTexture needs equal sizes; on a mismatch the live texture keeps its
            // content and an error is logged.
            if (source.width != destination.width || source.height != destination.height)
            {
                Logging.Error(
                    $"Texture size mismatch: {source.width}x{source.height} -> {destination.width}x{destination.height}"
                );
                return;
            }

            Graphics.CopyTexture(source, destination);
        }
    }

    /// <summary>
    /// Enum HasFlag is true only when every bit of MapType.All is set, so one view flag alone does
    /// not count.
    /// </summary>
    private static bool IsConfigBiomesShowAlways =>
        Configs.ShowMapBiomes.Value.HasFlag(MapType.All);

    private static bool IsUsingMapBiomesShow =>
        IsUsingMapBiomesShowTable || IsUsingMapBiomesShowItem;

    private static bool IsUsingMapBiomesShowTable =>
        Configs.ShowMapBiomes.Value.HasFlag(MapType.MapTable) && MapLocation.IsMapTable();

    private static bool IsUsingMapBiomesShowItem =>
        Configs.ShowMapBiomes.Value.HasFlag(MapType.MapItem) && MapLocation.IsMapItem();

    // By the way, admins are able to toggle biomes when using a physical item if they want
    private static bool IsAdminOverridePressed =>
        Map.IsGodMode
        && ZInput.GetKey(Configs.InputAdminShowBiomesKey.Value)
        && !Chat.instance.HasFocus()
        && !Console.IsVisible();

    /// <summary>
    /// Called after every map load. Clearing both sets and marking ready first means the
    /// always-visible and dedicated-server exits leave Update with nothing to apply.
    /// </summary>
    private static void InitMapTextures(Minimap map)
    {
        // The live textures may hold the hidden set; the real biomes go back before a new copy.
        _biomesVisible?.Apply(map);
        _biomesVisible = null;
        _biomesHidden = null;
        IsMapReady = true;

        if (IsConfigBiomesShowAlways)
        {
            Logging.Info("Map biomes are always visible per config settings");
            return;
        }

        if (ZNet.instance.IsDedicated())
        {
            Logging.Info(
                "Dedicated server: Hidden biome textures are not applied on the server side since it's headless"
            );
            return;
        }

        Logging.Info("Map biomes are configured to be hidden");
        map.StartCoroutine(CreateHiddenBiomes(map));
    }

    private static IEnumerator CreateHiddenBiomes(Minimap map)
    {
        Logging.Info("Init hiding biomes textures from map");
        // Set before cloning, so Update stops swapping while the live textures are read and, at
        // the end, copied as the real set.
        IsMapReady = false;

        MapTextures hidden = new(map);

        // The meadows colour with green cut by a tenth; for example, green 0.6 becomes 0.54.
        Color landColor = map.m_meadowsColor with
        {
            g = map.m_meadowsColor.g * 0.9f
        };

        Color[] forestMask = hidden.ForestMask.GetPixels();
        // Each full-texture read or write is followed by a yield, so the heavy calls land on
        // separate frames.
        yield return null;
        Color[] terrainMap = hidden.TerrainMap.GetPixels();
        yield return null;
        Color[] heightMap = hidden.HeightMap.GetPixels();
        yield return null;

        // Pre-compute all map pixel data
        Stopwatch stopwatchPixels = Stopwatch.StartNew();
        Stopwatch stopwatchTotal = Stopwatch.StartNew();
        // Indexed like the pixel arrays. The first pass only gathers world-generator data, and the
        // second pass does the edits.
        MapPixelData[] mapPixels = new MapPixelData[terrainMap.Length];

        for (int i = 0; i < terrainMap.Length; i++)
        {
            mapPixels[i] = GetMapPixelDataFromIndex(i);

            // Yields once the slice exceeds its budget, then restarts the slice timer;
            // stopwatchTotal keeps running for the final log.
            if (IsFrameBudgetExceeded(stopwatchPixels))
            {
                yield return null;
                stopwatchPixels.Restart();
            }
        }

        yield return null;

        // Then apply changes to the visual pixels
        for (int i = 0; i < terrainMap.Length; i++)
        {
            MapPixelData mapPixel = mapPixels[i];

            // Clear the forest mask for biomes that are hidden
            if (!mapPixel.IsAllowed || mapPixel.IsOceanAshlands)
            {
                // Ashlands ocean pixels lose forest shading even when their biome is allowed.
                forestMask[i] = Color.clear;
            }

            // In the case biomes are hidden, set the color to
            // the meadow color to make it appear as plains.
            if (!mapPixel.IsAllowed)
            {
                terrainMap[i] = landColor;

                // Only some repainted pixels get flattened heights; the rest keep their real
                // height under the meadow colour.
                if (ShouldSmoothHeightmap(mapPixel))
                {
                    heightMap[i] = GetFakeHeightmap(mapPixel.WorldPos, heightMap[i]);
                }
            }

            if (IsFrameBudgetExceeded(stopwatchPixels))
            {
                yield return null;
                stopwatchPixels.Restart();
            }
        }

        // Apply uploads the edited pixels to the GPU texture.
        hidden.ForestMask.SetPixels(forestMask);
        hidden.ForestMask.Apply();
        yield return null;

        hidden.TerrainMap.SetPixels(terrainMap);
        hidden.TerrainMap.Apply();
        yield return null;

        hidden.HeightMap.SetPixels(heightMap);
        hidden.HeightMap.Apply();
        yield return null;

        // Taken last, from live textures this class left untouched while IsMapReady was false, so
        // it holds the real biomes.
        _biomesVisible = new(map);
        _biomesHidden = hidden;

        IsMapReady = true;

        Logging.Info($"Biomes hidden from map in {stopwatchTotal.Elapsed.TotalSeconds:F1}s");
    }

    /// <summary>
    /// Dry Mistlands and Black Forest pixels are flattened, plus the swamp pixels chosen below.
    /// </summary>
    private static bool ShouldSmoothHeightmap(MapPixelData mapPixel)
    {
        return mapPixel is { Biome: Heightmap.Biome.Mistlands, IsWater: false }
               || mapPixel is { Biome: Heightmap.Biome.BlackForest, IsWater: false }
               || ShouldSmoothSwampHeight(mapPixel);
    }

    /// <summary>
    /// Swamp pixels flagged as ocean or Ashlands ocean keep their height, and dry swamp is
    /// flattened. Wet swamp keeps its height where the base height is at most 0.05; otherwise it is
    /// flattened only when the river magnitude is at most 0.05.
    /// </summary>
    private static bool ShouldSmoothSwampHeight(MapPixelData mapPixel)
    {
        if (mapPixel is not { Biome: Heightmap.Biome.Swamp } || mapPixel.IsOcean || mapPixel.IsOceanAshlands)
        {
            return false;
        }

        if (!mapPixel.IsWater)
        {
            return true;
        }

        WorldGenerator generator = WorldGenerator.instance;
        float wx = mapPixel.WorldPos.x;
        float wy = mapPixel.WorldPos.y;

        if (generator.GetBaseHeight(wx, wy, false) <= 0.05f)
        {
            return false;
        }

        generator.GetRiverWeight(wx, wy, out float mag, out _);

        // Check for river center, not the dotted line seen at low zoom.
        return mag <= 0.05f;
    }

    /// <summary>
    /// Allows 4 ms of work per frame slice before the coroutine yields.
    /// </summary>
    private static bool IsFrameBudgetExceeded(Stopwatch stopwatch)
    {
        return stopwatch.Elapsed.TotalMilliseconds > 4;
    }

    /// <summary>
    /// Only these four biomes keep their real look; every other biome, meadows included, is
    /// repainted.
    /// </summary>
    private static bool IsAllowedBiome(Heightmap.Biome biome)
    {
        return biome
               is Heightmap.Biome.Mountain
               or Heightmap.Biome.AshLands
               or Heightmap.Biome.DeepNorth
               or Heightmap.Biome.Ocean;
    }

    /// <summary>
    /// Writes the fake height into RGB and keeps the original alpha. The floor of water level plus
    /// 2 keeps faked land above water; for example, a plains height of water level minus 3 is
    /// raised to water level plus 2.
    /// </summary>
    private static Color GetFakeHeightmap(Vector2 worldPos, Color original)
    {
        float plainsHeight = GetFakePlainsHeight(worldPos);
        float minLandHeight = ZoneSystem.instance.m_waterLevel + 2f;
        float plainsOrWaterHeight = Mathf.Max(plainsHeight, minLandHeight);

        return new(
            plainsOrWaterHeight,
            plainsOrWaterHeight,
            plainsOrWaterHeight,
            original.a
        );
    }

    /// <summary>
    /// Plains height at this point, multiplied by the world height multiplier and by the product of
    /// the Ashlands and Deep North gap factors.
    /// </summary>
    private static float GetFakePlainsHeight(Vector2 worldPos)
    {
        WorldGenerator generator = WorldGenerator.instance;
        float x = worldPos.x;
        float y = worldPos.y;
        double ashlandsGap = generator.CreateAshlandsGap(x, y);
        double deepNorthGap = WorldGenerator.CreateDeepNorthGap(x, y);
        float plainsGap = (float)(ashlandsGap * deepNorthGap);

        return generator.GetPlainsHeight(x, y)
               * WorldGenerator.GetHeightMultiplier()
               * plainsGap;
    }

    private static bool IsWaterPixel(Vector2 worldPos)
    {
        return WorldGenerator.instance.GetHeight(worldPos.x, worldPos.y)
               <= ZoneSystem.instance.m_waterLevel;
    }

    /// <summary>
    /// Per-pixel facts gathered in the first pass; IsWater and IsOceanAshlands each query the world
    /// generator at WorldPos.
    /// </summary>
    private struct MapPixelData
    {
        public readonly Heightmap.Biome Biome;
        public readonly Vector2 WorldPos;
        public readonly bool IsAllowed;
        public readonly bool IsWater;
        public readonly bool IsOcean;
        public readonly bool IsOceanAshlands;

        public MapPixelData(Heightmap.Biome biome, Vector2 worldPos)
        {
            Biome = biome;
            WorldPos = worldPos;
            IsAllowed = IsAllowedBiome(biome);
            IsWater = IsWaterPixel(worldPos);
            // Ocean is included because Map.UpdateBiome() overrides it
            IsOcean = biome == Heightmap.Biome.Ocean;
            IsOceanAshlands = IsAshlandsOcean(worldPos);
        }
    }

    /// <summary>
    /// Maps a row-major index to the world position of that pixel's centre, with the texture
    /// centred on the world origin. For example, with size 4 and pixel size 10, index 5 gives x 1
    /// and y 1, so the world position is (-5, -5).
    /// </summary>
    private static MapPixelData GetMapPixelDataFromIndex(int index)
    {
        Minimap map = Minimap.instance;
        int size = map.m_textureSize;
        int x = index % size;
        int y = index / size;
        int textureHalf = size / 2;
        float pixelSizeHalf = map.m_pixelSize / 2f;

        Vector2 worldPos = new()
        {
            x = (x - textureHalf) * map.m_pixelSize + pixelSizeHalf,
            y = (y - textureHalf) * map.m_pixelSize + pixelSizeHalf,
        };

        Heightmap.Biome biome = WorldGenerator.instance.GetBiome(worldPos.x, worldPos.y);

        return new(biome, worldPos);
    }

    /// <summary>
    /// True for Ashlands points whose gap-scaled Ashlands height is at or below water level. Also
    /// true for points within the Ashlands ocean gradient range whose actual height is at or below
    /// water level.
    /// </summary>
    private static bool IsAshlandsOcean(Vector2 worldPos)
    {
        WorldGenerator generator = WorldGenerator.instance;
        float thresholdWater = ZoneSystem.instance.m_waterLevel;
        float x = worldPos.x;
        float y = worldPos.y;

        // Check for main Ashlands first to avoid extra calculations
        if (WorldGenerator.IsAshlands(x, y))
        {
            float baseHeight = generator.GetAshlandsHeight(x, y, out _)
                               * WorldGenerator.GetHeightMultiplier()
                               * (float)generator.CreateAshlandsGap(x, y)
                               * (float)WorldGenerator.CreateDeepNorthGap(x, y);
            if (baseHeight <= thresholdWater)
            {
                return true;
            }
        }

        float ashlandsOceanGradient = WorldGenerator.GetAshlandsOceanGradient(x, y);

        // Originally execute Game.UpdateBiome() logic above, but it lacks gap logic calculation.
        if (ashlandsOceanGradient is < -1.25f or > 1.25f)
        {
            // Outside the range -1.25 to 1.25, the point never counts.
            return false;
        }

        return generator.GetHeight(x, y) <= thresholdWater;
    }

    #region Patches

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.LoadMapData))]
    private static void Minimap_LoadMapData(Minimap __instance)
    {
        InitMapTextures(__instance);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.Update))]
    private static void Minimap_Update(Minimap __instance)
    {
        // Nothing is swapped while the sets are being built or when biomes are always shown.
        if (!IsMapReady || IsConfigBiomesShowAlways)
        {
            return;
        }

        // Order matters. The admin key on the large map shows real biomes first; otherwise, views
        // without a show flag get the hidden set, and the rest get the real one.
        if (IsAdminOverridePressed && __instance.m_mode == Minimap.MapMode.Large)
        {
            _biomesVisible?.Apply(__instance);
            return;
        }

        if (!IsUsingMapBiomesShow)
        {
            _biomesHidden?.Apply(__instance);
            return;
        }

        _biomesVisible?.Apply(__instance);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.SetMapMode))]
    private static void Minimap_SetMapMode(Minimap __instance, ref Minimap.MapMode mode)
    {
        if (IsMapReady)
        {
            return;
        }

        if (mode == Minimap.MapMode.Large && Player.m_localPlayer)
        {
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$hud_reloading...");
        }

        // Rewriting the ref argument makes the original method switch to no map at all while the
        // textures are being built; the message appears only for a large-map request.
        mode = Minimap.MapMode.None;
    }

    // Hide biome name text if the biome is hidden
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateBiome))]
    [HarmonyPriority(Priority.VeryLow)]
    private static IEnumerable<CodeInstruction> Minimap_UpdateBiome(IEnumerable<CodeInstruction> codes)
    {
        // Every IsExplored call in UpdateBiome is replaced, so the biome under the cursor reads as
        // unexplored unless biomes are shown for this view or by the admin key.
        return Transpilers.MethodReplacer(
            codes,
            AccessTools.DeclaredMethod(typeof(Minimap), "IsExplored"),
            new System.Func<Minimap, Vector3, bool>(IsExploredIntercept).Method
        );

        static bool IsExploredIntercept(Minimap map, Vector3 pos)
        {
            return (IsConfigBiomesShowAlways
                    || IsUsingMapBiomesShow
                    || IsAdminOverridePressed)
                   && map.IsExplored(pos);
        }
    }

    #endregion
}
