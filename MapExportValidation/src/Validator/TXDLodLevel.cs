/*
 * Walks the scene breadth-first and groups objects by their lower-cased real TXD attribute,
 * skipping objects with a shadow mesh link and objects that have the default TXD. For each TXD,
 * the LOD level of the last non-Custom object in its group is treated as allowed. If any other
 * non-Custom level is present, one error listing every object in the group is raised. Custom
 * levels never cause a mismatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using MapExportValidation.Validation;
using RSG.SceneXml.Statistics;

namespace MapExportValidation.Validator
{
    internal class TXDLodLevel : ISceneValidator
    {
        private const string HREF_TXD_SHARED_ACROSS_LEVELS = @"https://wiki.example/index.php/Map_Export_Errors#Invalid_LOD_Level";

        public override bool Validate(IBranch branch,
                                      ContentTreeHelper treeHelper,
                                      Scene scene,
                                      ValidatorOptions options)
        {
            bool result = true;

            // These two dictionaries share the same keys and are filled in step, so index i of
            // both lists refers to the same object.
            Dictionary<string, List<TargetObjectDef>> objectLookup = new Dictionary<string, List<TargetObjectDef>>();
            Dictionary<string, List<ObjectDef.LodLevel>> txdToLodLevelLookup = new Dictionary<string, List<ObjectDef.LodLevel>>();
            foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.BreadthFirst))
            {
                // PS3 Shadows are also not revelant here
                if (obj.HasShadowMeshLink())
                    continue;

                // The TXD is lower-cased so that names differing only in case fall into one group.
                String txdString = obj.GetAttribute(AttrNames.OBJ_REAL_TXD, AttrDefaults.OBJ_REAL_TXD).ToLower();

                // Skip special one.
                if (0 != String.Compare(txdString, AttrDefaults.OBJ_REAL_TXD, true))
                {
                    if (txdToLodLevelLookup.ContainsKey(txdString))
                    {
                        objectLookup[txdString].Add(obj);
                        txdToLodLevelLookup[txdString].Add(obj.LODLevel);
                    }
                    else
                    {
                        List<TargetObjectDef> objlist = new List<TargetObjectDef>();
                        objlist.Add(obj);
                        objectLookup.Add(txdString, objlist);

                        List<ObjectDef.LodLevel> lodLevels = new List<ObjectDef.LodLevel>();
                        lodLevels.Add(obj.LODLevel);
                        txdToLodLevelLookup.Add(txdString, lodLevels);
                    }
                }
            }

            foreach (String txdKey in objectLookup.Keys)
            {
                // Undefined stays in place only when every object in the group is Custom. In that
                // case the filter below finds nothing, because it also excludes Custom.
                ObjectDef.LodLevel whiteList = ObjectDef.LodLevel.Undefined;
                foreach (TargetObjectDef objDef in objectLookup[txdKey])
                {
                    if (ObjectDef.LodLevel.Custom != objDef.LODLevel)
                    {
                        // Later objects overwrite earlier ones, so the last non-Custom object in
                        // breadth-first order decides the allowed level.
                        whiteList = objDef.LODLevel;
                    }
                }

                // Check for duplicates and exclude our whitelisted LOD level.
                IEnumerable<ObjectDef.LodLevel> duplicates = txdToLodLevelLookup[txdKey].Where(item => item != whiteList && item != RSG.SceneXml.ObjectDef.LodLevel.Custom);
                // Example: levels HD, HD, LOD give an allowed level of LOD, and the two HD entries
                // are duplicates, so an error is raised. Levels HD, Custom give an allowed level
                // of HD and no duplicates.
                if (duplicates.Any())
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (TargetObjectDef obj in objectLookup[txdKey])
                    {
                        sb.AppendFormat("level: {0} of object {1},\n ", obj.LODLevel, obj.Name);
                    }

                    string msg = String.Format("TXD {0} is shared between objects of different LOD levels (\n{1}).  See {2} for more information.", txdKey, sb.ToString(), HREF_TXD_SHARED_ACROSS_LEVELS);
                    // The error is attached to the first object met in breadth-first order, but
                    // the message names every object sharing the TXD.
                    AddError(objectLookup[txdKey][0], msg);
                }
            }
            
            // Result is never set to false, so failures appear only as added errors.
            return (result);
        }
    }
}
