// Stand-in for the maker's RSG.SceneXml.MapExport.Framework inter-container LOD manager: finds
// the SLOD2 object in another container that a container LOD ref object points to.
using System;
using System.IO;
using RSG.Pipeline.Content;

namespace RSG.SceneXml.MapExport.Framework
{
    /// <summary>
    /// Resolves container LOD ref objects against the scene collection.
    /// </summary>
    public class InterContainerLODManager
    {
        #region Properties
        public static InterContainerLODManager Instance { get; } = new InterContainerLODManager();
        #endregion // Properties

        #region Member Data
        private SceneCollection m_Collection;
        #endregion // Member Data

        #region Public Methods
        public void Initialise(SceneCollection collection, ContentTreeHelper helper)
        {
            this.m_Collection = collection;
        }

        /// <summary>
        /// The object named by the ref's RefName in the collection's scene named like its
        /// RefFile; null when either can't be found.
        /// </summary>
        public TargetObjectDef GetSourceSLOD2ObjectDef(TargetObjectDef containerLODRef)
        {
            if (null == this.m_Collection || String.IsNullOrEmpty(containerLODRef.RefFile))
                return (null);
            Scene scene = this.m_Collection.FindScene(Path.GetFileNameWithoutExtension(containerLODRef.RefFile));
            return (null == scene ? null : scene.FindObject(containerLODRef.RefName));
        }
        #endregion // Public Methods
    }
} // RSG.SceneXml.MapExport.Framework
