// Stand-in for the maker's RSG.SceneXml.MapExport effect data and flags: the particle effect
// assets of (branch common)/data/effects/ptfxeffects.xml, portal mirror types and time flags.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RSG.Base.Configuration;

namespace RSG.SceneXml.MapExport
{
    /// <summary>
    /// The particle effect asset of each effect name, read from the branch's ptfxeffects.xml.
    /// </summary>
    public class EffectCollection
    {
        #region Member Data
        private readonly Dictionary<String, String> m_AssetOfEffect = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        #endregion // Member Data

        #region Constructor(s)
        public EffectCollection(IBranch branch)
        {
            String filename = Path.Combine(branch.Common, "data", "effects", "ptfxeffects.xml");
            if (!File.Exists(filename))
                return;
            foreach (XElement asset in XDocument.Load(filename).Root.Elements("asset"))
            {
                foreach (XElement effect in asset.Elements("effect"))
                    this.m_AssetOfEffect[(String)effect.Attribute("name")] = (String)asset.Attribute("name");
            }
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// The asset holding the effect; an empty string for an unknown effect.
        /// </summary>
        public String GetAssetNameForEffect(String effect)
        {
            String asset;
            return (this.m_AssetOfEffect.TryGetValue(effect, out asset) ? asset : String.Empty);
        }
        #endregion // Public Methods
    }
} // RSG.SceneXml.MapExport

namespace RSG.SceneXml.MapExport.Flags
{
    /// <summary>
    /// The mirror type of an interior portal.
    /// </summary>
    public enum MLOPortalMirrorType
    {
        None = 0,
        Mirror = 1,
    }
} // RSG.SceneXml.MapExport.Flags

namespace RSG.SceneXml.Statistics
{
    /// <summary>
    /// Entity flag helpers. (Not in RSG.SceneXml.MapExport, which holds the namespace
    /// RSG.SceneXml.MapExport.Flags.)
    /// </summary>
    public static class Flags
    {
        /// <summary>
        /// The flags given with one bit set for each hour (0 to 23) of the object's time hours,
        /// a space separated list.
        /// </summary>
        public static uint GetTimeFlags(TargetObjectDef obj, uint flags)
        {
            String hours = obj.GetAttribute(AttrNames.OBJ_TIME_HOURS, String.Empty);
            foreach (String hour in hours.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                flags |= (1u << int.Parse(hour));
            return (flags);
        }
    }
} // RSG.SceneXml.Statistics
