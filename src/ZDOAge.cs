using System;

namespace ZenMap;

/// <summary>
/// A table's age is the world time since the epoch stored in its ZDO.
/// </summary>
internal static class ZDOAge
{
    private static readonly int ZDOVarEpoch = "ZenMap_Epoch".GetStableHashCode();

    private static long Now => ZNet.instance.GetTime().Ticks;

    public static void InitEpoch(this ZDO zdo)
    {
        if (zdo.GetLong(ZDOVarEpoch) == 0L)
            zdo.Set(ZDOVarEpoch, Now);
    }

    public static double GetAgeSeconds(this ZDO zdo)
    {
        var epoch = zdo.GetLong(ZDOVarEpoch);
        return epoch == 0L ? 0.0 : Math.Max(0.0, (Now - epoch) / (double)TimeSpan.TicksPerSecond);
    }

    public static void AccelerateAge(this ZDO zdo, float seconds)
    {
        zdo.InitEpoch();
        zdo.Set(ZDOVarEpoch, zdo.GetLong(ZDOVarEpoch) - (long)(seconds * TimeSpan.TicksPerSecond));
    }
}
