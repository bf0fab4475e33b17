// Stand-in for the maker's RSG.SceneXml.MapExport entity: a placed object with its LOD distance
// and streaming extents.
using System;
using RSG.Base.Math;
using RSG.SceneXml.MapExport.Util;

namespace RSG.SceneXml.MapExport
{
    /// <summary>
    /// A placed object and the entity of its LOD parent.
    /// </summary>
    public class Entity
    {
        #region Properties
        public TargetObjectDef Object { get; private set; }
        public Entity Parent { get; private set; }

        /// <summary>
        /// The LOD distance, scene overrides included.
        /// </summary>
        public float LODDistance { get; private set; }

        public BoundingBox3f WorldBoundingBox { get { return this.Object.WorldBoundingBox; } }
        #endregion // Properties

        #region Constructor(s)
        public Entity(TargetObjectDef obj, Entity parent)
        {
            this.Object = obj;
            this.Parent = parent;
            this.LODDistance = SceneOverrideIntegrator.Instance.GetObjectLODDistance(obj);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// The box of the LOD distance around the pivot: the LOD parent's pivot when there is a
        /// parent entity, else the object's own.
        /// </summary>
        public BoundingBox3f GetStreamingExtents()
        {
            Vector3f centre = (null == this.Parent ? this.Object : this.Parent.Object).NodeTransform.Translation;
            Vector3f distance = new Vector3f(this.LODDistance, this.LODDistance, this.LODDistance);
            return (new BoundingBox3f(centre - distance, centre + distance));
        }
        #endregion // Public Methods
    }
} // RSG.SceneXml.MapExport
