/*
 * Checks each non-xref object in a scene for an object name or TXD name that another map section
 * already defines. It compares against per-section name lists that an IDEReaderBasic reads from
 * the build path in the options. Validate walks the scene depth-first, lowercases both names and
 * looks them up in every other section's list, adding one error per clashing section. The Enabled
 * property returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RSG.Base.Configuration;
using RSG.Base.Math;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using RSG.SceneXml.MapExport.Util;

namespace MapExportValidation.Validator
{
    internal class DuplicateAssets : Validation.ISceneValidator
    {
        public override bool Enabled
        {
            get { return (false); }
        }

        public override bool Validate(IBranch branch, ContentTreeHelper treeHelper, Scene scene, 
                                      Validation.ValidatorOptions options)
        {
            bool validated = true;
            // Without a non-empty build option there is nothing to compare against, so validation
            // fails outright rather than passing.
            if (!options.ContainsKey("build"))
                return (false);

            if ((options["build"] as String).Length == 0)
                return (false);

            IDEReaderBasic ideReader = new IDEReaderBasic(options["build"] as String);
            foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (!obj.IsXRef() && obj.IsObject())
                {
                    String txdName = obj.GetAttribute<String>(AttrNames.OBJ_TXD, AttrDefaults.OBJ_TXD);
                    String objName = obj.GetObjectName();

                    objName = objName.ToLower();
                    txdName = txdName.ToLower();

                    foreach (KeyValuePair<String,List<String>> objNames in ideReader.ObjectNames)
                    {
                        // The section whose key equals the scene file name without extension (key
                        // "section_a" for section_a.xml) is the scene itself and must not count as
                        // a duplicate; this comparison is case-sensitive.
                        if (System.IO.Path.GetFileNameWithoutExtension(scene.Filename) == objNames.Key)
                            continue; // Skip self.

                        // IndexOf matches exactly, so the lowercased name only matches list
                        // entries stored in lowercase. Each matching section adds its own error,
                        // and the loop keeps going after a match.
                        if (objNames.Value.IndexOf(objName) > -1)
                        {
                            this.AddError(obj, String.Format("Object name {0} is a duplicate, " +
                                "also defined in map section {1}.", 
                                objName, objNames.Key));
                            validated = false;
                        }
                    }

                    foreach (KeyValuePair<String, List<String>> txdNames in ideReader.TXDNames)
                    {
                        if (System.IO.Path.GetFileNameWithoutExtension(scene.Filename) == txdNames.Key)
                            continue; // Skip self.

                        if (txdNames.Value.IndexOf(txdName) > -1)
                        {
                            this.AddError(obj, String.Format("TXD name {0} is a duplicate, " +
                                "also defined in map section {1}.", 
                                txdName, txdNames.Key));
                            validated = false;
                        }
                    }
                }
            }

            return (validated);
        }
    }

} // MapExportValidation.Validator namespace
