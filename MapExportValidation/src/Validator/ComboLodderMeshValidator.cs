/*
 * Reports objects in container scenes that have combo lodder children on link channel 5 but would
 * still export as a regular prop. That means the don't-export attribute is off and the object has
 * no drawable LOD children. Other scene types pass without being walked.
 */
using System;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using RSG.ObjectLinks;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    class ComboLodderMeshValidator : ISceneValidator
    {
        #region Overriden Methods
        public override Boolean Validate(IBranch branch, ContentTreeHelper treeHelper, Scene scene, ValidatorOptions options)
        {
            if (SceneType.Container != scene.SceneType)
                return (true); // Only performed on Containers.

            Boolean bRet = true;
            // Unlike the object pass, nothing is skipped here; objects with don't-export set are
            // visited but cannot error, since bExportIPL is false for them.
            foreach (TargetObjectDef o in scene.Walk(Scene.WalkMode.BreadthFirst, null))
            {
                Boolean hasComboLodderChildren = HasComboLodderChildren(o);
                // Reads the don't-export attribute directly and falls back to its default when the
                // attribute is absent.
                Boolean bExportIPL = !(o.GetAttribute<Boolean>(AttrNames.OBJ_DONT_EXPORT, AttrDefaults.OBJ_DONT_EXPORT));
                Boolean bHasDrawableLODChildren = o.HasDrawableLODChildren();
                
                if (hasComboLodderChildren)
                {                    
                    // Example: an object with two channel-5 children, don't-export off and no
                    // drawable LOD children gets an error and fails the pass. Setting don't-export
                    // or adding a drawable LOD child clears it.
                    if (bExportIPL && !bHasDrawableLODChildren)
                    {
                        String error = String.Format("Object '{0}' is a low detail object in a combo lodder hierarchy, but is otherwise set up to export as a regular prop.  Please set the \"Don't Export\" flag.",
                            o.Name);
                        AddError(o, error);
                        bRet = false;
                    }
                }
            }
            return (bRet);
        }
        #endregion // Overriden Methods

        #region Private Static Methods
        /// <summary>
        /// True only for plain objects with a channel-5 link holding at least one child; a
        /// channel-5 link with an empty child array does not count.
        /// </summary>
        private static Boolean HasComboLodderChildren(TargetObjectDef objectDef)
        {
            return (objectDef.IsObject() && (objectDef.SceneLinks.ContainsKey(LinkChannel.Channel5) && 
                (objectDef.SceneLinks[LinkChannel.Channel5].Children.Length > 0)));
        }
        #endregion // Private Static Methods
    } // ComboLodderMeshValidator
} // MapExportValidation.Validator
