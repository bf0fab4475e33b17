using System;
using System.Collections.Generic;
using System.Linq;
using RSG.SceneXml;
using RSG.SceneXml.MapExport;
using RSG.Base.Configuration;
using MapExportValidation.Validation;
using RSG.Pipeline.Content;
using System.IO;
using RSG.Base.Logging;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Despite being called an "ISceneValidator" it only validates objects that exist in a scene with occlusion data.
    /// It's basically making sure the scene has a valid streaming override defined.  This could be converted to
    /// a proper ISceneValidator, but this would duplicate a lot of the walking code.  This works fine for the
    /// source content.
    /// </summary>
    class OcclusionValidator : ISceneValidator
    {
        public override bool Validate(IBranch branch, ContentTreeHelper treeHelper, Scene scene, ValidatorOptions options)
        {
            bool result = true;

            // Occlusion objects and override boxes are collected separately; the first category
            // that matches decides where an object goes.
            List<TargetObjectDef> occlusionObjects = new List<TargetObjectDef>();
            List<TargetObjectDef> streamingOverrideObjects = new List<TargetObjectDef>();

            // We loop through all objects as occlusion data can be attached to things other than objects.
            foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (obj.IsOcclusion())
                {
                    occlusionObjects.Add(obj);
                }
                else if (obj.IsStreamingExtentsOverrideBox())
                {
                    streamingOverrideObjects.Add(obj);
                }
            }
            
            //Check if we have a StreamingExtentsOverrideBox attached if we have occlusion data.
            if (occlusionObjects.Count > 0)
            {
                // A missing box is only a warning and does not set result to false, so this
                // validator always returns true.
                if (streamingOverrideObjects.Count == 0)
                {
                    String message = String.Format("Occlusion data was found for '{0}' but there is no RSStreamingExtentsOverrideBox.  Runtime need this to know at which range the occlusion data should be streamed from.  Please add one.", Path.GetFileNameWithoutExtension(scene.Filename));
                    AddWarning(occlusionObjects.First(), message);
                    // warning only as we might not want occlusion data streamed
                }
                else if (streamingOverrideObjects.Count > 1)
                {
                    String message = String.Format("Occlusion data was found for '{0}' but there is more than one RSStreamingExtentsOverrideBox.  Runtime need exactly one of these to know at which range the occlusion data should be streamed from.  Please make sure there is exactly one RSStreamingExtentsOverrideBox.", Path.GetFileNameWithoutExtension(scene.Filename));
                    // The error is raised on the second box, so the user is pointed at an extra
                    // one.
                    AddError(streamingOverrideObjects[1], message);
                }  
            }



            return result;
        }
    }
}
