/*
 * Sized from the largest custom pin type, 304 for the question icon, so each table has 305 slots
 * and any pin type the mod uses is a valid index. Everything starts all true; the other tables
 * start all false.
 */
using System.Linq;

namespace ZenMap;

/// <summary>
/// Pin visibility tables indexed by pin type, long enough for every custom type.
/// </summary>
internal static class MapPinType
{
    private static readonly int Size = MapPinIcon.PinTypeToResource.Keys.Max(type => (int)type) + 1;

    public static class VisibleTypes
    {
        public static readonly bool[] Everything = Enumerable.Repeat(true, Size).ToArray();
        public static readonly bool[] Nothing = new bool[Size];
        public static readonly bool[] MapTable = new bool[Size];
        public static readonly bool[] MapItem = new bool[Size];
        public static readonly bool[] CompassNoMap = new bool[Size];
        public static readonly bool[] CompassWithMap = new bool[Size];
    }

    public static bool IsSignPin(Minimap.PinType type) =>
        type == Minimap.PinType.Icon3 || (int)type >= MapPinIcon.FirstSignIcon;

    public static bool IsTrackedPin(this Minimap.PinType type) =>
        IsSignPin(type) || MapPinIcon.NamedPinTypes.ContainsValue(type) || MapPinIcon.PinTypeToResource.ContainsKey(type);
}
