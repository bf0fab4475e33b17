/*
 * Warns when the LOD children of a plain object would fade at different distances. Each child's
 * distance comes from the shared SceneOverrideIntegrator instance. A child missing from the
 * SceneXML is reported as an error and left out. The method returns false only when the collected
 * distances differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RSG.Base.Configuration;
using RSG.SceneXml;
using RSG.SceneXml.MapExport.Util;
using RSG.Base.Math;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Checks that all the objects in the LOD hierarchy have a LOD children with the same fade distance
    /// </summary>
    class LODFadeDistance : IObjectDefValidator
    {
        #region IObjectDefValidator Methods
        public override bool Validate(IBranch branch, TargetObjectDef obj, RSG.SceneXml.Scene scene, ValidatorOptions options)
        {
            if (!obj.IsObject())
                return true;

            if (!obj.HasLODChildren())
                return true;

            List<float> fadeDistances = new List<float>();
            float fadeDistance;

            foreach (TargetObjectDef childLodObj in obj.LOD.Children)
            {
                if (childLodObj == null)
                {
                    AddError(obj, "Object is supposed to have LOD child which is not defined in SceneXML. Check whether the objects share the container.");
                }
                else
                {
                    fadeDistance = SceneOverrideIntegrator.Instance.GetObjectLODDistance(childLodObj);
                    fadeDistances.Add(fadeDistance);
                }
            }

            // When every child is missing the list is empty and no comparison is made.
            if (fadeDistances.Count > 0)
            {
                float minDistance = RSG.Base.Math.Utils.Minimum<float>(fadeDistances.ToArray());
                float maxDistance = RSG.Base.Math.Utils.Maximum<float>(fadeDistances.ToArray());
                // The distances all match exactly when the minimum equals the maximum. Children at
                // 100, 100 and 150 give 100 against 150, so the warning is raised.
                if (!minDistance.Equals(maxDistance))
                {
                    AddWarning(obj, String.Format("Object {0}'s LOD children do not all have the same LOD distance set.  This will be clamped in during export.", obj));
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
