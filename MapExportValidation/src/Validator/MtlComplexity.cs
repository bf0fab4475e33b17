/*
 * Fails a plain object whose material would need more shaders than the fixed limit of 48 per
 * drawable. The material GUID is looked up in the scene's material table. A multi-material counts
 * its sub-materials, and any other material counts as one.
 */
using System;
using System.Collections.Generic;
using RSG.Base.Configuration;
using RSG.SceneXml;
using MapExportValidation.Validation;
using RSG.SceneXml.Material;

namespace MapExportValidation.Validator
{
    class MtlComplexity : IObjectDefValidator
    {
        private readonly string URL_HELP = "https://wiki.example/index.php/Map_Export_Errors#Material_Complexity";

        private const int DRAWABLE_MAX_SHADERS = 48;

        /// <summary>
        /// Checks the amount of shaders a drawable has against the amount it can have.
        /// </summary>
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            if (!obj.IsObject())
                return true;

            // An empty material GUID leaves nothing to count.
            if (obj.Material.Equals(Guid.Empty))
                return true;

            try
            {
                int materialCount = 0;

                MaterialDef matDef = scene.MaterialLookup[obj.Material];
                if (MaterialTypes.MultiMaterial == matDef.MaterialType)
                {
                    materialCount = matDef.SubMaterialsCount;
                }
                else
                {
                    materialCount = 1;
                }

                // A multi-material with 49 sub-materials fails, while exactly 48 passes.
                if (materialCount > DRAWABLE_MAX_SHADERS)
                {
                    AddError(obj, String.Format("{0} has {1} materials applied, we have a limit of {2}.  See {3} for more information.", obj.Name, materialCount, DRAWABLE_MAX_SHADERS, URL_HELP));
                    return false;
                }

                return true;
            }
            catch (KeyNotFoundException)
            {
                return true;
            }
        }
    }
}
