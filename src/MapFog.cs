using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace ZenMap;

/// <summary>
/// Caches two textures the same size and format as the minimap fog texture, one fully fogged and
/// one fully clear. They are copied over the fog texture so exploring or resetting the whole map
/// skips the per-pixel path.
/// </summary>
[HarmonyPatch]
internal static class MapFog
{
    private static Texture2D? _fogAll;
    private static Texture2D? _fogNone;
    /// <summary>
    /// Every path that destroys or rebuilds the cache clears this first. While it is false the
    /// patched Reset and ExploreAll fall back to the game's own method.
    /// </summary>
    private static bool _isInit; // becomes true only when InitFogCache has succeeded

    private const int PrioritySuperLast = -1000; // Mod compatability lowest priority by defaut; run 100% last

    /// <remarks>Atomic</remarks>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.Start))]
    [HarmonyPriority(PrioritySuperLast)] // ensure that the minimap textures are initialized before we copy them
    private static void Minimap_Start(Minimap __instance) => InitFogCache();

    /// <remarks>OnLoadingEnd, OnGameExit</remarks>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.OnDestroy))]
    private static void Minimap_OnDestroy() => RemoveFogCache();

    /// <summary>Speedup Minimap.ExploreAll() using a cached fog texture</summary>
    /// <remarks>Console command even when not in debug mode</remarks>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.ExploreAll))]
    private static void Minimap_ExploreAll(ref bool __runOriginal)
    {
        if (!_isInit) // FastExploreAll will try to validate the fog cache and recreate it if needed, but it is better to fall back to the base game method in this case.
            return;

        // FastExploreAll returns false when the cache fails validation. The original then runs, so
        // the map is never left half-updated.
        __runOriginal = !FastExploreAll(); // skip the original game's slow method
    }

    /// <summary>Speedup Minimap.Reset() using a cached fog texture</summary>
    /// <remarks>Minimap.OnMapRightClick, Minimap.OnDeathDone, Minimap.Reset_should_remove_sharedMapDataFeed</remarks>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.Reset))]
    private static void Minimap_Reset(ref bool __runOriginal)
    {
        if (!_isInit) // FastReset will try to validate the fog cache and recreate it if needed, but it is better to fall back to the base game method in this case.
            return;

        __runOriginal = !FastReset(); // skip the original game's slow method
        // This runs whether the fast path or the original did the reset.
        Minimap.instance.m_sharedMapHint.gameObject.SetActive(false); // force clear the map tables hover hint
    }

    /// <summary>
    /// The minimap needs a fog texture and a non-empty explored array. Both fast paths write to
    /// those two.
    /// </summary>
    private static bool IsValidMinimap()
    {
        if (
            Minimap.instance
            && Minimap.instance.m_fogTexture
            && Minimap.instance.m_explored is { Length: not 0 }
        )
            return true;

        ZenMod.Log.Error("Minimap instance is not valid");
        return false;
    }

    /// Validate that the fog cache textures as valid, and if not, attempt to (re)initialize them.
    private static bool ValidateFogCache()
    {
        if (Configs.DisableFogCache.Value)
            return false; // disabled via configuration

        if (!IsValidMinimap())
            return false;

        var width = Minimap.instance.m_fogTexture.width;
        var height = Minimap.instance.m_fogTexture.height;

        var cacheWidth = _fogAll ? _fogAll.width : 0;
        var cacheHeight = _fogAll ? _fogAll.height : 0;

        // The cache is only usable when both cached textures match the live fog texture's width
        // and height. Graphics.CopyTexture needs matching sizes.
        if (width == cacheWidth && height == cacheHeight && AreFogCacheTexturesSizesEqual())
        {
            ZenMod.Log.Info("Fog cache sizes OK");
            return true; // valid
        }

        ZenMod.Log.Warning($"Map: {width}x{height} Cache: {cacheWidth}x{cacheHeight}");
        ZenMod.Log.Warning("Fog cache is missing or invalid. Reinitializing...");
        // A size mismatch, for example after the minimap texture changes, rebuilds the cache here
        // rather than failing.
        return InitFogCache();

        bool AreFogCacheTexturesSizesEqual() =>
            _fogAll && _fogNone && _fogNone.width == _fogAll.width && _fogNone.height == _fogAll.height;
    }

    /// <summary>Remove the fog cache textures, if they exist, and destroy the cache textures</summary>
    internal static void RemoveFogCache()
    {
        ZenMod.Log.Info("Remove existing fog cache"); // must always happen for menu to game reset

        if (_fogAll)
            UnityEngine.Object.Destroy(_fogAll);

        if (_fogNone)
            UnityEngine.Object.Destroy(_fogNone);

        _fogAll = null;
        _fogNone = null;

        _isInit = false;
    }

    /// <summary>
    /// Fills every pixel with one colour and uploads it with Apply. A 2048x2048 texture means an
    /// array of about 4.2 million Color32 values.
    /// </summary>
    private static void InitFog(this Texture2D texture, Color32 color)
    {
        var colors = new Color32[texture.width * texture.height];
        for (var i = 0; i < colors.Length; i++)
            colors[i] = color;

        texture.SetPixels32(colors);
        texture.Apply();
    }

    /// <summary>Initialize the fog textures for quick map exploration and reset</summary>
    /// <remarks>Must be done at game load and when the map is created.</remarks>
    internal static bool InitFogCache()
    {
        // This is cleared up front so any early return leaves the cache marked unusable.
        _isInit = false;

        if (Configs.DisableFogCache.Value)
        {
            ZenMod.Log.Warning("Fog cache is disabled");
            return false; // disabled via configuration
        }

        if (!IsValidMinimap())
            return false;

        ZenMod.Log.Info("Initialize the fog cache");
        // A dedicated server has no UI, so no fog textures are built there.
        if (ZNet.instance && ZNet.instance.IsDedicated())
        {
            ZenMod.Log.Info("Dedicated server, no UI, aborting fog cache creation");
            return false;
        }

        // Any earlier cache is destroyed first so the old textures are not leaked when rebuilding.
        RemoveFogCache();
        _fogAll = Create(Minimap.instance.m_fogTexture, "All");
        _fogNone = Create(Minimap.instance.m_fogTexture, "None");

        _fogAll.InitFog(Color.white);
        _fogNone.InitFog(Color.clear);
        return _isInit = true;

        Texture2D Create(Texture2D tex, String name)
        {
            ZenMod.Log.Info($"Initialize texture {name} size {tex.width}x{tex.height}");
            // The copy keeps the source format and mip count, which Graphics.CopyTexture needs.
            // The texture is created as linear, with the last argument true.
            return new(tex.width, tex.height, tex.format, tex.mipmapCount, false, true);
        }
    }

    private static bool FastExploreAll()
    {
        if (!ValidateFogCache())
            return false; // cache state not valid; fallback to vanilla
        
        ZenMod.Log.Info("Set the fog texture to no fog");
        // The GPU copy must be followed by Apply so the texture state stays in step. The explored
        // bits are then set to match the cleared fog.
        Graphics.CopyTexture(_fogNone, Minimap.instance.m_fogTexture);
        Minimap.instance.m_fogTexture.Apply();

        ZenMod.Log.Info("Set the explored area to all");
        Minimap.instance.m_explored.SetAll(true);
        return true;
    }

    /// <summary>Speedup Minimap.Reset() using a cached fog texture</summary>
    /// <remarks>Minimap.OnMapRightClick, Minimap.OnDeathDone, Minimap.Reset_should_remove_sharedMapDataFeed</remarks>
    private static bool FastReset()
    {
        if (!ValidateFogCache())
            return false; // cache state not valid; fallback to vanilla

        ZenMod.Log.Info("Set the fog texture to all fog");
        Graphics.CopyTexture(_fogAll, Minimap.instance.m_fogTexture);
        Minimap.instance.m_fogTexture.Apply();

        ZenMod.Log.Info("Reset the explored area to none");
        Minimap.instance.m_explored.SetAll(false);
        // A reset also clears the area explored by others, not just the local player's area.
        Minimap.instance.m_exploredOthers.SetAll(false);
        return true;
    }
}
