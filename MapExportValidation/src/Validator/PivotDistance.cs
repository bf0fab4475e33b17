/*
 * Reports, as information, objects at the LOD, SLOD1, SLOD2, SLOD3 or orphan HD level whose pivot
 * lies too far from the centre of their world bounding box. Non-objects and all other levels pass.
 */
using System;
using System.Linq;
using MapExportValidation.Validation;
using RSG.Base.Configuration;
using RSG.SceneXml;
using RSG.Base.Math;

namespace MapExportValidation.Validator
{
    internal class PivotDistance : IObjectDefValidator
    {
        #region Private data
        /// <summary>
        /// Fraction of half the box's largest side by which the pivot may be away from the box
        /// centre.
        /// </summary>
        private static readonly double THRESHOLD = 0.2;
        #endregion // Private data

        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            if (!obj.IsObject())
                return true;

            switch (obj.LODLevel)
            {
                case ObjectDef.LodLevel.LOD:
                case ObjectDef.LodLevel.SLOD1:
                case ObjectDef.LodLevel.SLOD2:
                case ObjectDef.LodLevel.SLOD3:
                case ObjectDef.LodLevel.ORPHANHD:
                    Vector3f p = obj.ObjectTransform.Translation;
                    BoundingBox3f aabb = new BoundingBox3f(obj.WorldBoundingBox.Min, obj.WorldBoundingBox.Max);
                    float length = aabb.Max.X - aabb.Min.X;
                    float height = aabb.Max.Y - aabb.Min.Y;
                    float width = aabb.Max.Z - aabb.Min.Z;

                    if (height > length)
                        length = height;
                    if (width > length)
                        length = width;

                    // E.g. a 10 × 4 × 2 box gives halfLength 5 and an allowed distance of 1.0; a
                    // pivot 1.5 from the centre is reported and the method returns false.
                    double halfLength = length / 2.0;
                    double threshhold = halfLength * THRESHOLD;
                    double distance = (aabb.Centre() - p).Magnitude();
                    if (distance > threshhold)
                    {
                        AddInfo(obj, String.Format("Pivot distance is over {0}% away({1}) from its AABB centre.", THRESHOLD * 100, distance.ToString("#.##")));
                        return false;
                    }

                    break;
                default:
                    break;
            }

            return true;
        }
    }
}
