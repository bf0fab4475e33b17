/*
 * Counts the streaming extents override boxes among the direct children of each object for which
 * IsMiloTri holds, and adds an error when that object has two or more.
 */
using System;
using System.Linq;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    internal class StreamingExtentsOverrideBoxValidator : IObjectDefValidator
    {
        public override bool Validate(RSG.Base.Configuration.IBranch branch,
                                      TargetObjectDef objectDef,
                                      Scene scene,
                                      ValidatorOptions options)
        {
            if (objectDef.IsMiloTri())
            {
                // Determine how many Streaming Extents Override Boxes we have.
                int streamingExtentsOverrideBoxes = objectDef.Children.Where(child => child.IsStreamingExtentsOverrideBox()).Count();
                // Only direct children are counted, so deeper descendants are ignored. For
                // example, three boxes give an error that reports the count 3, while zero or one
                // box passes.
                if (streamingExtentsOverrideBoxes > 1)
                {
                    string msg = String.Format("Interior '{0}' has {1} Streaming Extents Override Boxes.  There should be none or exactly one.",
                        objectDef.Name, streamingExtentsOverrideBoxes);
                    AddError(objectDef, msg);
                }
            }
            // This returns true even after an error is added, so the failure shows up only in the
            // Errors collection.
            return (true);
        }
    }

} // MapExportValidation.Validator namespace
