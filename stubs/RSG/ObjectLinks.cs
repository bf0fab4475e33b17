// Stand-in for the maker's RSG.ObjectLinks library: the channels of the scene objects' links.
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
