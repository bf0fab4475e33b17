/*
 * Checks that an object's ambient occlusion and artificial ambient occlusion multipliers lie
 * within 0..255, recording an error and failing the object for each value out of range.
 */
using System;
using RSG.Base.Configuration;
using RSG.Base.Logging;
using RSG.SceneXml;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    
    class AOMultipliers : IObjectDefValidator
    {
        #region Overriden Methods
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            // Only plain objects that export to IPL are checked; everything else passes.
            if (!obj.IsObject())
                return (true);
            if (obj.DontExportIPL())
                return (true);
            
            // A missing attribute falls back to the default given for that attribute name.
            int aoMultiplier = obj.GetAttribute<int>(AttrNames.OBJ_AMBIENT_OCCLUSION_MULTIPLIER, AttrDefaults.OBJ_AMBIENT_OCCLUSION_MULTIPLIER);
            int artificialAOMultiplier = obj.GetAttribute<int>(AttrNames.OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER, AttrDefaults.OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER);
            bool bRet = true;

            // Bounds are inclusive: 255 passes, while 256 and -1 fail. The two values are checked
            // independently, so one object can get two errors.
            if (aoMultiplier < 0 || aoMultiplier > 255)
            {
                AddError(obj, String.Format("Object {0} has an out of range Ambient Occlusion Multiplier; {1}.  Needs to be within 0..255.", obj.Name, aoMultiplier));
                bRet = false;
            }
            if (artificialAOMultiplier < 0 || artificialAOMultiplier > 255)
            {
                AddError(obj, String.Format("Object {0} has an out of range Artificial Ambient Occlusion Multiplier; {1}.  Needs to be within 0..255.", obj.Name, artificialAOMultiplier));
                bRet = false;
            }

            return (bRet);
        }
        #endregion
    } // AOMultipliers
} // MapExportValidation.Validator
