using System;

namespace ZenMap;

/// <summary>
/// The kinds of map a setting applies to.
/// </summary>
[Flags]
internal enum MapType
{
    None = 0,
    MapTable = 1 << 0,
    MapItem = 1 << 1,
    All = MapTable | MapItem
}
