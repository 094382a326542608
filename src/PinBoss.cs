using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace ZenMap;

/// <summary>
/// Applies Boss Reveal where the game reveals a boss location from a Vegvisir.
/// </summary>
[HarmonyPatch]
internal static class PinBoss
{
    public enum RevealMode
    {
        Never,
        Anywhere,
        NearOnly
    }

    /// <summary>
    /// A Vegvisir counts as near when the boss altar lies within a fully charted table's radius of it.
    /// </summary>
    private static float NearRange => Configs.MapTableFullRadius.Value;

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Game), nameof(Game.DiscoverClosestLocation))]
    private static void Game_DiscoverClosestLocation(string name, Vector3 point, int pinType, ref bool __runOriginal)
    {
        if ((Minimap.PinType)pinType != Minimap.PinType.Boss) return;
        switch (Configs.PinBossReveal.Value)
        {
            case RevealMode.Never:
                __runOriginal = false;
                break;
            case RevealMode.NearOnly:
                __runOriginal = ZoneSystem.instance.FindClosestLocation(name, point, out var location) &&
                                location.m_position.DistanceToXZ(point) <= NearRange;
                break;
        }
    }
}
