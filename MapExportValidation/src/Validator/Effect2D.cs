using System;
using MapExportValidation.Validation;
using RSG.Base.Configuration;
using RSG.SceneXml;
using RSG.SceneXml.MapExport;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Checks 2dfx meta and regd validity
    /// </summary>
    internal class Effect2D : IObjectDefValidator
    {
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            if (obj.Is2dfx())
            {
                // Validate we have a parent object
                if (obj.Parent == null ||
                    !obj.Parent.IsObject())
                {
                    AddInfo(obj, "The effect object has an invalid/no parent in the scene - it won't get added to the ipl");
                }
            }

            // B*1518011 - If the material type of the RSLadder is 0 it can cause the game to assert
            if (obj.Is2dfxRSLadder())
            {
                int rsLadderMaterialType = obj.GetParameter(ParamNames.TWODFX_RSLADDER_MATERIAL_TYPE, ParamDefaults.TWODFX_RSLADDER_MATERIAL_TYPE);
                // Allowed range is 1 to 3, both ends included; 0 is the value that makes the game
                // assert.
                if (rsLadderMaterialType < 1 ||
                    rsLadderMaterialType >= 4)
                {
                    string error = String.Format("The RSLadder has a material type {0} which is outside of the range 1 to {1}!", rsLadderMaterialType, (4-1));
                    AddError(obj, error);
                    return false;
                }
            }

            return true;
        }
    }

}
