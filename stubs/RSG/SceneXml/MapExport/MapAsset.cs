// Stand-in for the maker's RSG.SceneXml.MapExport map asset naming.
using System;
using RSG.Base.Configuration;

namespace RSG.SceneXml.MapExport
{
    /// <summary>
    /// Map asset naming.
    /// </summary>
    public static class MapAsset
    {
        /// <summary>
        /// In a DLC project a name gets the project's map prefix, "(project name)_", once; core
        /// names stay as they are.
        /// </summary>
        public static String AppendMapPrefixIfRequired(IProject project, String name)
        {
            if (!project.IsDLC)
                return (name);
            String prefix = project.Name + "_";
            return (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? name : prefix + name);
        }
    }
} // RSG.SceneXml.MapExport
