// Stand-in for the maker's RSG.Bounds library: the collision type flags that the scene objects
// carry.
using System;

namespace RSG.Bounds.BNDFile
{
    /// <summary>
    /// Collision type flags of a collision object.
    /// </summary>
    [Flags]
    public enum CollisionType
    {
        None = 0,
        Weapons = 1 << 0,
        Mover = 1 << 1,
        River = 1 << 2,
        DeepSurface = 1 << 3,
        Foliage = 1 << 4,
        StairSlope = 1 << 5,
        Material = 1 << 6,
        NotHorse = 1 << 7,
        Cover = 1 << 8,
        NotVehicle = 1 << 9,
    }
} // RSG.Bounds.BNDFile
