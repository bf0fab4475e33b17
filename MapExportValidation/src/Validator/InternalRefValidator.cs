/*
 * Reports internal ref objects whose referenced name matches no object in the same scene. For each
 * such object, FindInternalRefObject walks the whole scene depth-first and returns the first
 * object whose name equals the ref name, ignoring case.
 */
using System;

using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;

namespace MapExportValidation.Validator
{
    internal class InternalRefValidator : Validation.IObjectDefValidator
    {
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, 
                                          Validation.ValidatorOptions options)
        {
            bool validated = true;

            if (obj.IsRefInternalObject())
            {
                TargetObjectDef refObj = FindInternalRefObject(obj.RefName, scene);
                if (null == refObj)
                {
                    AddError(obj, String.Format("Internal ref object '{0}' references an object '{1}' that could not be found.", obj.Name, obj.RefName));
                    validated = false;
                }
            }

            return validated;
        }

        #region Private Functions
        private TargetObjectDef FindInternalRefObject(String refName, Scene scene)
        {
            foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (obj.IsObject())
                {
                    // String.Compare with ignoreCase true, so 'Door_A' matches a ref name of
                    // 'door_a'. Nodes that aren't objects are never matches.
                    if (0 == String.Compare(refName, obj.Name, true))
                    {
                        return (obj);
                    }
                }
            }

            return (null);
        }
        #endregion
    }
} // MapExportValidation.Validator.InternalRefValidator
