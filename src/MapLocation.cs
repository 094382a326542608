/*
 * Holds one map location, made of a centre, radius, world seed, label, creation time and optional
 * serialized pins, and converts it to and from string entries in an item's custom data. Show makes
 * an instance the one static active location, resets the minimap and explores around the centre;
 * Close clears it. An active location counts as coming from an item only when it holds
 * deserialized pins, and the calendar helpers turn its stored time into a day or year string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Zen.Lib;

namespace ZenMap;

internal class MapLocation
{
    /// <summary>
    /// The single active location, set by Show and cleared by Close.
    /// </summary>
    private static MapLocation? _active;

    // serialized
    public readonly Vector3 Position;
    public readonly float Radius;
    /// <summary>
    /// Share of the configured full table radius, clamped to 0..1. For example, radius 500 with a
    /// full radius of 1000 gives 0.5.
    /// </summary>
    public readonly float Percent;
    public readonly Int32 WorldSeed;
    /// <summary>
    /// Game time in seconds; 0 means unset, and WriteTo then stores the current time.
    /// </summary>
    private Double _timestamp;
    private String? _pinsBase64;
    private List<MapLocationPins.PinInfo>? _pins;

    public static Boolean InUse => _active != null;

    /// <summary>
    /// The currently displayed map location.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown if no map location is active.</exception>
    /// <seealso cref="InUse"/>
    public static MapLocation Active => _active ?? throw new InvalidOperationException("No active map location");

    public MapLocation
    (
        String label,
        Vector3 position,
        Single radius
    )
    {
        Label = label;
        Position = position;
        // The negated comparison also rejects NaN, since any comparison with NaN is false.
        if (!(radius > 0.0f))
        {
            throw new ArgumentOutOfRangeException(nameof(radius), @"must be positive");
        }

        Radius = radius;
        Percent = Mathf.Clamp(Radius / Configs.MapTableFullRadius.Value, 0.0f, 1.0f);
        WorldSeed = WorldGenerator.instance.GetSeed();
    }

    /// <summary>
    /// Used by ReadFrom so that a map from another world keeps its stored seed instead of the
    /// current one.
    /// </summary>
    private MapLocation(String label, Vector3 position, Single radius, Int32 worldSeed) : this(label,
        position, radius)
    {
        WorldSeed = worldSeed;
    }

    public static Boolean IsMapTable() => InUse && !IsMapItem();

    public static Boolean IsMapItem() => IsMapItem(out _);

    public static Boolean IsMapItem(out List<MapLocationPins.PinInfo>? pins)
    {
        pins = _active?._pins;
        return pins != null;
    }

    public String Label { get; private set; }

    /// <summary>
    /// Always assigns a new item ID. The radius uses "R" to round-trip exactly, and the timestamp
    /// is stored as the raw bits of the double, so it reads back unchanged. Stored pins are reused
    /// when present; otherwise they are serialized now.
    /// </summary>
    public void WriteTo(ItemDrop.ItemData target)
    {
        ZenMod.Log.Info("Write map location to item");
        target.CreateMapID();

        target.m_customData["ZenMap_version"] = 1.ToString(CultureInfo.InvariantCulture);
        target.m_customData["ZenMap_seed"] = WorldSeed.ToString(CultureInfo.InvariantCulture);
        target.m_customData["ZenMap_position"] = JsonUtility.ToJson(Position);
        target.m_customData["ZenMap_radius"] = Radius.ToString("R", CultureInfo.InvariantCulture);
        target.m_customData["ZenMap_label"] = Label;
        target.m_customData["ZenMap_pins"] = _pinsBase64 ?? MapLocationPins.SerializePins(Position, Radius);
        target.m_customData["ZenMap_timestamp"] = BitConverter.DoubleToInt64Bits(
            _timestamp != 0.0 ? _timestamp : ZNet.instance.GetTimeSeconds()).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns null when the seed doesn't match (unless ignoreSeed is set), when any of the four
    /// required keys is missing, or when parsing throws one of the caught exception types. Pins and
    /// timestamp are optional.
    /// </summary>
    public static MapLocation? ReadFrom(ItemDrop.ItemData source, Boolean ignoreSeed = false)
    {
        if (!ignoreSeed && !source.IsValidSeed())
        {
            ZenMod.Log.Info("Map item world seed does not match current world seed.");
            return null;
        }

        ZenMod.Log.Info("Read map data from the item");
        var data = source.m_customData;
        if (
            data.TryGetValue("ZenMap_position", out var position)
            && data.TryGetValue("ZenMap_radius", out var radius)
            && data.TryGetValue("ZenMap_label", out var label)
            && data.TryGetValue("ZenMap_seed", out var seed)
        )
            try
            {
                var location = new MapLocation(
                    label,
                    JsonUtility.FromJson<Vector3>(position),
                    ParseFloatSafely(radius),
                    Int32.Parse(seed, CultureInfo.InvariantCulture)
                )
                {
                    _pinsBase64 = data.TryGetValue("ZenMap_pins", out var pins) ? pins : null,
                };
                // Runs after the object initializer, so _pinsBase64 is already set.
                location._pins = MapLocationPins.DeserializePins(location._pinsBase64);
                location._timestamp = data.TryGetValue("ZenMap_timestamp", out var timestamp)
                    ? BitConverter.Int64BitsToDouble(Int64.Parse(timestamp, CultureInfo.InvariantCulture))
                    : 0.0;
                return location;
            }
            catch (Exception e) when (e is FormatException or OverflowException or ArgumentException)
            {
                ZenMod.Log.Error(
                    $"Invalid map item data. Regenerate the item at a table to update it: {e.Message}");
            }

        ZenMod.Log.Warning(
            "Map item data missing or invalid location data. Possibly old format or was this map item instanced manually by admin?");
        return null;
    }

    public void Show()
    {
        // Set before Reset so that IsMapItem and IsMapTable already describe this instance while
        // the reset and exploration run.
        _active = this;

        Minimap.instance.Reset();

        if (IsMapItem())
            MapLocationPins.ResetPinMarkers();

        // Explore.
        Minimap.instance.Explore(Position, Radius);
        // Zoom grows with coverage, never below the minimum. For example, Percent 0.5 gives Max ×
        // 0.7.
        Minimap.instance.m_largeZoom = Mathf.Max(Map.Zoom.Min, Map.Zoom.Max * (Percent + 0.2f));

        // Pin.
        var orgNoMap = Game.m_noMap;
        // ShowPointOnMap runs with m_noMap false, and the player's setting is restored right
        // after.
        Game.m_noMap = false;
        Minimap.instance.ShowPointOnMap(Position);
        Game.m_noMap = orgNoMap;

        PlaySoundFX();
    }

    public static void Close()
    {
        // Does nothing when no location is active, so repeated calls are harmless.
        if (!InUse)
            return;

        MapLocationPins.ResetPinMarkers();

        PlaySoundFX();
        _active = null;
    }

    private static void PlaySoundFX() => Player.m_localPlayer.TriggerEquipEffect(null);

    public void PromptLabel(Action onSuccess) =>
        TextPrompt.Show("$map_item_prompt", Label, input =>
            {
                // Removes every "$" and all rich-text tags, trims the text and applies proper case
                // before storing it and running the callback.
                Label = Regex.Replace(input, "\\$", String.Empty, RegexOptions.Multiline)
                    .RemoveRichTextTags()
                    .Trim()
                    .ToProperCase(false);
                ZenMod.Log.Info($"Set text (sanitized): '{Label}'");
                onSuccess();
            }, 50
        );

    /// <summary>
    /// Year = days / days-per-year + 1, with 0 per year treated as 1. For example, 250 days at 100
    /// per year gives year 3, and 0 days gives 0, meaning no date.
    /// </summary>
    private Int32 GetCalendarYear(Double defaultSeconds = -1.0) =>
        GetCalendarDays(defaultSeconds) is var days and not 0 ? days / (Configs.CalendarDaysPerYear.Value is 0 ? 1 : Configs.CalendarDaysPerYear.Value) + 1 : 0;

    /// <summary>
    /// Prefers the stored timestamp, then a non-negative default. With neither it returns 0;
    /// otherwise it returns the game day plus the configured starting day offset.
    /// </summary>
    private Int32 GetCalendarDays(Double defaultSeconds = -1.0)
    {
        var timestamp =
            _timestamp > 0 ? _timestamp
            : defaultSeconds >= 0 ? defaultSeconds
            : -1.0;
        return timestamp >= 0 ? EnvMan.instance.GetDay(timestamp) + Configs.CalendarInitDays.Value : 0;
    }
    
    /// <summary>
    /// Shows a year when days per year is positive and a plain day count otherwise. Returns null
    /// when there is no date.
    /// </summary>
    public String? GetCalendarString(Double defaultSeconds = -1.0)
    {
        if (Configs.CalendarDaysPerYear.Value > 0)
        {
            var year = GetCalendarYear(defaultSeconds);
            // Year is 0 only when there is no date.
            return year != 0 ? "$msg_calendar".Localize(year.ToString("N0", CultureInfo.CurrentCulture)) : null;
        }

        var days = GetCalendarDays(defaultSeconds);
        return days != 0 ? $"$hud_mapday {days.ToString("N0", CultureInfo.CurrentCulture)}" : null;
    }

    // Backwards compatibility:

    internal static Single ParseFloatSafely(String s)
    {
        if (Single.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            return value;
        // Retries with the current culture, so a value such as "12,5" written under a
        // comma-decimal culture still parses; the invariant parse rejects it.
        if (Single.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var value2))
            return value2;
        throw new FormatException($"Unable to parse float number format: {s}");
    }
}
