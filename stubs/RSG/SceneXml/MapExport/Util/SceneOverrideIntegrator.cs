// Stand-in for the maker's RSG.SceneXml.MapExport.Util scene overrides: LOD distances set for
// objects in the override files of (branch assets)/maps/scene_overrides.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;

namespace RSG.SceneXml.MapExport.Util
{
    /// <summary>
    /// The LOD distance overrides of scene objects; without an override the object's own
    /// attribute stands.
    /// </summary>
    public class SceneOverrideIntegrator
    {
        #region Properties
        public static SceneOverrideIntegrator Instance { get; } = new SceneOverrideIntegrator();
        #endregion // Properties

        #region Member Data
        private readonly Dictionary<String, float> m_LODDistances = new Dictionary<String, float>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<String, float> m_ChildLODDistances = new Dictionary<String, float>(StringComparer.OrdinalIgnoreCase);
        #endregion // Member Data

        #region Public Methods
        /// <summary>
        /// Reads every override file of the folder: override elements with scene, object and the
        /// distances they set.
        /// </summary>
        public void Initialise(IBranch branch, ContentTreeHelper helper, String overridesDirectory)
        {
            this.m_LODDistances.Clear();
            this.m_ChildLODDistances.Clear();
            if (!Directory.Exists(overridesDirectory))
                return;
            foreach (String filename in Directory.GetFiles(overridesDirectory, "*.xml"))
            {
                foreach (XElement entry in XDocument.Load(filename).Root.Elements("override"))
                {
                    String key = Key((String)entry.Attribute("scene"), (String)entry.Attribute("object"));
                    if (null != entry.Attribute("loddistance"))
                        this.m_LODDistances[key] = (float)entry.Attribute("loddistance");
                    if (null != entry.Attribute("childloddistance"))
                        this.m_ChildLODDistances[key] = (float)entry.Attribute("childloddistance");
                }
            }
        }

        public float GetObjectLODDistance(TargetObjectDef obj)
        {
            float distance;
            return (this.m_LODDistances.TryGetValue(Key(obj), out distance) ? distance :
                obj.GetAttribute(AttrNames.OBJ_LOD_DISTANCE, AttrDefaults.OBJ_LOD_DISTANCE));
        }

        public float GetObjectChildLODDistance(TargetObjectDef obj)
        {
            float distance;
            return (this.m_ChildLODDistances.TryGetValue(Key(obj), out distance) ? distance :
                obj.GetAttribute(AttrNames.OBJ_CHILD_LOD_DISTANCE, AttrDefaults.OBJ_CHILD_LOD_DISTANCE));
        }
        #endregion // Public Methods

        #region Private Methods
        private static String Key(TargetObjectDef obj)
        {
            return (Key(Path.GetFileNameWithoutExtension(obj.MyScene.Filename), obj.Name));
        }

        private static String Key(String scene, String obj)
        {
            return (scene + "/" + obj);
        }
        #endregion // Private Methods
    }
} // RSG.SceneXml.MapExport.Util
