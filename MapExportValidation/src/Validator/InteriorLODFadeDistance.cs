/*
 * Warns when an interior's detail distance gives streaming extents that don't cover the combined
 * bounds of the interior and its descendants. Validate compares a box that GetBoundingBox builds
 * from local bounding boxes with a cube that GetStreamingExtents builds from the detail attribute.
 * It only ever adds warnings and returns true for every object.
 */
using System;

using RSG.Base.Configuration;
using RSG.Base.Math;
using RSG.SceneXml;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// For interiors, provide warnings if the LOD extents are smaller than the entity extents.
    /// </summary>
    internal class InteriorLODFadeDistance : Validation.IObjectDefValidator
    {
        private const String URL_HELP = "https://wiki.example/index.php/Map_Export_Errors#IMAP_Streaming_Extents:_Interiors";

        /// <summary>
        /// Validate the provided object.
        /// </summary>
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene,
            Validation.ValidatorOptions options)
        {
            if (!obj.IsMilo())
                return true;

            float fLOD = obj.GetAttribute<float>(AttrNames.MILO_DETAIL, AttrDefaults.MILO_DETAIL);

            // The entity extents must fall within the streaming extents.
            BoundingBox3f entityBoundingBox = GetBoundingBox(obj);
            BoundingBox3f boundingVolume = GetStreamingExtents(obj);

            // Only the two corners are tested, which is enough for full containment of one
            // axis-aligned box in another.
            if (!boundingVolume.Contains(entityBoundingBox.Min) || !boundingVolume.Contains(entityBoundingBox.Max))
            {
                // The suggested minimum is half the box diagonal: a box from (0,0,0) to (30,40,0)
                // has a 50 m diagonal, giving 25 m.
                double fLODMin = ((entityBoundingBox.Max - entityBoundingBox.Min).Magnitude()) / 2.0;
                String warning = String.Format("[art] Interior {0} LOD distance is too small at {1:F2}m; any instances will not have a large enough streaming extents.  LOD distance should be at least {2:F2}m.", obj.Name, fLOD, fLODMin);
                AddWarning(obj, warning);
            }

            return true;
        }

        #region Private Functions
        /// <summary>
        /// Get the total bounding box for the interior extents.
        /// </summary>
        private BoundingBox3f GetBoundingBox(TargetObjectDef o)
        {
            // Each level unions its own local box with its children's totals. Children with empty
            // boxes are ignored, and the boxes are combined in local space without any transform.
            BoundingBox3f total = new BoundingBox3f();
            if (null != o.LocalBoundingBox)
            {
                total.Expand(o.LocalBoundingBox);
            }
            
            foreach (TargetObjectDef childObj in o.Children)
            {
                BoundingBox3f bb = GetBoundingBox(childObj);
                if ((null != bb) && (!bb.IsEmpty))
                {
                    total.Expand(bb);
                }
            }
            return total;
        }

        /// <summary>
        /// Get the streaming extents for an interior.
        /// </summary>
        public BoundingBox3f GetStreamingExtents(TargetObjectDef o)
        {
            BoundingBox3f boundingBox = new BoundingBox3f();
            float fLOD = o.GetAttribute<float>(AttrNames.MILO_DETAIL, AttrDefaults.MILO_DETAIL);
            
            // The cube is centred on the origin, not on the object's position, with half-size
            // equal to the detail distance: a distance of 50 gives (-50,-50,-50) to (50,50,50).
            Vector3f vLOD = new Vector3f(fLOD, fLOD, fLOD);
            Vector3f vCenter = new RSG.Base.Math.Vector3f(0.0f, 0.0f, 0.0f);

            boundingBox.Expand(vCenter + vLOD);
            boundingBox.Expand(vCenter - vLOD);

            return boundingBox;
        }
        #endregion
    } // MapExportValidation.Validator.InteriorLODFadeDistance
} // MapExportValidation.Validator
