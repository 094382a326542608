namespace ZenMap;

/// <summary>
/// Where an existing map item may be written again.
/// </summary>
internal enum MapRecraftOption
{
    Disabled,
    OriginTable,
    AnyTable
}
