// Stand-in for the maker's RSG.SceneXml.Material library: the materials of a scene.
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
