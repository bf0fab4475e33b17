using System;

using RSG.Base.Configuration;
using RSG.SceneXml;
using RSG.SceneXml.MapExport.Framework;

namespace MapExportValidation.Validator
{

    /// <summary>
    /// Legacy data will have a blank IPL group whilst B* will have defaulted to MapData.
    /// Due to SLOD4 the IPL group of the LOD parent must be checked rather than the child.
    /// </summary>
    internal class IPLGroup : Validation.IObjectDefValidator
    {
        /// <summary>
        /// Checks that an object with a non-default IPL group shares that group with whatever
        /// actually decides its LOD parent's group.
        /// </summary>
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, 
                                      Validation.ValidatorOptions options)
        {
            if (!obj.IsObject())
                return (true);

            String lcIPLGroup = obj.GetAttribute<string>(RSG.SceneXml.AttrNames.OBJ_IPL_GROUP,
                                                         RSG.SceneXml.AttrDefaults.OBJ_IPL_GROUP).ToLower();

            // Objects on the default group, or on the blank group of legacy data, are not checked
            // at all.
            bool lodParentTest = !String.IsNullOrEmpty(lcIPLGroup) && !String.Equals(lcIPLGroup, RSG.SceneXml.AttrDefaults.OBJ_IPL_GROUP, StringComparison.OrdinalIgnoreCase);

            if (lodParentTest && obj.HasLODParent())
            {
                // Look for container LOD parent and compare IPLGroup with the source SLOD2 that
                // ultimately determines the IPL Group for this object.
                //
                // If we wait for the container object to be validated then we will be unable
                // to error in a distributed scenario (object would fail (somewhere) in the RPF
                // workflow).
                //
                // We could encode this IPLGroup onto the ContainerRef objects at export time to
                // serve as the required 'short-cut'.
                TargetObjectDef lodParent = obj.LOD.Parent;
                // For a container LOD reference the group comes from its source SLOD2, resolved
                // through the shared inter-container LOD manager.
                if (lodParent.IsContainerLODRefObject())
                {
                    TargetObjectDef sourceSLOD2 = InterContainerLODManager.Instance.GetSourceSLOD2ObjectDef(lodParent);
                    if (null != sourceSLOD2)
                    {
                        String lcSourceIPLGroup = sourceSLOD2.GetAttribute<string>(RSG.SceneXml.AttrNames.OBJ_IPL_GROUP,
                                                                        RSG.SceneXml.AttrDefaults.OBJ_IPL_GROUP).ToLower();


                        if (!String.Equals(lcIPLGroup, lcSourceIPLGroup, StringComparison.OrdinalIgnoreCase))
                        {
                            AddError(obj, String.Format("Object {0} is part of an IPL Group ({1}) but its LOD parent is part of a different one ({2}).",
                                    obj.Name, lcIPLGroup, lcSourceIPLGroup));
                            return (false);
                        }
                    }
                    else
                    {
                        // An unresolved container reference records an error but still returns
                        // true, so validation is not marked failed.
                        AddError(obj, String.Format("Failed to resolved Container Ref object: {0} for IPL Group '{1}'.",
                            lodParent.Name, lcIPLGroup));
                    }
                }
                else // Non-container LOD.
                {
                    String lcLODIPLGroup = lodParent.GetAttribute<string>(RSG.SceneXml.AttrNames.OBJ_IPL_GROUP,
                                                                        RSG.SceneXml.AttrDefaults.OBJ_IPL_GROUP).ToLower();

                    // A non-container parent is compared directly, case-insensitively.
                    if (!String.Equals(lcIPLGroup, lcLODIPLGroup, StringComparison.OrdinalIgnoreCase))
                    {
                        AddError(obj, String.Format("Object {0} is part of an IPL Group ({1}) but its LOD parent is part of a different one ({2}).",
                                    obj.Name, lcIPLGroup, lcLODIPLGroup));
                        return (false);                    
                    }
                }
            }

            return (true);
        }     
    }
}
