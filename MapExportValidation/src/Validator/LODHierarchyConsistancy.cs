using System;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using MapExportValidation.Validation;
using RSG.SceneXml;
using RSG.SceneXml.MapExport.Util;
using RSG.Base.Math;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Checks that the LOD children of each top level object have a fade distance no smaller than the object's bounding sphere radius
    /// </summary>
    class LODHierarchyConsistancy : ISceneValidator
    {
        #region ISceneValidator Methods
        public override bool Validate(IBranch branch, ContentTreeHelper treeHelper, Scene scene, ValidatorOptions options)
        {
            // Only the top-level scene objects are checked, not their descendants.
            foreach (TargetObjectDef topLevelObj in scene.Objects)
            {
                // Container refs are skipped, and no sphere is built for them.
                if (topLevelObj.GetInstanceType() == ObjectDef.InstanceType.ContainerRef)
                    continue;

                // The radius comes from the parent's local bounding box, while each fade distance
                // comes from the child's LOD distance.
                BoundingSpheref boundSphere = new BoundingSpheref(topLevelObj.LocalBoundingBox);

                foreach (TargetObjectDef lodChildObj in topLevelObj.LOD.Children)
                {
                    // A LOD child missing from the SceneXML has no fade distance to compare.
                    if (null == lodChildObj)
                        continue;
                    float fadeDistance = SceneOverrideIntegrator.Instance.GetObjectLODDistance(lodChildObj);

                    if (fadeDistance < boundSphere.Radius)
                    {
                        AddWarning(lodChildObj, String.Format("LOD child of {0} has fade distance ({1}) less than bounding sphere radius ({2}).  You may get strange fading between child and LOD objects.", topLevelObj.Name, fadeDistance, boundSphere.Radius));
                    }
                }
            }

            // Only warnings are added, so this validator never fails.
            return true;
        }
        #endregion
    }
}
