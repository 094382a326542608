using System;

namespace ZenMap;

/// <summary>
/// Kinds of pins that a pin rule can show; a rule is a set of these flags.
/// </summary>
[Flags]
internal enum PinOption
{
    None = 0,
    Sign = 1 << 0,
    MapTable = 1 << 1,
    Tombstone = 1 << 2,
    Bonfire = 1 << 3,
    Cart = 1 << 4,
    LargeShip = 1 << 5,
    SmallBoat = 1 << 6,
    WarMachine = 1 << 7,
    Player = 1 << 8,
    Mount = 1 << 9,
    Portal = 1 << 10,
    Boss = 1 << 11
}
