/*
 * Records an error for any object tagged as new DLC when the branch's project is not DLC.
 */
using System;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using MapExportValidation.Validation;


namespace MapExportValidation.Validator
{
    /// <summary>
    /// Validator for objects which are tagged as New DLC objects
    /// </summary>
    class DLCObjectsValidator : IObjectDefValidator
    {
        #region Overriden Methods
        public override Boolean Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            Boolean isCoreBranch =  !branch.Project.IsDLC;
            if(isCoreBranch && obj.IsNewDLCObject())
            {
                AddError(obj, String.Format("This object is tagged as New Dlc in a non DLC project. This will lead to errors at Runtime."));
            }
            // Always returns true, so the object pass does not fail here; the recorded error fails
            // the run through Main's logged-error check once it is logged.
            return (true);
        }
        #endregion
    } // DLCObjectsValidator
} // MapExportValidation.Validator
