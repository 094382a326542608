/*
 * Supports bonfire pins. It refreshes minimap pins after a bonfire is interacted with, and
 * estimates from a ZDO's saved data whether a fireplace is still burning.
 */
using HarmonyLib;
using Pin = ZenMap.MapTrack.Pin;
using Zen.Lib;

namespace ZenMap;

[HarmonyPatch]
internal static class FireplaceUtils
{
    private static readonly int ZDOVarInfiniteFuel = "Zen_InfiniteFuel".GetStableHashCode();

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.Interact))]
    private static void Fireplace_Interact(Fireplace __instance)
    {
        int hash = __instance.gameObject.GetPrefabName().GetStableHashCode();

        if (hash == Pin.Bonfire)
        {
            Minimap.instance.m_pinUpdateRequired = true;
        }
    }

    public static bool IsLit(ZDO zdo)
    {
        Fireplace fireplace = GlobalStatic.GetPrefab<Fireplace>(zdo.GetPrefabName());

        if (fireplace.m_infiniteFuel || zdo.GetBool(ZDOVarInfiniteFuel))
        {
            return true;
        }

        if (fireplace.m_secPerFuel <= 0)
        {
            return false;
        }

        float fuel = zdo.GetFloat(ZDOVars.s_fuel);
        System.DateTime now = ZNet.instance.GetTime();
        System.DateTime fuelTime = new(
            zdo.GetLong(ZDOVars.s_lastTime, now.Ticks)
        );
        // Remaining fuel is stored fuel minus elapsed seconds divided by seconds per fuel. For
        // example, fuel 2 at 60 s per fuel with 90 s elapsed leaves 0.5, so the fire is lit. A
        // missing timestamp defaults to now, and negative elapsed time counts as zero.
        double deltaTime = (now - fuelTime).TotalSeconds;
        double burnAmount = System.Math.Max(0, deltaTime) / fireplace.m_secPerFuel;
        double fuelLeft = fuel - burnAmount;

        return fuelLeft > 0;
    }
}
