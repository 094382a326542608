/*
 * Harmony patches that change the large map, map tables and signs, mostly only while the world's
 * no-map global key is set. A map table stores a text label and grows an explored radius from its
 * ZDO age. Reading a table opens a MapLocation view, and writing to one turns a parchment or map
 * item into a new map item that carries that location. While a MapLocation is in use, the
 * UpdateMap prefix takes over the map update with fixed centering and clamped zoom, and other
 * prefixes block pin naming, exploring and the game's own map toggle. PinShow picks which pins
 * appear, and PinToSign lets a map-pin item or hammer attach or remove a tracked pin on a sign.
 */
using Splatform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zen.Interop;
using Zen.Lib;
using Zen.Lib.Controls;
using Logging = Zen.Logging<ZenMap.Plugin>;

namespace ZenMap
{
    [HarmonyPatch]
    internal static class Map
    {
        /// <summary>
        /// Reads the global key on every access rather than caching it, so a key change takes
        /// effect at once; ZoneSystem.instance must exist.
        /// </summary>
        public static bool IsNoMapKey
        {
            get { return ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoMap); }
        }

        /// <summary>
        /// False when there is no local player, because the Unity bool conversion treats a missing
        /// object as false before InGodMode is called.
        /// </summary>
        public static bool IsGodMode =>
            Player.m_localPlayer && Player.m_localPlayer.InGodMode();
        
        public static bool IsMapReady => MapHideBiomes.IsMapReady;

        /// <summary>
        /// Inverse of the GuiScale preference, which defaults to 1: a GuiScale of 1.25 gives 0.8,
        /// so sizes multiplied by this counter the UI scale.
        /// </summary>
        private static float AccessibilityGuiScale =>
            1f / PlayerPrefs.GetFloat("GuiScale", 1f);

        /// <summary>
        /// Held state, not a press, so the label toggle stays active only while the key or gamepad
        /// button is down.
        /// </summary>
        public static bool IsLabelTogglePressed =>
            ZInput.GetKey(Configs.InputPinShowLabelsKey.Value) || ZInput.GetButton("JoyButtonY");

        public static bool IsInfoTogglePressed =>
            ZInput.GetKey(Configs.InputHideInfoKey.Value) || ZInput.GetButton("JoyLStick");

        /// <summary>
        /// ZDO age in seconds, which ExploredRadius divides into days. An invalid network view logs
        /// a warning and yields 0, which ExploredRadius then raises to its 5% floor.
        /// </summary>
        private static double TimeElapsedSeconds(this MapTable table)
        {
            if (table.m_nview.IsValid())
                return table.m_nview.GetZDO().GetAgeSeconds();

            Logging.Warning("MapTable ZNetView invalid");

            return 0;
        }
        
        /// <summary>
        /// Claims ownership before writing, so the label is written through the owning client's
        /// ZDO.
        /// </summary>
        private static void SetLabel(this MapTable table, string name)
        {
            table.m_nview.ClaimOwnership();
            table.m_nview.GetZDO().Set(ZDOVars.s_text, name);
        }

        /// <summary>
        /// Returns an empty string when the view is invalid or no label is set; the hover text
        /// compares against string.Empty to decide whether to show it.
        /// </summary>
        private static string GetLabel(this MapTable table)
        {
            if (!table.m_nview.IsValid())
                return string.Empty;

            return table.m_nview.GetZDO().GetString(ZDOVars.s_text, "");
        }
        
        /// <summary>
        /// Bundles the label, the world position and the current explored radius; both reading and
        /// writing a table start from this value.
        /// </summary>
        private static MapLocation GetLocation(this MapTable table) =>
            new(GetLabel(table), table.transform.position, ExploredRadius(table));

        /// <summary>
        /// Worked example: with a 1800 s day, an age of 3600 s is 2 days, and with DaysUntilFull at
        /// 4 that is 0.5, so the radius is half of MapTableFullRadius. The clamp keeps a new table
        /// at 5% of the radius and stops growth at 100%.
        /// </summary>
        private static float ExploredRadius(this MapTable table)
        {
            var day = (float) (table.TimeElapsedSeconds() / EnvMan.instance.m_dayLengthSec);
            var percent = Mathf.Clamp(day / Configs.MapTableDaysUntilFull.Value, 0.05f, 1f);
            return Configs.MapTableFullRadius.Value * percent;
        }
        
        /// <summary>
        /// Uses the location's Percent. With DaysUntilFull 4 and Percent 0.5 this gives 4 -
        /// floor(2) = 2; a Percent of 1 gives 0, and the read hover text then drops its charting
        /// line.
        /// </summary>
        private static int GetDaysRemaining(this MapTable table)
        {
            var map = table.GetLocation();
            return Configs.MapTableDaysUntilFull.Value -
                   Mathf.FloorToInt(Configs.MapTableDaysUntilFull.Value * map.Percent);
        }

        /// <summary>
        /// Claims ownership, then advances the ZDO age by the given seconds. OnRead's admin key
        /// passes one day length, which adds a day of charting.
        /// </summary>
        private static void AccelerateAge(this MapTable table, float seconds)
        {
            table.m_nview.ClaimOwnership();
            table.m_nview.GetZDO().AccelerateAge(seconds);
        }

        /// <summary>
        /// Plays the table's write effect at its position; used as feedback after renaming, aging
        /// and creating a map item.
        /// </summary>
        private static void ApplyWriteFX(this MapTable table)
        {
            var t = table.transform;
            table.m_writeEffects.Create(t.position, t.rotation);
        }

        /// <summary>
        /// Replaces the GetOtherPublicPlayers call inside UpdatePlayerPins with the local filter
        /// below, so these rules decide which other players get map pins.
        /// </summary>
        [HarmonyTranspiler]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdatePlayerPins))]
        private static IEnumerable<CodeInstruction> Minimap_UpdatePlayerPins(IEnumerable<CodeInstruction> codes)
        {
            // Takes the ZNet instance as its first parameter so it matches the replaced instance
            // call. It skips entries with no character and the local client's own entry. Without a
            // local player, the public-position flag alone decides. God mode shows everyone. PvP
            // combined with PinPvPBlind hides everyone. Otherwise a player must share their
            // position and PinShow must include Player.
            void GetOtherPublicPlayers(ZNet instance, List<ZNet.PlayerInfo> infos)
            {
                infos.AddRange(instance.m_players
                    .Where(info =>
                    {
                        if (info.m_characterID == ZDOID.None) return false;
                        if (info.m_characterID == instance.m_characterID) return false;
                        if (!Player.m_localPlayer) return info.m_publicPosition;
                        if (Player.m_localPlayer.InGodMode()) return true;
                        if (Player.m_localPlayer.IsPVPEnabled() && Configs.PinPvPBlind.Value) return false;
                        return info.m_publicPosition && PinShow().HasFlag(PinOption.Player);
                    }));
            }

            return codes.MethodReplacer(
                AccessTools.DeclaredMethod(typeof(ZNet), nameof(ZNet.GetOtherPublicPlayers)),
                ((Action<ZNet, List<ZNet.PlayerInfo>>)GetOtherPublicPlayers).Method
            );
        }

        /// <summary>
        /// Replaces every SetSizeWithCurrentAnchors call in UpdatePins so that pin sizes go through
        /// AccessibilityGuiScale; a 32-unit pin at GuiScale 2 becomes 16.
        /// </summary>
        [HarmonyTranspiler]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdatePins))]
        private static IEnumerable<CodeInstruction> Minimap_UpdatePins(IEnumerable<CodeInstruction> codes)
        {
            void SetSizeWithCurrentAnchors(RectTransform rt, RectTransform.Axis axis, float size)
            {
                rt.SetSizeWithCurrentAnchors(axis, size * AccessibilityGuiScale);
            }

            return codes.MethodReplacer(
                AccessTools.Method(typeof(RectTransform), nameof(RectTransform.SetSizeWithCurrentAnchors)),
                ((Action<RectTransform, RectTransform.Axis, float>)SetSizeWithCurrentAnchors).Method
            );
        }

        /// <summary>
        /// Runs on every map update. Holding the info toggle hides the large-map pins and the biome
        /// name. When a MapLocation is in use, the original update is skipped and the steps below
        /// replace it.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateMap))]
        private static void Minimap_UpdateMap(Minimap __instance, ref bool __runOriginal, float dt)
        {
            Minimap minimap = __instance;

            minimap.m_pinRootLarge.gameObject.SetActive(!IsInfoTogglePressed);
            minimap.m_biomeNameLarge.gameObject.SetActive(!IsInfoTogglePressed);

            if (!MapLocation.InUse)
                return;

            __runOriginal = false;

            // Zoom speed is proportional to the current zoom: at m_largeZoom 0.1 the range is 0.2,
            // so a wheel value clamped to ±0.05 changes zoom by at most 0.01 per frame.
            float zoomRange = minimap.m_largeZoom * 2f;
            float delta = Mathf.Clamp(ZInput.GetMouseScrollWheel(), -.05f, .05f) * zoomRange;

            // Trigger input overwrites the wheel delta. If both triggers are held, the right
            // trigger wins because it is checked last.
            if (ZInput.IsGamepadActive())
            {
                if (ZInput.GetButton("JoyLTrigger"))
                    delta = -zoomRange * dt;
                if (ZInput.GetButton("JoyRTrigger"))
                    delta = zoomRange * dt;
            }

            // A positive delta, from scrolling up or the right trigger, lowers m_largeZoom. The
            // bounds come from Map.Zoom, which scales with the table's full radius.
            minimap.m_largeZoom = Mathf.Clamp(minimap.m_largeZoom - delta, Map.Zoom.Min, Map.Zoom.Max);

            minimap.m_gamepadCrosshair.gameObject.SetActive(false);

            // Hides the first hint and recenters on the active location every frame, so the view
            // cannot be panned away from it.
            minimap.m_hints[0].SetActive(false);
            minimap.UpdatePlayerMarker(Player.m_localPlayer, Quaternion.identity);
            minimap.CenterMap(MapLocation.Active.Position);
        }

        /// <summary>
        /// While the large map or the pin selector is open, input is reported as not taken and the
        /// controller's own input step is skipped, so the character does not move.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerController), nameof(PlayerController.TakeInput))]
        private static void BlockMovementIfMapOpen(ref bool __runOriginal, ref bool __result)
        {
            if (!Minimap.IsOpen() && !MapPinSelect.IsOpen) return;

            __result = false;
            __runOriginal = false;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.Start))]
        private static void Minimap_Start(Minimap __instance)
        {
            // Right-aligns the large biome label and moves its left anchor to 0, so the text box
            // reaches from the left edge to its right anchor and the text sits at the top right.
            __instance.m_biomeNameLarge.alignment = TextAlignmentOptions.TopRight;
            __instance.m_showNamesZoom = 0;
            
            RectTransform rt = (RectTransform) __instance.m_biomeNameLarge.transform;
            Vector2 anchorMin = rt.anchorMin;
            anchorMin.x = 0;
            rt.anchorMin = anchorMin;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.ShowPinNameInput))]
        private static void Minimap_ShowPinNameInput(ref bool __runOriginal)
        {
            // Suppresses the pin name input while a location view is showing.
            __runOriginal = !MapLocation.InUse;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.IsPointVisible))]
        private static void Minimap_IsPointVisible(Minimap __instance, Vector3 p, ref bool __result)
        {
            // A point that passes the game's own check still counts as invisible unless it is also
            // explored.
            __result = __result && __instance.IsExplored(p);
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateExplore))]
        private static void Minimap_UpdateExplore(Minimap __instance, ref bool __runOriginal)
        {
            // Exploration is skipped only when both conditions hold, so showing a location in a
            // no-map world records nothing new.
            __runOriginal = !(IsNoMapKey && MapLocation.InUse);
        }
        
        /// <summary>
        /// Runs after every mode change. Global tracking interest follows whether the large map is
        /// showing, and any other mode closes the MapLocation, so the next time the map opens it
        /// starts without a location view.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.SetMapMode))]
        private static void Minimap_SetMapMode(Minimap __instance, Minimap.MapMode mode)
        {
            MapTrack.ClientSetGlobalTrackingInterest(mode == Minimap.MapMode.Large);

            if (mode != Minimap.MapMode.Large)
            {
                MapLocation.Close();
                return;
            }

            SetAspectRatio();
            // Deferred one frame with NextFrame, then hides the inventory if it is showing when
            // the large map opens.
            __instance.NextFrame(() =>
            {
                if (InventoryGui.IsVisible())
                {
                    InventoryGui.instance.Hide();
                }
            });
            
            // The god-mode notice appears only on the unrestricted map, not in a location view.
            // With GodModeFullMap in a no-map world, the whole map is also explored.
            if (!MapLocation.InUse && IsGodMode) 
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                    "God mode: Unrestricted map");
                if(Configs.GodModeFullMap.Value && IsNoMapKey)
                    Minimap.instance.ExploreAll();
            }
            
            // Equivalent to IsGodMode && (!IsNoMapKey || !MapLocation.InUse), so MapUI shows only
            // in god mode, and in a no-map world only outside a location view.
            MapUI.Show(IsNoMapKey && !MapLocation.InUse && IsGodMode ||
                        !IsNoMapKey                     && IsGodMode);
        }

        /// <summary>
        /// Sets the large map root width from a fixed target: at GuiScale 1 the width is 1920 - 300
        /// = 1620. On a 2560-wide screen with ScaleFactor 1, diff is 940, so sizeDelta.x becomes
        /// -940.
        /// </summary>
        private static void SetAspectRatio()
        {
            float width = (1920 * AccessibilityGuiScale) - 300f;
            float diff = (Screen.width / UI.ScaleFactor) - width;
            RectTransform rt = (RectTransform) Minimap.instance.m_largeRoot.transform;
            Vector2 size = rt.sizeDelta;
            size.x = -diff;
            rt.sizeDelta = size;
        }

        /// <summary>
        /// Returns true when the map button should open the last-used map item instead of the
        /// game's map. That happens only for a ready, non-god player in a no-map world, with no UI
        /// and no location view open.
        /// </summary>
        private static bool CheckForInput()
        {
            if (!Player.m_localPlayer.IsReady()) return false;
            if (IsGodMode) return false;
            if (!IsNoMapKey) return false;
            if (UI.IsOpen) return false;
            if (MapLocation.InUse) return false;
            // Precedence groups this as (no Map press and no JoyMap press) or JoyAlt held, so a
            // fresh press of either button passes unless JoyAlt is also held.
            if (!ZInput.GetButtonDown("Map") && !ZInput.GetButtonDown("JoyMap") || ZInput.GetButton(ControlInputs.JoyAlt)) return false;

            MapItem.ShowLastUsed();
            return true;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.Update))]
        private static void Minimap_Update(ref bool __runOriginal)
        {
            // Skips Minimap.Update only on the frame the press is taken here, so the game's own
            // toggle does not also react to it.
            __runOriginal = !CheckForInput();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(MapTable), nameof(MapTable.Start))]
        private static void MapTable_Start(MapTable __instance)
        {
            // Only the owner initializes the ZDO epoch, because ZDO writes belong to the owning
            // client.
            if (__instance.m_nview.IsOwner())
            {
                __instance.m_nview.GetZDO().InitEpoch();
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(MapTable), nameof(MapTable.GetReadHoverText))]
        private static void MapTable_GetReadHoverText(MapTable __instance, ref string __result, ref bool __runOriginal)
        {
            // Outside no-map worlds the original hover text is used. Otherwise the text is built
            // from localization tokens and localized once at the end.
            if (!IsNoMapKey) return;

            __runOriginal = false;
            
            if (!IsMapReady)
            {
                __result = __instance.PromptLoading().Localize();
                return;
            }

            __result = __instance.m_name + "\n";
            __result += UI.PromptInteract + " $piece_readmap";

            // The rename prompt appears only where the ward allows access, which is the same check
            // Switch_Interact applies before opening the rename prompt.
            if (__instance.transform.position.CanAccessWard())
            {
                __result += "\n" + UI.PromptInteractAlt + " $hud_rename";
            }

            var name = __instance.GetLabel();
            if (name != string.Empty)
            {
                __result += $"\n<color={UIColor.MinorInfo}>{name}</color>";
            }

            // A value of 0 or less means the table is fully charted, so no charting line is shown.
            var replenish = __instance.GetDaysRemaining();
            if (replenish > 0)
            {
                // One day uses the singular token; any other count fills the plural token with the
                // number.
                var days =
                    replenish == 1 ? "$map_charting_single" : "$map_charting_plural".Localize(replenish.ToString());
                
                __result += $"\n\n<color={UIColor.MinorInfo}>{days}</color>";
            }

            __result = __result.Localize();
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(MapTable), nameof(MapTable.GetWriteHoverText))]
        private static void MapTable_GetWriteHoverText(MapTable __instance, ref string __result, ref bool __runOriginal)
        {
            // Same no-map and loading gates as the read hover. When map item crafting is off the
            // text is empty; the use-item line appears only when the player carries a map item and
            // recrafting is not disabled.
            if (!IsNoMapKey) return;

            __runOriginal = false;
            
            if (!IsMapReady)
            {
                __result = __instance.PromptLoading().Localize();
                return;
            }

            if (Configs.CraftMapItemEnabled.Value)
            {
                __result = __instance.m_name + "\n";
                __result += UI.PromptInteract + " $piece_writemap";
                if (Player.m_localPlayer.GetInventory().ContainsItemByPrefab(MapItem.PrefabName) &&
                    Configs.CraftMapItemRecraft.Value != MapRecraftOption.Disabled)
                {
                    __result += "\n" + UI.PromptUseItem + " $piece_useitem";
                }
            }
            else
            {
                __result = string.Empty;
            }

            __result = __result.Localize();
        }

        /// <summary>
        /// Returns raw tokens; callers localize the result.
        /// </summary>
        private static string PromptLoading(this MapTable table)
            => $"{table.m_name}\n<color={UIColor.MinorInfo}>$hud_reloading...</color>";

        private static void PromptLabel(this MapTable table)
        {
            // Prefills the current label. On confirm, the input becomes the label, a top-left
            // message shows it, and the write effect plays.
            TextPrompt.Show("$map_region_prompt", table.GetLabel(), input =>
            {
                table.SetLabel(input);
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, $"$hud_rename: {input}",
                    icon: Minimap.instance.GetSprite(Minimap.PinType.Icon1));
                table.ApplyWriteFX();
            }, 50);
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Switch), nameof(Switch.Interact))]
        private static void Switch_Interact(Switch __instance, Humanoid character, bool hold, bool alt, ref bool __result, ref bool __runOriginal)
        {
            // Acts only on the switch that is the table's read switch, found through the target of
            // its use callback; every other switch falls through to the original.
            if (!(__instance.m_onUse.Target is MapTable mapTable)) return;
            if (__instance != mapTable.m_readSwitch) return;
            // Only a tap of alt-interact renames; holding, or a plain interact, still reads the
            // map.
            if (!alt || hold) return;
            if (!__instance.transform.position.CanAccessWard()) return;

            mapTable.PromptLabel();
            __runOriginal = false;
            __result = true;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(MapTable), nameof(MapTable.OnRead), typeof(Switch), typeof(Humanoid), typeof(ItemDrop.ItemData))]
        private static void MapTable_OnRead(MapTable __instance, ref bool __runOriginal, ItemDrop.ItemData item)
        {
            Logging.Debug("Read the MapTable");
            // In no-map worlds the original never runs. Nothing happens while the map loads or
            // when an item is used on the read switch.
            if (!IsNoMapKey) return;
            __runOriginal = false;
            if (!IsMapReady) return;
            if (item != null) return;

            // In god mode the admin key ages the table by one day length instead of opening the
            // view.
            if (IsGodMode && ZInput.GetKey(Configs.InputAdminMapTableAccelerateAgeKey.Value))
            {
                __instance.AccelerateAge(EnvMan.instance.m_dayLengthSec);
                __instance.ApplyWriteFX();
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Map table aged 1 day");
                return;
            }

            var mapLocation = __instance.GetLocation();
            mapLocation.Show();
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(MapTable), nameof(MapTable.OnWrite))]
        private static void MapTable_OnWrite(MapTable __instance, Humanoid user, ItemDrop.ItemData item, ref bool __runOriginal, ref bool __result)
        {
            Logging.Debug("Write the MapTable");
            if (!IsNoMapKey) return;

            // Only empty-handed use, parchment or a map item is taken over; any other item goes to
            // the original write.
            if (item != null && !item.IsMapParchment() && !item.IsMapItem()) return;
            
            // The original is blocked before the readiness and config checks, so those early
            // returns leave the write unhandled with a false result.
            __runOriginal = false;
            __result = false;
            
            if (!IsMapReady) return;
            if (!Configs.CraftMapItemEnabled.Value) return;
            
            if (item.IsMapItem())
            {
                switch (Configs.CraftMapItemRecraft.Value)
                {
                    case MapRecraftOption.Disabled:
                        return;
                    // OriginTable requires the map item to be within the configured range of this
                    // table. The message shows the distance from the item's stored location, or no
                    // number when no location can be read from the item.
                    case MapRecraftOption.OriginTable:
                        if (!item.IsNear(__instance.transform.position, Configs.CraftMapItemRecraftMaxRange.Value,
                                out var distance))
                        {
                            var message = "$piece_toofar: " + MapLocation.ReadFrom(item)?.Position.DistanceToXZ(__instance.transform.position).ToString("0");
                            var icon = __instance.GetComponentInParent<Piece>()?.m_icon;
                            Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, message, icon: icon);
                            return;
                        }
                        break;
                }
            }
            else
            {
                // For empty-handed use, the first parchment found by prefab name in the inventory
                // becomes the item to consume.
                item ??= user.GetInventory().GetItem(MapParchment.PrefabName, -1, true);
                if (!item.IsMapParchment())
                {
                    user.Message(MessageHud.MessageType.Center, "$msg_donthaveany $map_item_parchment");
                    return;
                }
            }

            if (item == null)
            {
                Logging.Warning("Item is null, this should never happen");
                return;
            }

            // Reports the write as handled now, although the item is created later, in the label
            // prompt's callback, after the label is confirmed.
            __result = true;

            var mapLocation = __instance.GetLocation();
            mapLocation.PromptLabel(() =>
            {
                CreateMapItem(__instance, user, item, mapLocation);
            });
        }

        /// <summary>
        /// Adds the new map item before removing the consumed one, so when the inventory is full
        /// the parchment or old map stays in place. The new item gets the crafter, the next variant
        /// and the location.
        /// </summary>
        private static void CreateMapItem(this MapTable mapTable, Humanoid user, ItemDrop.ItemData item, MapLocation mapLocation)
        {
            var reward = ObjectDB.instance.GetItemPrefab(MapItem.PrefabName);
            if (user.GetInventory().TryAddItem(reward, 1, out var newMap))
            {
                newMap.m_crafterName = Player.m_localPlayer.GetPlayerName();
                newMap.m_crafterID = Player.m_localPlayer.GetPlayerID();
                newMap.m_variant = MapItem.GetNextVariant();
                mapLocation.WriteTo(newMap);
            }
            else
            {
                user.Message(MessageHud.MessageType.Center, "$msg_noroom");
                return;
            }
            
            // If removal fails, the error is logged but the new map item is kept.
            var removed = user.GetInventory().RemoveItem(item, amount: 1);
            if (removed)
                user.ShowRemovedMessage(item, 1);
            else
                Logging.Error($"Unable to remove {item.GetName()} from inventory.");
            
            user.Message(MessageHud.MessageType.Center, "$msg_mapsynced");
            user.ShowPickupMessage(newMap, 1);
            mapTable.ApplyWriteFX();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateBiome))]
        private static void Minimap_UpdateBiome(Minimap __instance)
        {
            // Runs each biome update in large mode; the god-mode tag is appended before the other
            // checks.
            if (Minimap.instance.m_mode != Minimap.MapMode.Large) return;
            
            TMP_Text biomeName = __instance.m_biomeNameLarge;
            if (IsGodMode)
            {
                biomeName.text += "\n<color=yellow>GOD MODE</color>";
            }
            
            if (!IsNoMapKey) return;
            if (!MapLocation.InUse) return;

            // A location view restyles the label with a white fill and a black outline. On gamepad
            // the biome text is cleared, so only the label and calendar remain.
            biomeName.outlineColor = Color.black;
            biomeName.outlineWidth = 0.075f;
            biomeName.alpha = 1f;
            biomeName.color = Color.white;

            if (ZInput.IsGamepadActive())
                biomeName.text = string.Empty;

            string label = MapLocation.Active.Label;
            // A blank label leaves the biome text with only the styling above.
            if (label.IsNullOrWhiteSpace()) return;

            if (Configs.CalendarShow.Value)
            {
                string cal = MapLocation.Active.GetCalendarString(ZNet.instance.GetTimeSeconds());
                // Calendar text from a table, rather than a map item, gets the current-time
                // prefix.
                if (!MapLocation.IsMapItem())
                    cal = "$item_current " + cal;
                biomeName.text = $"<size=30>{label}</size>\r\n{cal.Localize()}\r\n{biomeName.text}";
            }
            else
            {
                biomeName.text = $"<size=30>{label}</size>\r\n{biomeName.text}";
            }
        }

        /// <summary>
        /// Map item settings take priority over map table settings. With neither in use, the
        /// compass settings apply, chosen by whether the player carries a map.
        /// </summary>
        internal static PinOption PinShow()
        {
            if (MapLocation.IsMapItem())
                return Configs.PinShowMapItem.Value;

            if (MapLocation.IsMapTable())
                return Configs.PinShowMapTable.Value;

            var withMap = Configs.PinShowCompassWithMap.Value;
            var noMap = Configs.PinShowCompassNoMap.Value;
            return InventoryCheck.HaveMap ? withMap : noMap;
        }
        
        /// <summary>
        /// Zoom bounds scale with the table's full radius relative to the world. WorldScale is
        /// m_maxZoom² × 10000, so with m_maxZoom 1, a full radius of 1000 and a ZoomScale of 1,
        /// Scaling is 0.1, Max is 0.0385 and Min is 0.005.
        /// </summary>
        public static class Zoom
        {
            private const float MaxLimit = 0.385f;
            private const float MinLimit = 0.05f;

            private static float WorldScale =>
                Minimap.instance.m_maxZoom * Minimap.instance.m_maxZoom * 10000;

            private static float Scaling => (Configs.MapTableFullRadius.Value / WorldScale) * Configs.ZoomScale.Value;
            public static float Max => MaxLimit * Scaling;
            public static float Min => MinLimit * Scaling;
        }

        /// <summary>
        /// Patches both RemovePinUnderPointer and UpdateMap at very low priority, replacing their
        /// RemovePin(Vector3, float) calls with a confirmation step.
        /// </summary>
        [HarmonyPatch]
        private static class MinimapPinRemove
        {
            [UsedImplicitly]
            private static IEnumerable<MethodInfo> TargetMethods()
            {
                yield return AccessTools.DeclaredMethod(typeof(Minimap), nameof(Minimap.RemovePinUnderPointer));
                yield return AccessTools.DeclaredMethod(typeof(Minimap), nameof(Minimap.UpdateMap));
            }

            [UsedImplicitly]
            [HarmonyPriority(Priority.VeryLow)]
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> codes)
            {
                return codes.MethodReplacer(
                    AccessTools.DeclaredMethod(typeof(Minimap), "RemovePin", new[] { typeof(Vector3), typeof(float) }),
                    ((Func<Minimap, Vector3, float, bool>)RemovePin_Intercept).Method);
            }

            /// <summary>
            /// Always returns false, so the caller sees nothing removed at the time. The pin
            /// closest to the click within the radius is removed only if Yes is chosen, which sets
            /// a 0.5 s input delay first and then pops the popup. With no pin nearby, no popup
            /// appears.
            /// </summary>
            private static bool RemovePin_Intercept(Minimap self, Vector3 pos, float radius)
            {
                Logging.Info("Right click, remove pin");
                
                Minimap.PinData pin = self.GetClosestPin(pos, radius);
                if (pin == null)
                    return false;
                
                string msg = MapTrack.GetLabel(pin) + "\n\n$msg_confirm";
                UnifiedPopup.Push(new YesNoPopup("$hud_removepin", msg, () =>
                {
                    self.inputDelay = 0.5f;
                    self.RemovePin(pin);
                    UnifiedPopup.Pop();
                }, No, true, false));

                void No()
                {
                    UnifiedPopup.Pop();
                }

                return false;
            }
        }
    }

    [HarmonyPatch]
    internal static class PinToSign
    {
        /// <summary>
        /// Adds a tracked pin keyed by the sign's ZDO. It returns false when the view is invalid or
        /// MapTrack refuses, and shows the message only on success.
        /// </summary>
        private static bool AddPin(this Sign sign, Minimap.PinType pinType)
        {
            if (!sign.m_nview.IsValid())
            {
                Logging.Error("Sign.m_nview is not valid");
                return false;
            }

            if (!MapTrack.AddPin(sign.m_nview.GetZDO(), true, pinType))
                return false;

            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_pin_added");
            return true;
        }

        /// <summary>
        /// Also hands out the pin found, which the hover text uses for its icon.
        /// </summary>
        private static bool HasPin(this Sign sign, out Minimap.PinData pin) =>
            (pin = MapTrack.FindPin(sign.m_nview.GetZDO())) != null;

        private static bool HasPin(this Sign sign) => HasPin(sign, out _);

        private static void RemovePin(this Sign sign)
        {
            Minimap.PinData pin = MapTrack.FindPin(sign.m_nview.GetZDO());
            if (pin == null)
            {
                Logging.Error("Attempting to remove pin from sign that does not have a pin");
                return;
            }

            MapTrack.RemovePin(pin);
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_removed");
        }
        
        /// <summary>
        /// Checks for room for one map pin first. The pin is removed only when the refund fits;
        /// otherwise a no-room message shows and the pin stays.
        /// </summary>
        private static bool RefundPin(this Sign sign)
        {
            ItemDrop.ItemData item = ObjectDB.instance.GetItemPrefab(MapPin.PrefabName).GetComponent<ItemDrop>().m_itemData;
            var player = Player.m_localPlayer;
            if (player.GetInventory().CanAddItem(item, 1))
            {
                sign.RemovePin();
                player.GetInventory().AddItem(item.m_dropPrefab, 1);
                player.Message(MessageHud.MessageType.TopLeft, "$piece_tombstone_recovered", 1, item.GetIcon());
                return true;
            }

            player.Message(MessageHud.MessageType.Center, "$msg_noroom");
            return false;
        }
        
        /// <summary>
        /// Adding needs a map pin item. Removing needs a hammer or a map pin. Returns an empty
        /// string when neither prompt applies.
        /// </summary>
        private static string GetPromptUseMapPin(Sign sign)
        {
            var inventory = Player.m_localPlayer.GetInventory();
            var result = string.Empty;
            if (!sign.HasPin())
            {
                if (inventory.ContainsItemByPrefab(MapPin.PrefabName))
                    result = "$hud_addpin";
            }
            else if (inventory.ContainsItemByPrefab("Hammer") ||
                     inventory.ContainsItemByPrefab(MapPin.PrefabName))
            {
                result = "$hud_removepin";
            }

            if (result == string.Empty)
                return string.Empty;

            return (UI.PromptUseItem + " " + result).Localize();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Sign), nameof(Sign.GetHoverText))]
        private static void Sign_GetHoverText(Sign __instance, ref string __result)
        {
            // Appends the pin prompt only if the hover text does not already contain a use-item
            // prompt.
            if (!__result.Contains(UI.PromptUseItem.Localize()))
            {
                __result += "\n" + GetPromptUseMapPin(__instance);
            }

            if (!__instance.HasPin(out var pin))
                return;

            // Marks a pinned sign by adding « after the localized sign name on any line that
            // begins with it, and sets the hover icons to the pin's icon.
            HoverItem.UpdateIcons(MapPin.Icon, pin.m_icon);

            var signName = "$piece_sign".Localize();
            var newName = signName + " «";
            __result = Regex.Replace(__result, "^" + signName, newName,
                RegexOptions.Multiline);
        }
        
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Sign), nameof(Sign.UseItem))]
        private static void Sign_UseItem(Sign __instance, ItemDrop.ItemData item, ref bool __result, ref bool __runOriginal)
        {
            // A hammer is taken over only when the sign already has a pin; a map pin handles both
            // adding and removing.
            var isHammer = item.GetPrefabName() == "Hammer";
            if (!item.IsMapPin() && !isHammer) return;
            if (isHammer && !__instance.HasPin()) return;

            __runOriginal = false;
            __result = true;

            var player = Player.m_localPlayer;
            var playerInventory = player.GetInventory();

            // Pins cannot be placed or removed indoors, and the result is reset to false.
            if (player.InInterior())
            {
                player.Message(MessageHud.MessageType.TopLeft, "$msg_no_pin_indoors");
                __result = false;
                return;
            }

            // With no pin yet, the inventory is closed and the pin selector opens. The map pin is
            // consumed only if the chosen pin is actually added.
            if (!__instance.HasPin())
            {
                if (InventoryGui.IsVisible())
                {
                    InventoryGui.instance.Hide();
                }

                MapPinSelect.Choose(pinType =>
                {
                    if (__instance.AddPin(pinType))
                    {
                        playerInventory.RemoveOneItem(item);
                    }
                });
                return;
            }

            // With refunds enabled, removal goes through RefundPin, which keeps the pin when there
            // is no room for the refund.
            if (Configs.CraftMapPinRefund.Value)
                __instance.RefundPin();
            else
                __instance.RemovePin();
        }
    }
}
