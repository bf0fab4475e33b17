using System;
using System.Linq;
using MapExportValidation.Validation;
using RSG.Base.Configuration;
using RSG.SceneXml;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Validator for checking core prop instances settings, like collision baking.
    /// </summary>
    class PropBakeValidator : IObjectDefValidator
    {
        #region Constants
        private const String nonUniformUrl_ = "https://wiki.example/index.php/Map_Export_Errors#Non-uniform_Scaled_Prop_Instances";
        /// <summary>
        /// The largest and smallest scale axes may differ by at most this much; 1.0 and 1.04 pass,
        /// 1.0 and 1.06 do not.
        /// </summary>
        private static readonly float nonUniformTolerance_ = 0.05f;
        #endregion // Constants

        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            

            /////////////////////////////////////////////////////////////////////////////////
            // B*1781555: We don't want Priority > 0 for objects that are flagged to have their collision baked.  This validator checks for that.
            //
            // B*1261026: If the object has non-uniform scaling then we check if prop instances are allowed to do that
            if (obj.IsRefObject() || obj.IsXRef())
            {
                // Check if the object will be baked
                if (obj.WillHaveCollisionBaked())
                {
                    // Without a resolved source object nothing more can be checked, so the object
                    // passes.
                    if (obj.RefObject == null)
                        return true;

                    // A dynamic source makes baking impossible, whatever the other settings are.
                    if (obj.RefObject.IsDynObject())
                    {
                        String error = String.Format("Referenced object '{0}' is dynamic, so this object cannot have its collision baked.", obj.RefName);
                        AddError(obj, error);
                        return false;
                    }

                    // We only care about props with collision
                    if (obj.RefObject.HasCollision())
                    {
                        // Check the priority of the object is zero (B*1781555)
                        int priority = obj.GetAttribute(RSG.SceneXml.AttrNames.OBJ_PRIORITY, RSG.SceneXml.AttrDefaults.OBJ_PRIORITY);
                        // Baked prop instances must have priority 0; any positive value is an
                        // error.
                        if (priority > 0)
                        {
                            String error = String.Format("The collision for object '{0}' cannot be baked as the priority is not set to 0 (it's set to {1}).  Prop instances are baked if they are scaled or have the Force Bake Collision flag set.",
                                obj.Name, priority);
                            AddError(obj, error);

                            return false;
                        }
                    }


                    // Check if non-uniform scaling is allowed on the source prop            
                    bool allowNonUniformScaling = obj.RefObject.GetAttribute(AttrNames.OBJ_ALLOW_NON_UNIFORM_SCALED_INSTANCES, AttrDefaults.OBJ_ALLOW_NON_UNIFORM_SCALED_INSTANCES);
                    // The scale check runs only for instances that will be baked, and only when
                    // the source prop does not allow non-uniform scaling.
                    if (!allowNonUniformScaling)
                    {
                        float minScale = Math.Min(obj.NodeScale.X, Math.Min(obj.NodeScale.Y, obj.NodeScale.Z));
                        float maxScale = Math.Max(obj.NodeScale.X, Math.Max(obj.NodeScale.Y, obj.NodeScale.Z));
                        float delta = maxScale - minScale;
                        if (delta > nonUniformTolerance_)
                        {
                            String warning = String.Format("Object '{0}' has non-uniform scale [{1}, {2}, {3}] but the source ref object '{4}' doesn't support non-uniform scaling.  For more information, see {5}",
                                obj.Name, obj.NodeScale.X, obj.NodeScale.Y, obj.NodeScale.Z, obj.RefName, nonUniformUrl_);
                            AddWarning(obj, warning);
                            return false; 
                        }
                    }
                }          
            }
            /////////////////////////////////////////////////////////////////////////////////
            
            return true;
        }

    }
}
