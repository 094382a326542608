/*
 * Hides the large map's cloud layer by swapping the cloud texture on the shared large-map material
 * for a transparent 1x1 texture. This happens by config when viewing at a map table or with a map
 * item, or while a hide key or the right stick is held. The original texture is cached on the
 * first large-map update and restored on reset and shutdown. _isVisible tracks which texture is
 * currently set, so SetTexture runs only on changes.
 */
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace ZenMap;

[HarmonyPatch]
internal static class MapClouds
{
    private static bool IsHideCloudsMapTable =>
        !Configs.ShowMapClouds.Value.HasFlag(MapType.MapTable) && MapLocation.IsMapTable();

    private static bool IsHideCloudsMapItem =>
        !Configs.ShowMapClouds.Value.HasFlag(MapType.MapItem) && MapLocation.IsMapItem();

    private static Texture2D _cloudsCache;
    private static readonly Texture2D NoClouds;
    private static bool _isVisible = true;
    private static readonly int CloudTexID;

    static MapClouds()
    {
        CloudTexID = Shader.PropertyToID("_CloudTex");

        NoClouds = new(1, 1);
        NoClouds.SetPixel(0, 0, Color.clear);
        NoClouds.Apply();
    }

    /// <summary>
    /// Restores the original texture and clears the cache, so the next large-map update captures it
    /// afresh from the current minimap.
    /// </summary>
    public static void ResetState()
    {
        if (Minimap.instance && _cloudsCache)
        {
            Minimap.instance.m_mapLargeShader.SetTexture(CloudTexID, _cloudsCache);
        }

        _isVisible = true;
        _cloudsCache = null;
    }

    internal static void Shutdown()
    {
        if (_cloudsCache && Minimap.instance)
        {
            Minimap.instance.m_mapLargeShader.SetTexture(CloudTexID, _cloudsCache);
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.Start))]
    private static void Minimap_Start()
    {
        ResetState();
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateMap))]
    private static void Minimap_UpdateMap(Minimap __instance)
    {
        if (__instance.m_mode != Minimap.MapMode.Large)
        {
            return;
        }

        // The material is shared between both tables and items, which makes it tricky
        // to hide for one and not the other. Solution: Cache the texture when first run
        // and manually swap it after each time someone shows the map.

        Material mapLargeShader = __instance.m_mapLargeShader;

        if (!_cloudsCache)
        {
            _cloudsCache = (Texture2D)mapLargeShader.GetTexture(CloudTexID);
        }

        // Once this no longer applies, _isVisible is false with no key held, so the key branch
        // below restores the clouds.
        if (IsHideCloudsMapTable || IsHideCloudsMapItem)
        {
            if (!_isVisible)
            {
                return;
            }

            mapLargeShader.SetTexture(CloudTexID, NoClouds);

            _isVisible = false;

            return;
        }

        bool isKeyPressed = ZInput.GetKey(Configs.InputHideMapCloudsKey.Value)
                            || ZInput.GetButton("JoyRStick");

        // Proceeds only when the state must flip: the key is held while clouds show, or released
        // while they are hidden.
        if (isKeyPressed != _isVisible)
        {
            return;
        }

        _isVisible = !isKeyPressed;
        mapLargeShader.SetTexture(CloudTexID, _isVisible ? _cloudsCache : NoClouds);
    }
}
