/*
 * Harmony postfixes on Tameable put a tracked map pin on a mount when it is saddled and remove it
 * when the saddle is dropped. Only mounts whose prefab name is found in the TrackedMounts setting
 * are handled. Both paths act only when the original game method returned true. They check that
 * the network view is valid before passing its ZDO to MapTrack.
 */
using HarmonyLib;
using System;
using System.Linq;
using Zen.Lib;
using Logging = Zen.Logging<ZenMap.Plugin>;

namespace ZenMap
{
    [HarmonyPatch]
    static class PinToMount
    {
        static bool IsTrackedMount(this Tameable tameable)
        {
            // Looks up the prefab name of the mount's network view in the configured TrackedMounts
            // value; mounts not found there are ignored by both patches.
            return Configs.TrackedMounts.Value.Contains(tameable.m_nview.GetPrefabName());
        }

        static void StartTracking(this Tameable tameable)
        {
            if (!tameable.m_nview.IsValid())
            {
                Logging.Error("m_nview is not valid");
                return;
            }
            MapTrack.AddPin(tameable.m_nview.GetZDO(), true, MapTrack.MountPinType);
        }

        static void StopTracking(this Tameable tameable)
        {
            if (tameable.m_nview.IsValid())
                MapTrack.StopTracking(tameable.m_nview.GetZDO());
            else
                Logging.Error("m_nview is not valid");
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Tameable), nameof(Tameable.UseItem))]
        static void Tameable_UseItem(Tameable __instance, ItemDrop.ItemData item, bool __result)
        {
            if (!__instance.IsTrackedMount())
                return;
            // Only the saddle item defined for this tameable counts, compared by prefab name;
            // feeding or other item use on the mount does not add a pin.
            if (__instance.m_saddleItem?.GetPrefabName() == item.GetPrefabName())
            {
                // __result is what UseItem returned, so a saddle the game refused does not start
                // tracking.
                if (__result)
                    StartTracking(__instance);
            }
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Tameable), nameof(Tameable.DropSaddle))]
        static void Tameable_DropSaddle(Tameable __instance, bool __result)
        {
            if (!__instance.IsTrackedMount())
                return;
            // Tracking stops only when DropSaddle reports that a saddle was actually removed.
            if (__result)
                StopTracking(__instance);
        }
    }
}
