using MapExportValidation.Validation;
using RSG.Base.Configuration;
using RSG.Base.Math;
using RSG.SceneXml;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// This validator checks that the pivot for the object is inside the bounding sphere (circumference).
    /// If it's outside then the LOD distance will probably be too small.  The LOD distance defaults
    /// to the largest bounding radius of the model's drawables, but if the pivot doesn't agree with this size
    /// then the scene must pick a different LOD distance.
    /// </summary>
    class PivotPositionValidator : IObjectDefValidator
    {
        #region Constructor(s)
        public PivotPositionValidator()
        {
        }
        #endregion // Constructor(s)

        #region IObjectDefValidator Interface
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            // Fragments can have children with completely different pivots, so they are ignored
            if (!obj.IsObject() || obj.IsRefObject() || obj.IsRefInternalObject() || obj.HasLODParent() || IsFragmentPart(obj))
                return true;

            // Bound scenes are ignored.
            if (SceneType.Bounds == scene.SceneType)
                return true;

            if (obj.ObjectTransform == null || obj.WorldBoundingBox == null)
                return true;
            
            // The radius is the distance from the box centre to its Max corner, which is the
            // sphere around the whole box.
            float boundingRadius = (float)(obj.WorldBoundingBox.Max - obj.WorldBoundingBox.Centre()).Magnitude();
            // Measured from NodeTransform, while the null check above covers ObjectTransform.
            float dist = (float)(obj.WorldBoundingBox.Centre() - obj.NodeTransform.Translation).Magnitude();

            if (dist > boundingRadius)
            {
                AddWarning(obj, "The pivot is outside the extents of the bounding sphere.  As LOD distances are based on the pivot this could lead to issues at runtime.");
                return false;
            }

            return true;
        }
        #endregion // IObjectDefValidator Interface

        #region Private Methods
        private static bool IsFragmentPart(TargetObjectDef objectDef)
        {
            if (objectDef.IsFragment())
                return true;

            // Walks up the parent chain, so anything nested under a fragment at any depth counts
            // as a fragment part.
            return (objectDef.HasParent() && IsFragmentPart(objectDef.Parent));
        }
        #endregion // Private Methods
    }
}
