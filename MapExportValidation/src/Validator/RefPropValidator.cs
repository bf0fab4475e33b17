/*
 * Reports an error for ref objects whose source prop has the force-zero-priority flag while the
 * instance's priority is not zero; objects whose source is not resolved pass.
 */
using System;
using RSG.SceneXml;
using RSG.SceneXml.MapExport;
using RSG.Base.Configuration;
using MapExportValidation.Validation;
using RSG.Pipeline.Content;
using RSG.Base.Math;
using RSG.Base.Logging;

namespace MapExportValidation.Validator
{
    class RefPropValidator : IObjectDefValidator
    {
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            bool result = true;
            
            if (obj.IsRefObject())
            {
                if (obj.RefObject != null)
                {
                    bool force0priority = obj.RefObject.GetAttribute(AttrNames.OBJ_FORCE_ZERO_PRIORITY, AttrDefaults.OBJ_FORCE_ZERO_PRIORITY);
                    int priority = obj.GetAttribute(AttrNames.OBJ_PRIORITY, AttrDefaults.OBJ_PRIORITY);
                    // Any non-zero priority fails, negative values included; e.g. priority 2 on an
                    // instance of a flagged source gives the error and false.
                    if (force0priority && priority != 0)
                    {
                        AddError(obj, String.Format("Ref object '{0}' has its priority set to {1}, but the source prop '{2}' is flagged to prevent non-zero priorities.  To fix this you can either set the priority to zero or uncheck the 'force 0 priority' flag on the source prop.", obj.Name, priority, obj.RefObject.Name));
                        result = false;
                    }
                }
            }

            return (result);
        }
    }
}
