/*
 * Builds the pin list the minimap draws while a map item is in use, and tints each pin icon.
 * SerializePins packs nearby allowed pins into a versioned base64 ZPackage, and DeserializePins
 * reads that layout back into PinInfo records. A transpiler on Minimap.UpdatePins replaces its
 * reads of m_pins with MergeLocationPins. When MapLocation.IsMapItem yields shared pins, it fills
 * the ValidPins cache once with copies of the visible untracked local pins, plus temporary pins
 * for shared guids whose ZDO is found. ResetPinMarkers, run on shutdown and before the player
 * spawns, destroys markers and empties the cache so the next update rebuilds it.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Zen.Lib;
using static Zen.Logging<ZenMap.Plugin>;

namespace ZenMap
{
  [HarmonyPatch]
  internal static class MapLocationPins
  {
    private const int SerializeVersion = 1;
    /// <summary>
    /// Cache handed to UpdatePins while a map item is active. It is filled only when empty, so its
    /// contents stay fixed until ResetPinMarkers clears it.
    /// </summary>
    private static readonly List<Minimap.PinData> ValidPins = new List<Minimap.PinData>();

    public static void Shutdown()
    {
      ResetPinMarkers();
    }

    public static void ResetPinMarkers()
    {
      foreach (Minimap.PinData pin in ValidPins)
      {
        // Markers for the cached copies belong to the copies, not to m_pins, so they are destroyed
        // here one by one.
        Minimap.instance?.DestroyPinMarker(pin);
        MapTrack.RemoveFromCache(pin);
      }

      ValidPins.Clear();
      if (Minimap.instance)
      {
        // Markers of the real pins are destroyed as well, and the update flag is set, so the next
        // UpdatePins recreates every marker from whichever list MergeLocationPins then returns.
        Minimap.instance.m_pins.Do(Minimap.instance.DestroyPinMarker);
        Minimap.instance.m_pinUpdateRequired = true;
      }
    }

    public static string SerializePins(Vector3 origin, float range)
    {
      // A pin is kept only if it is strictly closer than range to origin and PinShowMapItem allows
      // its prefab hash. A pin at exactly range is excluded.
      List<Minimap.PinData> pinList = Minimap.instance.m_pins.Where(pin => origin.DistanceTo(pin.m_pos) < range).Where(pin => Configs.IsAllowed(Configs.PinShowMapItem, MapTrack.GetPrefabHash(pin))).ToList();
      ZPackage pkg = new ZPackage();
      // Layout is version, count, then per pin: guid bytes, int type, bool checked, uint color.
      // DeserializePins reads in this same order.
      pkg.Write(SerializeVersion);
      pkg.Write(pinList.Count);
      foreach (Minimap.PinData pin in pinList)
      {
        Guid guid = MapTrack.GetGuid(pin);
        // Every written pin must carry a guid, because readers match pins by guid. One empty guid
        // aborts the whole serialization.
        if (guid == Guid.Empty)
          throw new Exception("Guid can not be empty");
        pkg.Write(guid.ToByteArray());
        pkg.Write((int) pin.m_type);
        pkg.Write(pin.m_checked);
        // The stored color is always white, whatever the pin's own color is.
        pkg.Write(Color.white.ToUInt());
      }

      string s = pkg.GetBase64();
      Info($"Serialized pins: {pinList.Count}, bytes: {pkg.Size()}, base64 size: {s.Length}");
      return s;
    }

    public static List<PinInfo> DeserializePins(string base64)
    {
      // Null input, like a version mismatch below, yields an empty list rather than an exception.
      if (base64 == null)
        return new List<PinInfo>();
      ZPackage pkg = new ZPackage(base64);
      int ver = pkg.ReadInt();
      if (ver != SerializeVersion)
      {
        Error($"Map version mismatch. Expected {SerializeVersion}, got {ver}");
        return new List<PinInfo>();
      }

      List<PinInfo> list = new List<PinInfo>();
      int count = pkg.ReadInt();
      for (int i = 0; i < count; i++)
      {
        // The initializer assigns in written order, so the reads follow the field order used by
        // SerializePins.
        PinInfo pinInfo = new PinInfo()
        {
          Guid = new Guid(pkg.ReadByteArray()),
          Type = (Minimap.PinType) pkg.ReadInt(),
          Checked = pkg.ReadBool(),
          Color = pkg.ReadUInt().ToColor()
        };
        Info($"Deserialized pin: {pinInfo.Guid}, type: {pinInfo.Type}");
        list.Add(pinInfo);
      }

      Info($"Deserialized pins: {list.Count}");
      return list;
    }

    /// <summary>
    /// Stands in for the m_pins field load. The minimap argument is the object ldfld would have
    /// read from, but Minimap.instance is used instead. Without shared pins the real list is
    /// returned unchanged.
    /// </summary>
    private static List<Minimap.PinData> MergeLocationPins(Minimap minimap)
    {
      if (!MapLocation.IsMapItem(out List<PinInfo> sharedPins))
        return Minimap.instance.m_pins;
      // Once filled, the cache is returned on every later update. A different set of shared pins
      // is seen only after a reset.
      if (ValidPins.Count > 0)
        return ValidPins;
      foreach (Minimap.PinData pin in Minimap.instance.m_pins)
      {
        // Tracked pins are skipped here, because tracked objects reach the map through the shared
        // list below.
        if (IsHiddenOnMapItem(pin))
          continue;
        if (MapTrack.IsTracked(pin))
          continue;
        ValidPins.Add(CopyPin(pin));
      }

      foreach (PinInfo pinInfo in sharedPins)
      {
        // Shared entries whose ZDO cannot be found are dropped silently.
        if (!MapTrack.TryGetZDO(pinInfo.Guid, out ZDO zdo))
          continue;
        ValidPins.Add(CreateTempPin(zdo, pinInfo));
      }

      return ValidPins;
    }

    /// <summary>
    /// Pins flagged for deletion, and the bed, shout, random event, ping and event area types, are
    /// hidden on a map item.
    /// </summary>
    private static bool IsHiddenOnMapItem(Minimap.PinData pin) =>
      pin.m_shouldDelete || pin.m_type switch
      {
        Minimap.PinType.Bed => true,
        Minimap.PinType.Shout => true,
        Minimap.PinType.RandomEvent => true,
        Minimap.PinType.Ping => true,
        Minimap.PinType.EventArea => true,
        _ => false
      };

    /// <summary>
    /// The pin sits at the ZDO's current position and is never added to m_pins, so it lives only in
    /// ValidPins.
    /// </summary>
    private static Minimap.PinData CreateTempPin(ZDO zdo, PinInfo pinInfo)
    {
      Minimap.PinData pd = new Minimap.PinData()
      {
        m_name = MapTrack.CreateTrackingLabel(MapTrack.GetLabel(zdo), pinInfo.Guid),
        m_pos = zdo.GetPosition(),
        m_type = pinInfo.Type,
        m_icon = Minimap.instance.GetSprite(pinInfo.Type),
      };
      pd.m_NamePinData = new Minimap.PinNameData(pd);
      Info($"Pin Created: {pd.m_name}");
      return pd;
    }

    /// <summary>
    /// Copies the display fields into a new PinData, so marker fields that UpdatePins sets on the
    /// copy stay apart from the original pin in m_pins.
    /// </summary>
    private static Minimap.PinData CopyPin(Minimap.PinData pin)
    {
      Info($"Copy pin: {pin.m_name} {pin.m_pos}");
      Minimap.PinData pinClone = new Minimap.PinData()
      {
        m_name = pin.m_name,
        m_pos = pin.m_pos,
        m_type = pin.m_type,
        m_icon = pin.m_icon,
        m_checked = pin.m_checked,
        m_ownerID = pin.m_ownerID,
        m_author = pin.m_author,
        m_doubleSize = pin.m_doubleSize,
        m_worldSize = pin.m_worldSize,
        m_animate = pin.m_animate
      };
      pinClone.m_NamePinData = new Minimap.PinNameData(pinClone);
      return pinClone;
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdatePins))]
    private static IEnumerable<CodeInstruction> Minimap_UpdatePins_MergePins(IEnumerable<CodeInstruction> codes)
    {
      // Each ldfld of m_pins becomes a static call. The Minimap reference already on the stack
      // becomes the call's argument, so the stack stays balanced.
      var pinsField = AccessTools.Field(typeof(Minimap), nameof(Minimap.m_pins));
      Func<Minimap, List<Minimap.PinData>> intercept = MergeLocationPins;
      return codes.Manipulator(
        code => code.Is(OpCodes.Ldfld, pinsField),
        code =>
        {
          code.opcode = OpCodes.Call;
          code.operand = intercept.Method;
        });
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdatePins))]
    private static IEnumerable<CodeInstruction> Minimap_UpdatePins_ColorPins(IEnumerable<CodeInstruction> codes, ILGenerator gen)
    {
      // Matches the first assignment of a color to a pin's m_iconElement. Inserting at the start
      // of the match runs the new code before that assignment.
      var matcher = new[]
      {
        new CodeMatch(OpCodes.Ldloc_S),
        new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(Minimap.PinData), nameof(Minimap.PinData.m_iconElement))),
        new CodeMatch(OpCodes.Ldloc_S),
        new CodeMatch(OpCodes.Callvirt, AccessTools.PropertySetter(typeof(Graphic), nameof(Graphic.color))),
      };
      Func<Minimap.PinData, Color, Color> color = AdjustPinColor;
      // Locals 6 and 9 are passed as the PinData and the color, in the order of AdjustPinColor's
      // parameters. The result is stored back into local 9, which the matched setter then uses.
      CodeInstruction[] insert =
      {
        new CodeInstruction(OpCodes.Ldloc_S, (byte) 6),
        new CodeInstruction(OpCodes.Ldloc_S, (byte) 9),
        new CodeInstruction(OpCodes.Call, color.Method),
        new CodeInstruction(OpCodes.Stloc_S, (byte) 9)
      };
      return new CodeMatcher(codes, gen).MatchStartForward(matcher).ThrowIfInvalid("Unable to match IL").Insert(insert).InstructionEnumeration();
    }

    /// <summary>
    /// Checks run in order: feature off returns the default, then death, then boss. Signs and mount
    /// prefabs get the private color, tracked pins the shared color, and all others the special
    /// color. A tracked pin that is neither sign nor mount gets PinColorShared.
    /// </summary>
    private static Color AdjustPinColor(Minimap.PinData pin, Color defaultColor)
    {
      if (!Configs.PinColorEnabled.Value)
        return defaultColor;
      switch (pin.m_type)
      {
        case Minimap.PinType.Death:
          return Configs.PinColorDeath.Value;
        case Minimap.PinType.Boss:
          return Configs.PinColorBoss.Value;
        default:
          if (MapTrack.GetPrefabHash(pin) == MapTrack.Pin.Sign)
            return Configs.PinColorPrivate.Value;
          if (MapTrack.Pin.Mounts.Contains(MapTrack.GetPrefabHash(pin)))
            return Configs.PinColorPrivate.Value;
          return MapTrack.IsTracked(pin)
            ? Configs.PinColorShared.Value
            : Configs.PinColorSpecial.Value;
      }
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    private static void Player_OnSpawned()
    {
      // Clearing here drops any cache built before spawn, so pins are rebuilt for the new session.
      ResetPinMarkers();
    }

    /// <summary>
    /// One deserialized pin. When written by SerializePins, Color is white.
    /// </summary>
    public class PinInfo
    {
      public Guid Guid;
      public Minimap.PinType Type;
      public bool Checked;
      public Color Color;
    }
  }
}
