using HarmonyLib;

namespace ZenMap;

/// <summary>
/// Tombstones are tracked pins, so the game's own death pin is not added; MapTrack sets AllowAdd
/// around its own Minimap.AddPin call.
/// </summary>
[HarmonyPatch]
internal static class PinDeath
{
    public static bool AllowAdd;

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.AddPin))]
    private static void Minimap_AddPin(Minimap.PinType type, ref Minimap.PinData? __result, ref bool __runOriginal)
    {
        if (type != Minimap.PinType.Death || AllowAdd) return;
        __result = null;
        __runOriginal = false;
    }
}
