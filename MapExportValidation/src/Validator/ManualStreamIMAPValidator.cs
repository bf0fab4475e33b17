/*
 * Groups a map scene's exported objects by their IPL group attribute and checks that a MILO in a
 * group stands alone. A recursive walk over the whole object tree fills a map from each lowercased
 * group name to its objects. Each group may then hold at most one MILO, and a group with one MILO
 * may hold no HD plain objects. Each failing group adds one error on its first MILO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapExportValidation.Validation;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using System.IO;
using RSG.Base.Logging;

namespace MapExportValidation.Validator
{
    class ManualStreamIMAPValidator : ISceneValidator
    {
        #region Constants
        /// <summary>
        /// Help page cited at the end of the MILO-with-HD error message.
        /// </summary>
        private static string URL_MILO_AND_HD = "https://wiki.example/index.php/Map_Export_Errors#Map_IPL_Group_has_HD_Drawables_and_MILO_Interior";
        #endregion
        #region ISceneValidator implementation
        public override bool Validate(IBranch branch, ContentTreeHelper treeHelper, Scene scene, ValidatorOptions options)
        {
            bool isValid = true;
            
            // Prop and interior scenes pass without checking and leave a log message keyed by the
            // scene's file name.
            switch (scene.SceneType)
            {
                case SceneType.Prop:
                case SceneType.Interior:
                    Log.Log__MessageCtx(Path.GetFileNameWithoutExtension(scene.Filename), "Skipping ManualStreamIMAPValidator for props/interior scene.");
                    return true;
                default:
                    break;
            }

            Dictionary<String, List<TargetObjectDef>> iplGroupObjs = new Dictionary<string, List<TargetObjectDef>>();
            GetIMAPGroupObjectsRecursive(scene.Objects, iplGroupObjs);

            foreach (KeyValuePair<String, List<TargetObjectDef>> imapGroupObjs in iplGroupObjs)
            {
                IEnumerable<TargetObjectDef> mlos = imapGroupObjs.Value.Where(objectDef => objectDef.IsMiloTri());
                IEnumerable<TargetObjectDef> hdDrawables = imapGroupObjs.Value.Where(objectDef => (objectDef.IsObject() && objectDef.LODLevel == ObjectDef.LodLevel.HD));

                // Several MILOs yield one error naming them all, and the HD check is skipped for
                // that group.
                if (mlos.Count() > 1)
                {
                    string message = String.Format("IPL Group '{0}' has more than one MILO.  Only one is allowed.  The MILOs in the group are: {1}", imapGroupObjs.Key, String.Join(", ", mlos.Select(milo => milo.Name)));
                    AddError(mlos.First(), message);
                    isValid = false;
                }
                else if (mlos.Count() == 1 && hdDrawables.Count() > 0)
                {
                    String iplGroup = imapGroupObjs.Key;
                    String numHDDrawables = hdDrawables.Count().ToString();
                    String hdDrawableNames = String.Join(", ", hdDrawables.Select(drawable => drawable.Name));
                    String message = String.Format("IPL Group '{0}' has {1} HD drawable(s) as well as the MILO '{2}'.  MILOs in IPL groups must be alone.  The HD drawables are: {3}.  For more information see {4}.", iplGroup, numHDDrawables, mlos.First().Name, hdDrawableNames, URL_MILO_AND_HD);
                    AddError(mlos.First(), message);
                    isValid = false;
                }
            }

            return isValid;
        }
        #endregion // ISceneValidator implementation

        #region Private Methods
        /// <summary>
        /// Calls the single-object overload for each entry; the two overloads recurse into each
        /// other to cover every depth.
        /// </summary>
        private static void GetIMAPGroupObjectsRecursive(IEnumerable<TargetObjectDef> objectDefs, Dictionary<String, List<TargetObjectDef>> imapGroupObjectsMap)
        {
            foreach (TargetObjectDef objectDef in objectDefs)
            {
                GetIMAPGroupObjectsRecursive(objectDef, imapGroupObjectsMap);
            }
        }

        private static void GetIMAPGroupObjectsRecursive(TargetObjectDef objectDef, Dictionary<String, List<TargetObjectDef>> imapGroupObjectsMap)
        {
            // Only plain objects and MILO tris that are exported and not excluded from IPL export
            // are grouped.
            if ((objectDef.IsObject() || objectDef.IsMiloTri()) && (!objectDef.DontExport() && !objectDef.DontExportIPL()))
            {
                string iplGroup = objectDef.GetAttribute(AttrNames.OBJ_IPL_GROUP, AttrDefaults.OBJ_IPL_GROUP).ToLower();

                // The name is lowercased, so 'Group_A' and 'group_a' share a key. An empty value,
                // or one matching the default in any case, leaves the object ungrouped.
                bool isSetAndNotDefault = (!String.IsNullOrEmpty(iplGroup) && !(0 == String.Compare(iplGroup, AttrDefaults.OBJ_IPL_GROUP, true)));

                if (isSetAndNotDefault)
                {
                    if (!imapGroupObjectsMap.ContainsKey(iplGroup))
                        imapGroupObjectsMap.Add(iplGroup, new List<TargetObjectDef>());

                    imapGroupObjectsMap[iplGroup].Add(objectDef);
                }
            }

            // Children are walked even when their parent was not grouped.
            if (null != objectDef.Children)
            {
                GetIMAPGroupObjectsRecursive(objectDef.Children, imapGroupObjectsMap);
            }
        }
        #endregion // Private Methods
    }
}
