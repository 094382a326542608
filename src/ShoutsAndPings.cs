/*
 * Harmony patches on Chat and Minimap hide ping text in the world and shout pins on the map,
 * depending on settings. In-world ping text is blocked when it is created, unless the large map is
 * open. Ping text that already exists is hidden after each update. Outside god mode, the large map
 * skips the shout pin update and removes all shout pins.
 */
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace ZenMap
{
    // Patch for features that remove the shouts and pings from being shown betwen maps
    [HarmonyPatch]
    static class ShoutsAndPings
    {
        [HarmonyPrefix, HarmonyPatch(typeof(Chat), nameof(Chat.AddInworldText))]
        static void AddInWorldText(Talker.Type type, Vector3 position, ref bool __runOriginal)
        {
            // While the large map is open, AddInworldText always runs, whatever the settings say.
            if (Minimap.instance.m_mode == Minimap.MapMode.Large)
                return;
            // Shout cannot be toggled off, but ping can be.
            if (type == Talker.Type.Ping)
            {
                // False skips the original AddInworldText, so no ping text is created in the
                // world; other types leave __runOriginal untouched.
                __runOriginal = !Configs.HideMapPingInWorld.Value;
            }
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Chat), nameof(Chat.UpdateWorldTextField))]
        static void UpdateWorldTextField(Chat.WorldTextInstance wt)
        {
            if (wt.m_type != Talker.Type.Ping)
                return;
            if (Configs.HideMapPingInWorld.Value)
            {
                // This also hides pings that got past the prefix, for example ones created while
                // the large map was open.
                wt.m_textMeshField.gameObject.SetActive(false);
            }
        }

        [HarmonyPrefix, HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateShoutPins))]
        static void UpdateShoutPins(Minimap __instance, ref bool __runOriginal)
        {
            if (!Configs.HideShoutPings.Value)
                return;
            if (Map.IsGodMode)
                return;
            if (__instance.m_mode != Minimap.MapMode.Large)
                return;

            // Each pin is removed from the minimap before the list is cleared, because clearing
            // first would drop the references and leave those pins on the map.
            __runOriginal = false;
            __instance.m_shoutPins.Do(__instance.RemovePin);
            __instance.m_shoutPins.Clear();
        }
    }
}
