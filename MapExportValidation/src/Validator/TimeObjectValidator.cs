using System;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using RSG.SceneXml.MapExport;
using RSG.SceneXml.Statistics;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Validation rule for checking that LOD objects have parents that are also time objects
    /// </summary>
    internal class TimeObjectValidator : IObjectDefValidator
    {
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            if (!obj.IsObject())
            {
                return true;
            }

            if (obj.DontExport())
            {
                return true;
            }

            bool hasNoErrors = true;
            // Only a timed leaf at the bottom of a LOD chain starts the walk, so each chain is
            // checked once from below.
            if (obj.HasLODParent() && !obj.HasLODChildren() && obj.IsTimeObject())
            {
                // Get the timed flags for this object
                uint timeFlags = Flags.GetTimeFlags(obj, 0x00);

                // For this SLOD3 object, loop through all its lod ancestors and make sure they all have the same flags.
                TargetObjectDef curr = obj;
                // Every ancestor must match the leaf's flags, not just its parent's, so one
                // mismatch high up is reported against that ancestor.
                while (curr.HasLODParent())
                {
                    curr = curr.LOD.Parent;

                    // Once we hit the ContainerLOD ref object, we can stop because it is in  different map
                    if (curr.IsContainerLODRefObject())
                        break;

                    // Flags are read before the timed-object check, so a parent that is not timed
                    // can raise both errors.
                    uint parentTimeFlags = Flags.GetTimeFlags(curr, 0x00);

                    if (!curr.IsTimeObject())
                    {
                        string msg = String.Format("HD object ({0}) is a timed object but the LOD parent ({1}) is not setup as one.", obj.Name, curr.Name);
                        AddError(curr, msg);
                        hasNoErrors = false;
                    }

                    if (parentTimeFlags != timeFlags)
                    {
                        string msg = String.Format("HD object ({0}) and its LOD parent ({1}) time flags do not match. Make sure all objects in the LOD hierarchy have the same hours set.", obj.Name, curr.Name);
                        AddError(curr, msg);
                        hasNoErrors = false;
                    }

                }
            }

            return hasNoErrors;
        }
    }
}
