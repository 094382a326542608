/*
 * Plugin entry point built on the ZenMod base class. Setup adds the crafting item registration
 * handlers. WorldStart sets the no-map state and starts pin tracking and pin selection. It also
 * schedules a once-per-second check that lets a player in god mode see the map in a world with the
 * "nomap" global key. Update polls pin-selection input every frame. HotRestore rebuilds the map
 * UI, fog cache, inventory check and pin options when a minimap already exists. Shutdown closes
 * the map modules, and GetHelpInfo builds help text that lists only the settings that are enabled.
 */
using BepInEx;
using HarmonyLib;
using System.Text;
using UnityEngine;
using Zen.Lib;

namespace ZenMap
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("RenvoTro.Zen.ModLib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [Jotunn.Utils.NetworkCompatibility(Jotunn.Utils.CompatibilityLevel.EveryoneMustHaveMod, Jotunn.Utils.VersionStrictness.Patch)]
    class Plugin : ZenMod<Plugin>
    {
        public const string PluginName = "ZenMap";
        public const string PluginVersion = "1.11.1";
        public const string PluginGUID = "RenvoTro." + PluginName;

        protected override void Setup()
        {
            RunOnServer = true;
            // The three handlers are added to the multicast delegate and run in this order when it
            // is invoked.
            RegisterCraftingItems += MapPin.AddCraftingItem;
            RegisterCraftingItems += MapParchment.AddCraftingItem;
            RegisterCraftingItems += MapItem.AddCraftingItem;
        }

        protected override void TitleScene(bool isFirstBoot) { }

        protected override void HotRestore()
        {
            // Unity's bool conversion is false when the minimap is missing or destroyed, so
            // nothing is rebuilt before a map exists.
            if (!Minimap.instance)
                return;
            MapUI.Init();
            MapFog.InitFogCache();
            InventoryCheck.Init();
            Configs.UpdatePinOptions();
        }

        protected override void WorldStart()
        {
            Configs.SetNoMap(); // Do Once when world starts
            MapTrack.Init();
            MapPinSelect.Init();
            // The first call comes after one second and then repeats every second; nameof keeps
            // the method name string in step with CheckNoMapMode.
            InvokeRepeating(nameof(CheckNoMapMode), 1, 1); // Every Second
        }

        void Update() // Every Frame
        {
            // Input is read each frame so a key press is seen on the frame it happens, not on the
            // one-second timer.
            MapPinSelect.CheckForInput();
        }

        protected override void Shutdown()
        {
            MapTrack.Shutdown();
            MapPinSelect.Shutdown();
            MapLocationPins.Shutdown();
            MapClouds.Shutdown();
            MapUI.Shutdown();
            MapLocation.Close();
        }

        private void CheckNoMapMode()
        {
            // When GodModeMapEnabled is off, this method leaves Game.m_noMap as it is.
            if (!Configs.GodModeMapEnabled.Value)
                return;
            if (!Player.m_localPlayer)
                return;
            // The value is reset from the world key on every tick before the god-mode override. In
            // a world with "nomap", a player in god mode gets false here, and leaving god mode
            // returns it to true on the next tick.
            Game.m_noMap = ZoneSystem.instance.GetGlobalKey("nomap");
            if (Player.m_localPlayer.InGodMode())
                Game.m_noMap = false;
        }

        protected override HelpInfo GetHelpInfo()
        {
            // Each section is appended only when its feature is active, so the help text lists
            // only the settings in effect.
            var builder = new StringBuilder();

            builder.AppendLine(HelpInfo.Format("Description", @"Use cartography tables to explore the area. They slowly reveal their surrounding area over time.
If you destroy the table then they have to recreate the explored area.
View the map at the table. Craft map pins and attach them to signs to mark areas.
Pin visibility is shared at the table automatically."));
            if (Configs.BuildMapTableAdminOnly.Value)
                builder.AppendLine(HelpInfo.Format(Configs.BuildMapTableAdminOnly, false, true, true));
            if (Configs.ShowMapClouds.Value != MapType.None)
                builder.AppendLine(HelpInfo.Format(Configs.ShowMapClouds));
            builder.AppendLine(HelpInfo.Format(Configs.ShowMapBiomes));
            if (Configs.PinColorEnabled.Value)
            {
                builder.AppendLine(HelpInfo.Format(Configs.PinColorPrivate));
                builder.AppendLine(HelpInfo.Format(Configs.PinColorShared));
                builder.AppendLine(HelpInfo.Format(Configs.PinColorBoss));
                builder.AppendLine(HelpInfo.Format(Configs.PinColorDeath));
                builder.AppendLine(HelpInfo.Format(Configs.PinColorSpecial));
            }
            builder.AppendLine(HelpInfo.Format("Pin Rule Definitions", @"- Sign: Private pins visible only to the player who placed the Sign pin.
- MapTable: Towns so players know where to go for map info.
- Bonfire: Bright sources of light that can be seen by everyone at great distances.
- Tombstone: Tracked global, everyone can see the tombstones for all players.
- Cart: Tracked so they are not lost easily
- WarMachine: Battering Ram and Catapult.
- SmallBoat: Coastal craft, Raft and Karve.
- LargeShip: Deep sea adventures, Longship and Drakkar.
- Player: Can view other players on the map.
- Mounts: Tracked so they are not lost easily. 
- Portal: Teleportation portals to distant areas.
- Boss: Only visible to the player, never shared on any map.", null, true, false));
            builder.AppendLine(HelpInfo.Format(Configs.PinShowMapTable, true, true, false));
            builder.AppendLine(HelpInfo.Format(Configs.PinShowMapItem));
            builder.AppendLine(HelpInfo.Format(Configs.PinShowCompassNoMap));
            builder.AppendLine(HelpInfo.Format(Configs.PinShowCompassWithMap));
            // The lit-only bonfire settings are listed only when some pin rule uses the Bonfire
            // option, since otherwise no bonfire pin would appear.
            if (Configs.IsPinOptionUsedInAnyRule(PinOption.Bonfire))
            {
                if (Configs.ShowBonfiresOnlyWhenLitCompass.Value)
                    builder.AppendLine(HelpInfo.Format(Configs.ShowBonfiresOnlyWhenLitCompass, false, true, false));
                if (Configs.ShowBonfiresOnlyWhenLitMap.Value)
                    builder.AppendLine(HelpInfo.Format(Configs.ShowBonfiresOnlyWhenLitMap, false, true, false));
            }
            if (Configs.CraftMapItemEnabled.Value)
            {
                builder.AppendLine(HelpInfo.Format(Configs.CraftMapItemEnabled, false, true, true));
                // Recrafting is listed only under an enabled map item and only when it is not set
                // to Disabled.
                if (Configs.CraftMapItemRecraft.Value != MapRecraftOption.Disabled)
                    builder.AppendLine(HelpInfo.Format(Configs.CraftMapItemRecraft, true, true, false));
            }
            if (Configs.CraftMapPinRefund.Value)
                builder.AppendLine(HelpInfo.Format(Configs.CraftMapPinRefund, false, true, true));
            // The calendar entry needs both the show flag and a days-per-year value above zero;
            // zero or less hides it.
            if (Configs.CalendarShow.Value && Configs.CalendarDaysPerYear.Value > 0)
                builder.AppendLine(HelpInfo.Format(Configs.CalendarDaysPerYear));
            builder.AppendLine(HelpInfo.Format(Configs.InputPinShowLabelsKey));
            builder.AppendLine(HelpInfo.Format(Configs.InputHideInfoKey));
            builder.AppendLine(HelpInfo.Format(Configs.InputHideMapCloudsKey));
            if (Configs.PinPvPBlind.Value)
                builder.AppendLine(HelpInfo.Format(Configs.PinPvPBlind, false, true, true));
            if (Configs.PinPvPStealth.Value)
                builder.AppendLine(HelpInfo.Format(Configs.PinPvPStealth, false, true, true));
            if (Configs.HideMapPingInWorld.Value)
                builder.AppendLine(HelpInfo.Format(Configs.HideMapPingInWorld, false, true, true));
            if (Configs.HideShoutPings.Value)
                builder.AppendLine(HelpInfo.Format(Configs.HideShoutPings, false, true, true));
            return new HelpInfo("Maps", builder.ToString());
        }
    }
}
