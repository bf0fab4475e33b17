// Stand-in for small types of the maker's RSG.Bounds, RSG.ObjectLinks and RSG.SceneXml.Material
// libraries that the scene objects carry.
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

namespace RSG.ObjectLinks
{
    /// <summary>
    /// The channels on which scene objects link to each other.
    /// </summary>
    public enum LinkChannel
    {
        ShadowMesh,
        Channel5,
    }
} // RSG.ObjectLinks

namespace RSG.SceneXml.Material
{
    /// <summary>
    /// Kinds of material.
    /// </summary>
    public enum MaterialTypes
    {
        Standard,
        MultiMaterial,
    }

    /// <summary>
    /// A material of a scene: its type and, for a multi-material, its number of sub-materials.
    /// </summary>
    public class MaterialDef
    {
        public MaterialTypes MaterialType { get; private set; }
        public int SubMaterialsCount { get; private set; }

        public MaterialDef(MaterialTypes type, int subMaterials)
        {
            this.MaterialType = type;
            this.SubMaterialsCount = subMaterials;
        }
    }
} // RSG.SceneXml.Material
