/*
 * Defines the mod's configuration entries for debug, input keys, general rules, pin visibility,
 * pin colors and crafting, each built with Config.Define from a section, key, default, optional
 * accepted range or value list, and help text. A static constructor hooks change events so that
 * fog caching, cloud state and pin visibility react when settings change at runtime.
 * UpdatePinOptions rebuilds the shared pin tables in MapTrack and the four visibility arrays in
 * MapPinType.VisibleTypes from the current rule flags and tracked mount names. HasOption and
 * IsAllowed are the flag tests other code uses to check a prefab or option against a rule.
 * SetNoMap turns on the NoMap world modifier on the server when enabled.
 */
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using Zen;
using Zen.Common.Extension;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenMap {
    /// <summary>
    /// Static fields initialize in textual order before the static constructor runs, so any entry
    /// whose description reads another entry's Definition must be declared after that entry.
    /// </summary>
    internal static class Configs {
        /// <summary>
        /// Snapshot of MapTrack.PinToOption, taken once when this class is first initialized.
        /// UpdatePinOptions restores the live dictionary from it, so mount entries added for an
        /// older TrackedMounts list do not linger. Because UpdatePinOptions lives in this class,
        /// the snapshot is taken before that method first changes the dictionary.
        /// </summary>
        private static readonly Dictionary<int, PinOption> DefaultPinToOption = new Dictionary<int, PinOption>(MapTrack.PinToOption);

        // debug
        public static readonly ConfigEntry<bool> RemoveLegacyData = Config.Define(true, "_Debug",
            "Remove Legacy Data", false,
                "Clean legacy data from ZDOs from prior versions of this mod.\r\n" +
                "This will be checked once on server startup, or in single player when the world loads.\r\n" +
                "No need to run this unless you see a message on startup that legacy data is present.\r\n" +
                "You should not leave this option enabled after use. Turn it off when not being used.\r\n" +
                "[restart required for changes to take effect]");

        /// <summary>
        /// When this changes at runtime, the static constructor handler drops or rebuilds the fog
        /// cache right away rather than waiting for a restart.
        /// </summary>
        public static readonly ConfigEntry<bool> DisableFogCache = Config.Define(true, "_Debug", 
            "Disable Fog Cache", false,
                "Disable the fog texture cache.\r\n" +
                "If this is disabled there will be a noticable freeze when you open the map.");

        /// <summary>
        /// Values outside 0.1 to 10 are rejected by the accepted range.
        /// </summary>
        public static readonly ConfigEntry<float> ZoomScale = Config.Define(true, "Compatibility",
           "Zoom Scale", 1.0f, Config.AcceptRange(0.1f, 10f),
               "Zoom scaling\r\n" +
               "WARNING: Do not change this value if you did not alter world size.\r\n" +
               "Change this if you alter the minimap size and/or pixel size via the ExpandWorld mod.\r\n" +
               "The fully explored map window rectangle should fit entirely within the \r\n" +
               "bounds of a fully mature Cartography Table's explored area circle.\r\n" +
               "No fog should be visible around the edges of a fully explored map.\r\n" +
               "Usually this value is multiples of 2x, example: 1.0, 2.0, 0.5, etc...\r\n" +
               "[close/open map to see changes]");

        // unity keys to control the map
        public static readonly ConfigEntry<KeyCode> InputAdminMapTableAccelerateAgeKey = Config.Define(true, "Input",
            "Admin Accelerate Age Key", KeyCode.LeftAlt,
                "Admin can hold this key while interacting with the table to accelerate its age. (God mode must be active)");
        /// <summary>
        /// Its key name is inserted into the ShowMapBiomes description, so it must stay declared
        /// above that entry.
        /// </summary>
        public static readonly ConfigEntry<KeyCode> InputAdminShowBiomesKey = Config.Define(true, "Input",
                "Admin Show Biomes Key", KeyCode.Space, 
                    "Admin can hold this key while viewing the map to show biomes if they are hidden. (God mode must be active)");
        /// <summary>
        /// Its key name is inserted into the ShowMapClouds description, so it must stay declared
        /// above that entry.
        /// </summary>
        public static readonly ConfigEntry<KeyCode> InputHideMapCloudsKey = Config.Define(false, "Input",
                "Hide Clouds Key", KeyCode.RightAlt,
                    "Hold down this key to hide clouds on the map.\r\n" +
                    "Gamepad is RS/R3.");
        /// <summary>
        /// Shares LeftAlt as its default with the admin accelerate-age key, but that one only
        /// applies while interacting with a table.
        /// </summary>
        public static readonly ConfigEntry<KeyCode> InputHideInfoKey = Config.Define(false, "Input",
                "Hide Info Key", KeyCode.LeftAlt,
                    "Hold down this key to hide all info on the map.\r\n" +
                    "Gamepad is LS/L3.");
        /// <summary>
        /// Gamepad bindings named in these help texts are not chosen by this setting.
        /// </summary>
        public static readonly ConfigEntry<KeyCode> InputPinShowLabelsKey = Config.Define(false, "Input",
                "Display Labels Key", KeyCode.LeftShift,
                    "Hold down this key to display the pin labels on the map.\r\n" +
                    "Gamepad is button Y.");

        /// <summary>
        /// Only the flag is defined here; the check that enforces it is elsewhere.
        /// </summary>
        public static readonly ConfigEntry<bool> BuildMapTableAdminOnly = Config.Define(true, "Crafting", 
            "Map Table - Admin Only", false,
                "The Cartography Table can only be built by admin. (in god mode)\r\n" +
                "[Strongly limit the access to maps to specific admin defined areas]");
        /// <summary>
        /// Admin access to the map button in god mode.
        /// </summary>
        public static readonly ConfigEntry<bool> GodModeMapEnabled = Config.Define(true, "General",
            "God Mode - Allow Map", true,
                "The map button is available for admin when they are in god mode");
        /// <summary>
        /// Per the description, this has an effect only while the "nomap" global key is set, which
        /// SetNoMap can set on startup.
        /// </summary>
        public static readonly ConfigEntry<bool> GodModeFullMap = Config.Define(true, "General",
            "God Mode - Full Map", true,
                "When in god mode the entire map will be revealed when pressing the map button.\r\n" +
                "When using a Map Table or portable map the full map will not be revealed.\r\n" +
                "The global key \"nomap\" must be set for this config to function.");

        /// <summary>
        /// Accepted range is 0 to 100 game days.
        /// </summary>
        public static readonly ConfigEntry<int> MapTableDaysUntilFull = Config.Define(true, "General",
            "Days Until Full Map", 7, Config.AcceptRange(0, 100),
                "How long must pass for a Map Table to be fully explored. (game days)");
        /// <summary>
        /// Accepted range is 400 to 10000; ZoomScale is tuned so the map window fits inside this
        /// circle.
        /// </summary>
        public static readonly ConfigEntry<int> MapTableFullRadius = Config.Define(true, "General",
            "Map Table Fully Explored Radius", 1250, Config.AcceptRange(400, 10000),
                "How large of an area does the fully explored map reveal");
        /// <summary>
        /// Vanilla shows the ship marker while steering; this defaults to hiding it.
        /// </summary>
        public static readonly ConfigEntry<bool> HideShipBanana = Config.Define(true, "General", 
            "Hide Ship Marker", true,
                "Hide the ship marker (yellow banana) when the player is controlling a ship.");
        /// <summary>
        /// Takes effect the next time the map is opened.
        /// </summary>
        public static readonly ConfigEntry<bool> HidePlayerArrow = Config.Define(true, "General",
            "Hide Player Arrow", true,
                "Hide the player's arrow icon when looking at the Map Table.\r\n" +
                "Instead, use the landscape and compass to get your bearings.\r\n" +
            "[close/open map to see changes]");

        /// <summary>
        /// Read by SetNoMap, which acts only on the server.
        /// </summary>
        public static readonly ConfigEntry<bool> AutoSetNoMap = Config.Define(true, "General",
            "Autoset World Modifier NoMap", true,
                "Automatically set the world modifier nomap on startup.\r\n" +
                "If nomap is enabled then the only way to view the map is via the Cartography Table (or admin god mode)");
        /// <summary>
        /// Limits where map-table pings are visible.
        /// </summary>
        public static readonly ConfigEntry<bool> HideMapPingInWorld = Config.Define(true, "General",
            "Map Ping - Hide In World", true,
                "You can ping the map table with middle-click.\r\n" +
                "Any players viewing the map table can see the ping.\r\n" +
                "The ping can only be seen on the map table.  Not on the map item, or compass, or in world as floating text.\r\n" +
                "Talk to each other and plan ahead. [This prevents guiding players via in world ping spam]");
        /// <summary>
        /// God mode is exempt from this rule according to its description.
        /// </summary>
        public static readonly ConfigEntry<bool> HideShoutPings = Config.Define(true, "General",
            "Map Ping - Hide Shout Pings", true,
                "Shouts do not show on the map.\r\n" +
                "However, shouts can still be seen in world or on the compass if you are in range.\r\n" +
            "[God mode can always see all shout pings]");


        /// <summary>
        /// Controls whether the era year is displayed.
        /// </summary>
        public static readonly ConfigEntry<bool> CalendarShow = Config.Define(true, "General",
                "Calendar Show", true,
                    "When true displays the era year on the map and on the portable Map Item description.\r\n" +
                    "This is helpful because portable maps are frozen in time and it's useful to know when it was created.");
        /// <summary>
        /// No accepted range is set, so any int, including negatives, is taken and added to the day
        /// count before conversion to years.
        /// </summary>
        public static readonly ConfigEntry<int> CalendarInitDays = Config.Define(true, "General",
                "Calendar Init Days", 0,
                    "Initial number of days added to the era display, adjustable for customization of the era.\r\n" +
                    "Can be a negative or positive number.  Years = days x days per year");
        /// <summary>
        /// Zero is allowed and selects the day display. For example, with 40 days per year and 0
        /// init days, day 100 would read as year 2 under whole-number division.
        /// </summary>
        public static readonly ConfigEntry<int> CalendarDaysPerYear = Config.Define(true, "General",
                "Calendar Days Per Year", 0, Config.AcceptRange(0, 1000),
                    "Number of days in a year. \r\n" +
                    "[Set to a value greater than 0 to display times on the map as \"years\"\r\n" +
                    "If set to 0 then the times on the map are displayed as days.\r\n" +
                    "NOTE: Seasons mod, by default has 40 days per year, 10 days per season.\r\n" +
                    "If you want to show the passage of years with that mod set this to 40]");

        /// <summary>
        /// Changing this runs MapClouds.ResetState through the static constructor handler.
        /// </summary>
        public static readonly ConfigEntry<MapType> ShowMapClouds = Config.Define(true, "General",
            "Show Map - Clouds", MapType.MapItem, 
                "Clouds move in the direction of the wind. \r\n" +
                $"[They can be hidden by pressing {InputHideMapCloudsKey.Definition.Key}]\r\n" +
                "[If clouds are hidden it can make mistalnds look black on the map if biomes are visible]\r\n" +
                "(Vanilla: All)");

        /// <summary>
        /// Unlike clouds, no change handler is hooked; the description asks for a logout.
        /// </summary>
        public static readonly ConfigEntry<MapType> ShowMapBiomes = Config.Define(true, "General",
            "Show Map - Biomes", MapType.MapItem, 
                "Distinct biomes are shown on the defined map types. Otherwise, only land, ocean, and mountains are visible.\r\n" +
                $"[Admin can see the biomes when in God mode if they hold {InputAdminShowBiomesKey.Definition.Key}]\r\n" +
                $"[If you are using the Seasons mod make sure to disable the feature to recolor the minimap based on seasonal changes]\r\n" +
                $"[logout required for changes to take effect]\r\n" +
                $"[vanilla: false]");

        /// <summary>
        /// Each name is hashed with GetStableHashCode in UpdatePinOptions and matched against
        /// prefab hashes, so names must match prefab names exactly. Editing the list triggers
        /// UpdatePinOptions.
        /// </summary>
        public static readonly ConfigEntry<StringList> TrackedMounts = Config.Define(true, "General",
            "Tracked Mounts", new StringList { "Lox", "Asksvin" },
                "List of prefab names of mounts which can have a saddle attached.");


        /// <summary>
        /// Affects other players' view of your pins.
        /// </summary>
        public static readonly ConfigEntry<bool> PinPvPStealth = Config.Define(true, "Pin Rules",
            "PvP - Stealth", true,
                "Other players can not see your pin when you are in PvP mode.");
        /// <summary>
        /// Affects your own view of other players' pins.
        /// </summary>
        public static readonly ConfigEntry<bool> PinPvPBlind = Config.Define(true, "Pin Rules",
            "PvP - Blind", true,
                "You can not see other player pins when you are in PvP mode.");


        /// <summary>
        /// Chooses when boss pins are added.
        /// </summary>
        public static readonly ConfigEntry<PinBoss.RevealMode> PinBossReveal = Config.Define(true, "Pin Rules",
            "Boss Reveal", PinBoss.RevealMode.NearOnly,
                "Set the condition to display the boss pins. (Vanilla: Anywhere)\r\n" +
                "Never: Never show the boss pins on the map.\r\n" +
                "Anywhere: Add the boss pin to the map when you touch any Vegvisir anywhere in the world.\r\n" +
                "NearOnly: Only add the boss pin to the map when you touch a Vegvisir close to the boss altar.");


        /// <summary>
        /// These two bonfire settings are independent: compass defaults to lit-only, map defaults
        /// to showing unlit bonfires.
        /// </summary>
        public static readonly ConfigEntry<bool> ShowBonfiresOnlyWhenLitCompass = Config.Define(true, "Pin Rules",
                "Show Bonfires Only When Lit - Compass", true,
                    "Bonfire pins only show on the compass if they are lit. \r\n" +
                    "Bonfire pins are shared and can be seen by anyone.\r\n" +
                    "[when disabled bonfire pins are shown with a red x if not lit]");
        /// <summary>
        /// Defaults to false, so unlit bonfires still appear on the map.
        /// </summary>
        public static readonly ConfigEntry<bool> ShowBonfiresOnlyWhenLitMap = Config.Define(true, "Pin Rules",
            "Show Bonfires Only When Lit - Map", false,
                "Bonfire pins only show on the map if they are lit. \r\n" +
                "Bonfire pins are shared and can be seen by anyone.\r\n" +
                "[when disabled bonfire pins are shown with a red x if not lit]");




        // kit of pins
        public const string PinRuleDefinitions =
            "- Sign: Private pins visible only to the player who placed the Sign pin.\r\n" +
            "- MapTable: Towns so players know where to go for map info.\r\n" +
            "- Bonfire: Bright sources of light that can be seen by everyone at great distances.\r\n" +
            "- Tombstone: Tracked global, everyone can see the tombstones for all players.\r\n" +
            "- Cart: Tracked so they are not lost easily\r\n" +
            "- WarMachine: Battering Ram and Catapult.\r\n" +
            "- SmallBoat: Coastal craft, Raft and Karve.\r\n" +
            "- LargeShip: Deep sea adventures, Longship and Drakkar.\r\n" +
            "- Player: Can view other players on the map.\r\n" +
            "- Mounts: Tracked so they are not lost easily. \r\n" +
            "- Portal: Teleportation portals to distant areas.\r\n" +
            "- Boss: Only visible to the player, never shared on any map.";



        /// <summary>
        /// A flags value: each PinOption bit switches one pin category on for the table.
        /// SetVisiblePinOptions turns the combined flags into per-pin-type booleans.
        /// </summary>
        public static readonly ConfigEntry<PinOption> PinShowMapTable = Config.Define(true, "Pin Rules",
            "Show - Table", 
            PinOption.Sign | PinOption.MapTable | PinOption.Tombstone | PinOption.Bonfire | 
            PinOption.Cart | PinOption.LargeShip | PinOption.SmallBoat | PinOption.WarMachine | 
            PinOption.Player | PinOption.Mount | PinOption.Boss,
                "Displayed on the Cartography Table for all players who look at the table, except Sign or Boss pins.\r\n" +
                $"[{PinRuleDefinitions}]\r\n" +
                "[Portals not shown on the table by default to keep them secret, use a Map Item to find them]\r\n" +
                "[Admin god mode can always see all pins]");
        /// <summary>
        /// Fed into the MapItem visibility array by UpdatePinOptions.
        /// </summary>
        public static readonly ConfigEntry<PinOption> PinShowMapItem = Config.Define(true, "Pin Rules",
            "Show - Map Item",
            PinOption.Sign | PinOption.MapTable | PinOption.Tombstone | PinOption.Bonfire | PinOption.Portal | PinOption.Boss,
                "Map Item is a snapshot of the current explored area and pins on the map, including private Sign pins and Mounts.\r\n" +
                "New pins added after the Map Item is crafted will not be visible. Craft a new map at the table.\r\n" +
                "Sign pins are copied from the table to the crafted map and are visible to anyone who looks at that Map Item.\r\n" +
                "Boss pins are not copied to the Map Item. They are always private to avoid spoilers.\r\n" +
                "[The pins on the snapshot live update. If the object is destroyed or moved the pin will be updated as well.\r\n" +
                "Consider immersion before enabling pins for objects that move, they will live update on the crafted map.\r\n" +
                "If you have a cart and pins are configured to show carts then you can easily figure out where you are.\r\n" +
                "The default configuration preserves immersion by restricting pins to non-movable objects.]\r\n" +
                "[Admin god mode can always see all pins]\r\n" +
                "[enabling pin options requires recrafting existing maps to add the newly enabled pins]");
        /// <summary>
        /// Fed into the CompassNoMap visibility array.
        /// </summary>
        public static readonly ConfigEntry<PinOption> PinShowCompassNoMap = Config.Define(true, "Pin Rules",
            "Show - Compass", 
            PinOption.MapTable | PinOption.Bonfire | PinOption.Player | PinOption.Mount | PinOption.Boss,
                "Pins shown on the compass when the player does not have a Map Item in their inventory.\r\n" +
                "[By default this shows less pins than when you have a Map Item with you.\r\n" +
                "Encourages carrying a map and compass together to gain more information about your surroundings.\r\n" +
                "By default the compass does not show the tombstone. Only aproximate location via the map.]\r\n" +
                "[Admin god mode can always see all pins]\r\n" +
                "[requires ZenCompass to be installed]");
        /// <summary>
        /// Fed into the CompassWithMap visibility array.
        /// </summary>
        public static readonly ConfigEntry<PinOption> PinShowCompassWithMap = Config.Define(true, "Pin Rules",
            "Show - Compass w/ Map", 
            PinOption.Sign | PinOption.MapTable | PinOption.Bonfire | 
            PinOption.Cart | PinOption.LargeShip | PinOption.SmallBoat | PinOption.WarMachine | 
            PinOption.Portal | PinOption.Player | PinOption.Mount | PinOption.Boss,
                "Pins shown on the compass when the player has a Map Item in their inventory.\r\n" +
                "[By default this should reveal more pins on their compass than without a map in the inventory.\r\n" +
                "Encourages the player to carry a Map Item. Sacrifice an inventory slot for increased compass info.\r\n" +
                "By default the compass does not show the tombstone. ZenPlayer allows tracking tombstone by Wishbone]\r\n" +
                "[Admin god mode can always see all pins]\r\n" +
                "[requires ZenCompass to be installed]");


        /// <summary>
        /// Color entries and the display keys above are the ones defined with false as the first
        /// argument, unlike the gameplay rules.
        /// </summary>
        public static readonly ConfigEntry<bool> PinColorEnabled = Config.Define(false, "Pin Color",
                "Color - Enabled", true,
                    "Show the pins color coded by visibility and intent. (Vanilla: false)");
        public static readonly ConfigEntry<Color> PinColorPrivate = Config.Define(false, "Pin Color",
                "Color Private", UIColor.LightYellow.Color,
                    "Private pins, only visible to you.\r\n" +
                    "Copied to Map Items when crafted.");
        /// <summary>
        /// Color32 channels are bytes that convert to 0..1 floats, so 188 becomes about 0.737 and
        /// 221 about 0.867, giving a pale blue-grey.
        /// </summary>
        public static readonly ConfigEntry<Color> PinColorShared = Config.Define(false, "Pin Color",
                "Color Shared", (Color)new Color32(188, 188, 221, 255),
                    "Public auto-tracked pins, visible to everyone on the table. \r\n" +
                    "Copied to Map Items when crafted.");
        /// <summary>
        /// Used for boss altar pins.
        /// </summary>
        public static readonly ConfigEntry<Color> PinColorBoss = Config.Define(false, "Pin Color",
                "Color Boss", UIColor.ValheimOrange.Color,
                    "Boss alters, always private. Visible only to you on any map.");
        /// <summary>
        /// Used for tombstone pins.
        /// </summary>
        public static readonly ConfigEntry<Color> PinColorDeath = Config.Define(false, "Pin Color",
                "Color Death", UIColor.ValheimYellow.Color,
                    "Tombstones, shared on Cartography Tables. \r\n" +
                    "Copied to Map Items when crafted.");
        /// <summary>
        /// Used for special area pins.
        /// </summary>
        public static readonly ConfigEntry<Color> PinColorSpecial = Config.Define(false, "Pin Color",
                "Color Special", Color.white,
                    "Special areas of interest: start temple, traders, etc. \r\n" +
                    "Always visible on all maps for all players once discovered.");








        // craft
        public static readonly ConfigEntry<bool> CraftMapItemEnabled = Config.Define(true, "Crafting",
            "Map Item - Enabled", true,
                "Apply parchment to a Cartography Table and copy a snapshot of the table to a map item.\r\n" +
                "The map item can be opened from anywhere in the world but it will reflect the information copied to it when it was created.\r\n" +
                "You can store it in chests or trade it with other players.\r\n" +
                "It can be named when created or renamed after creation.\r\n" +
                $"[When false, Map Items can not be created from the Map Table. However, any existing map items can still be used.\r\n" +
                $"This means amin can create them and put them into the world if desired but prevent players from creating them.]\r\n" +
                $"[reboot required for changes to take effect]");

        /// <summary>
        /// Its description names CraftMapItemEnabled's key, so that entry must be declared above
        /// it.
        /// </summary>
        public static readonly ConfigEntry<MapRecraftOption> CraftMapItemRecraft = Config.Define(true, "Crafting",
            "Map Item - Recraft", MapRecraftOption.OriginTable,
                "The player can recraft a Map Item by using it on the Cartography Table.\r\n" +
                $"- Disabled: Can not recraft existing Map Items, must create new ones.\r\n"+
                $"- OriginTable: Update existing Map Items from the original table only.\r\n"+
                $"- AnyTable: Update existing Map Items from any table.\r\n"+
                $"[{CraftMapItemEnabled.Definition.Key} must be true for this to work]");
        /// <summary>
        /// Range is 1 to 100 and only matters for OriginTable; its description reads
        /// CraftMapItemRecraft, so it must follow that entry.
        /// </summary>
        public static readonly ConfigEntry<int> CraftMapItemRecraftMaxRange = Config.Define(true, "Crafting",
            "Map Item - Recraft Range", 25, Config.AcceptRange(1, 100),
                $"Max distance that recrafting the same Map Item will work from the origin it was created at.\r\n" +
                $"You can not recraft the Map Item at a different table beyond this range.\r\n" +
                $"{CraftMapItemRecraft.Definition.Key} must be {MapRecraftOption.OriginTable} for this to work.");



        /// <summary>
        /// Accepted values come from Jotunn's list of crafting station names, so typos are
        /// rejected.
        /// </summary>
        public static readonly ConfigEntry<string> CraftParchmentCraftingStation = Config.Define(true, "Crafting",
            "Parchment - Crafting Station", "ArtisanTable", Jotunn.Configs.CraftingStations.GetAcceptableValueList(),
                "Crafting station required for creating a parchment.");
        /// <summary>
        /// Accepted levels are 1 to 5.
        /// </summary>
        public static readonly ConfigEntry<int> CraftParchmentCraftingStationLevel = Config.Define(true, "Crafting",
            "Parchment - Crafting Station Level", 1, Config.AcceptRange(1, 5),
                "Minimum level required for the crafting station to craft parchment");
        /// <summary>
        /// Each item is "PrefabName:amount", e.g. "Resin:4" asks for four resin.
        /// </summary>
        public static readonly ConfigEntry<StringList> CraftParchmentResources = Config.Define(true, "Crafting",
            "Parchment - Resources", 
            new StringList {
                "Resin:4",
                "Guck:3",
                "MeadPoisonResist:2",
                "LoxPelt:1",
            }, "Resource requirements for crafting a parchment.");


        /// <summary>
        /// Defaults to "None".
        /// </summary>
        public static readonly ConfigEntry<string> CraftMapPinStation = Config.Define(true, "Crafting",
            "Map Pin - Crafting Station", "None", Jotunn.Configs.CraftingStations.GetAcceptableValueList(),
                "Crafting station required for creating the map pin item.");
        /// <summary>
        /// Accepted levels are 1 to 5.
        /// </summary>
        public static readonly ConfigEntry<int> CraftMapPinStationLevel = Config.Define(true, "Crafting",
            "Map Pin - Crafting Station Level", 1, Config.AcceptRange(1, 5),
                "Minimum level required for the crafting station to craft map pins");
        /// <summary>
        /// Same "PrefabName:amount" format as the parchment resources.
        /// </summary>
        public static readonly ConfigEntry<StringList> CraftMapPinResources = Config.Define(true, "Crafting",
            "Map Pin - Resources",
            new StringList {
                "BronzeNails:1",  // bronze nails is default because it gives a period of early game progression
                "LeatherScraps:1", // without pins for added challenge and reward
            }, "Resource requirements for crafting Map Pins.\r\nBronze nails is the default because it gives a period of early game progression\r\nwithout pins for added challenge and reward. ");

        /// <summary>
        /// Accepted range is 1 to 100 per craft.
        /// </summary>
        public static readonly ConfigEntry<int> CraftMapPinAmount = Config.Define(true, "Crafting",
            "Map Pin - Amount", 2, Config.AcceptRange(1, 100),
                "How many pins are crafted at once?\r\n" +
                $"[restart required for changes to take effect]");
        /// <summary>
        /// Accepted range is 1 to 100.
        /// </summary>
        public static readonly ConfigEntry<int> CraftMapPinStackSize = Config.Define(true, "Crafting",
            "Map Pin - Stack Size", 100, Config.AcceptRange(1, 100),
                "Max stack size. How many pins can be stored in a single inventory slot.\r\n" +
                "[restart required for changes to take effect]");
        /// <summary>
        /// Governs whether map pins are refunded when removed from a sign.
        /// </summary>
        public static readonly ConfigEntry<bool> CraftMapPinRefund = Config.Define(true, "Crafting",
            "Map Pin - Refund", true, "Map pins are refunded when manually removed from the sign.\r\nAssign another pin to the same sign to remove the old pin, or apply the Hammer.");

        /// <summary>
        /// Runs once, after every field initializer above, so all entries exist before handlers are
        /// attached.
        /// </summary>
        static Configs() {
            // Swaps the fog cache immediately in both directions: enabling the setting removes the
            // cache, disabling it rebuilds it.
            DisableFogCache.SettingChanged += (_, _) => {
                if (Configs.DisableFogCache.Value) {
                    MapFog.RemoveFogCache();
                } else {
                    MapFog.InitFogCache();
                }
            };
            // Clouds keep state that depends on which map types show them, so a change resets it.
            ShowMapClouds.SettingChanged += (_, _) =>  MapClouds.ResetState();
            // Mount hashes feed both MapTrack.Pin.Mounts and PinToOption, so a list edit requires
            // a full rebuild.
            TrackedMounts.SettingChanged += (_, _) => Configs.UpdatePinOptions();
            // Each of the four pin-rule entries rebuilds all tables, not only its own array; this
            // is simple and cheap enough for the few entries involved.
            PinShowMapTable.SettingChanged += (_, _) => {
                Configs.UpdatePinOptions();
            };
            PinShowMapItem.SettingChanged += (_, _) => {
                Configs.UpdatePinOptions();
            };
            PinShowCompassNoMap.SettingChanged += (_, _) => {
                Configs.UpdatePinOptions();
            };
            PinShowCompassWithMap.SettingChanged += (_, _) => {
                Configs.UpdatePinOptions();
            };
        }



        // call this to manually regen the dictionaries, to avoid constant linq usage.
        internal static void UpdatePinOptions() {
            // Clearing and refilling from the snapshot returns the dictionary to its default
            // contents before mounts are re-added, so removed mount names disappear.
            MapTrack.PinToOption.Clear();
            MapTrack.PinToOption.Copy(DefaultPinToOption);

            // tracked mounts
            MapTrack.Pin.Mounts.Clear();
            // The Select is lazy and is enumerated once by the loop. Duplicate names give the same
            // hash and map to the same entry.
            var mounts = TrackedMounts.Value.Select(name => name.GetStableHashCode());
            // Each mount is recorded both as a mount and with the Mount option. The indexer
            // assignment overwrites any default entry for the same prefab hash.
            foreach(var mount in mounts) {
                MapTrack.Pin.Mounts.Add(mount);
                MapTrack.PinToOption[mount] = PinOption.Mount;
            }

            // Must run after the dictionary and mount list are rebuilt, because
            // SetVisiblePinOptions reads both.
            SetVisiblePinOptions(MapPinType.VisibleTypes.MapTable, PinShowMapTable.Value);
            SetVisiblePinOptions(MapPinType.VisibleTypes.MapItem, PinShowMapItem.Value);
            SetVisiblePinOptions(MapPinType.VisibleTypes.CompassNoMap, PinShowCompassNoMap.Value);
            SetVisiblePinOptions(MapPinType.VisibleTypes.CompassWithMap, PinShowCompassWithMap.Value);

            // Unity's bool conversion is false when the minimap does not exist yet or has been
            // destroyed. In that case there is nothing to refresh, and the new arrays are read
            // when it appears.
            if(Minimap.instance) {
                // Flags the minimap to refresh its pins so the new visibility arrays take effect
                // without reopening the map.
                Minimap.instance.m_pinUpdateRequired = true;
            }
        }

        /// <summary>
        /// Tests that every bit of flag is set in value, and None never matches. Example: value
        /// Sign|Boss with flag Boss gives true, and with flag Sign|Portal gives false because
        /// Portal is missing.
        /// </summary>
        public static bool HasOption(this PinOption value, PinOption flag) {
            return flag != PinOption.None && (value & flag) == flag;
        }
        /// <summary>
        /// True if any of the four visibility rules includes the option.
        /// </summary>
        public static bool IsPinOptionUsedInAnyRule(PinOption option) {
            return 
                PinShowCompassNoMap.Value.HasOption(option)   ||
                PinShowCompassWithMap.Value.HasOption(option) ||
                PinShowMapItem.Value.HasOption(option)        ||
                PinShowMapTable.Value.HasOption(option);
        }

        /// <summary>
        /// Overwrites the whole target array. It starts from a copy of the Everything array, so pin
        /// types with no PinOption mapping stay at their Everything value. The target must be at
        /// least as long as Everything, or CopyTo throws.
        /// </summary>
        private static void SetVisiblePinOptions(bool[] visiblePinTypes, PinOption configValue) {
            var other = MapPinType.VisibleTypes.Everything;
            other.CopyTo(visiblePinTypes, 0);

            // Boss pins have no prefab entry in PinToOption, so their visibility is set directly
            // from the Boss flag.
            visiblePinTypes[(int)Minimap.PinType.Boss] = configValue.HasOption(PinOption.Boss); // not tracked in the dictionary, special case
            
            // Each prefab's option is tested against the rule, then written to the pin type or
            // types that prefab uses.
            foreach (var (prefabHash, pinOption) in MapTrack.PinToOption.AsTuple()) {
                bool value = configValue.HasOption(pinOption);
                // One Sign prefab stands for several pin icon types, so every type that IsSignPin
                // accepts among the icon resource keys gets the same value.
                if (prefabHash == MapTrack.Pin.Sign) {
                    // special case
                    foreach (var pin in MapPinIcon.PinTypeToResource.Keys.Where(MapPinType.IsSignPin)) {
                        visiblePinTypes[(int)pin] = value;
                    }
                    continue;
                }
                // All tracked mounts map to the single MountPinType. They all carry
                // PinOption.Mount, so repeated writes store the same value.
                if(MapTrack.Pin.Mounts.Contains(prefabHash)) {
                    // special case mounts share the same pin type
                    visiblePinTypes[(int)MapTrack.MountPinType] = value;
                    continue;
                }
                
                // Every other prefab hash in PinToOption must have an entry in NamedPinTypes,
                // because the indexer throws KeyNotFoundException otherwise.
                var pinType = MapPinIcon.NamedPinTypes[prefabHash]; // it should be impossible to throw here
                visiblePinTypes[(int)pinType] = value;
            }
        }

        /// <summary>
        /// Checks a prefab against one rule entry, with the same every-bit test as HasOption. A
        /// prefab with no option resolves to None and is never allowed. Example: a prefab mapped to
        /// Portal is denied by PinShowMapTable's default, which lacks Portal, and allowed by
        /// PinShowMapItem's default.
        /// </summary>
        public static bool IsAllowed(this ConfigEntry<PinOption> config, int prefabHash) {
            var pinType = MapTrack.GetPinOption(prefabHash);
            return pinType != PinOption.None && (config.Value & pinType) == pinType;
        }


        // auto set the nomap key if enabled on startup
        internal static void SetNoMap() {
            // Only the instance that ZNet reports as server sets the key; other peers do nothing
            // here.
            if(ZNet.instance.IsServer() && AutoSetNoMap.Value) {
                // Sets NoMap as a world global key.
                ZoneSystem.instance.SetGlobalKey(GlobalKeys.NoMap);
                Logging<Plugin>.Message("World modifier enabled: NoMap", 0);
            }
        }
    }
}
