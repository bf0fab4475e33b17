/*
 * Checks that time cycle boxes and spheres name a known modifier, using names read from
 * timecycle_mods*.xml files. For a DLC project whose common data/timecycle folder holds such
 * files, the DLC branch is used. Otherwise the core project's default branch is used. The names
 * are loaded once per validator instance, from the branch given on that first load, and then
 * reused for all later objects whatever branch is passed. An unknown name is an error for a
 * non-DLC project and only a warning for a DLC project. If the files cannot be read, every object
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    internal class TimeCycleModifier : IObjectDefValidator
    {
        public TimeCycleModifier()
        {
            // A null set means the modifier names have not been loaded yet. VerifyModifierID uses
            // this to trigger the load on its first call.
            this.validTimeCycleNames_ = null;
        }

        public override bool Validate(IBranch branch,
                                      TargetObjectDef objectDef,
                                      Scene scene,
                                      ValidatorOptions options)
        {
            bool result = true;

            string modifierID = null;
            if (objectDef.IsTimeCycleBox())
                modifierID = objectDef.GetAttribute(AttrNames.TWODFX_TCYC_BOX_IDSTRING, AttrDefaults.TWODFX_TCYC_BOX_IDSTRING);
            else if (objectDef.IsTimeCycleSphere())
                modifierID = objectDef.GetAttribute(AttrNames.TWODFX_TCYC_SPHERE_NAME, AttrDefaults.TWODFX_TCYC_SPHERE_NAME);

            // Objects that are neither a time cycle box nor a sphere leave the ID null and pass
            // without further checks.
            if (modifierID == null)
                return (true);

            // A DLC project without the folder or the matching files falls through to the core
            // branch. Because the DLC project is still passed in, unknown names are still reported
            // as warnings there.
            if (branch.Project.IsDLC)
            {
                string timecyclePath = Path.Combine(branch.Common, @"data/timecycle");
                if (Directory.Exists(timecyclePath))
                {
                    if (Directory.GetFiles(timecyclePath, "timecycle_mods*.xml").Any())
                    {
                        result = VerifyModifierID(branch, branch.Project, modifierID, objectDef);
                        return result;
                    }
                }
            }

            // otherwise test against the core project
            result &= VerifyModifierID(branch.Project.Config.CoreProject.DefaultBranch, branch.Project, modifierID, objectDef);
            return result;
        }

        #region Private Method(s)

        /// <summary>
        /// Check that the modifier ID names a known time cycle modifier.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="project"></param>
        /// <param name="modifierID"></param>
        /// <param name="objectDef"></param>
        private bool VerifyModifierID(IBranch branch, 
                                      RSG.Base.Configuration.IProject project,
                                      String modifierID, 
                                      TargetObjectDef objectDef)
        {
            bool result = true;

            // Load the timecycle_mods.xml; to find valid time cycle names.
            if (this.validTimeCycleNames_ == null)
            {
                LoadTimeCycleModsData(branch);
                // The warning is added only on the call that performs the load. After a failed
                // load, the first object gets the warning and later objects pass silently through
                // the check below.
                if (!this.hasValidTimeCycleData_)
                {
                    string msg = String.Format("Unable to load time cycle modifier data.  Time cycle objects may be invalid.");
                    this.AddWarning(objectDef, msg);
                }
            }

            if (!this.hasValidTimeCycleData_)
                return (true);

            String name = modifierID.ToLower();
            // Both sides are compared in lower case. For example, an ID of "Foo" matches a file
            // entry named "foo". A non-DLC project with an unknown name gets an error and a false
            // result.
            if (!this.validTimeCycleNames_.Contains(name) && !project.IsDLC)
            {
                String msg = String.Format("Time Cycle '{0}' refers to an invalid modifier '{1}'.",
                    objectDef.Name, modifierID);
                this.AddError(objectDef, msg);
                result = false;
            }
            else if (!this.validTimeCycleNames_.Contains(name) && project.IsDLC)
            {
                String msg = String.Format("Time Cycle '{0}' refers to an invalid modifier '{1}'.",
                    objectDef.Name, modifierID);
                // For DLC projects an unknown name is only a warning, and the result stays true.
                this.AddWarning(objectDef, msg);
                result = true;
            }

            return (result);
        }

        private void LoadTimeCycleModsData(IBranch branch)
        {
            // The flag starts true and is cleared when any file cannot be read, such as a missing
            // folder, an I/O failure or an XML parse error.
            this.validTimeCycleNames_ = new SortedSet<string>();
            this.hasValidTimeCycleData_ = true;
            try
            {
                // Retrieve all time cycle mods.
                string tcmDirectory = Path.Combine(branch.Common, @"data/timecycle");
                // A missing folder makes this throw, which the catch below turns into a failed
                // load. A folder with no matching files leaves the set empty with the flag still
                // true, so every name is then reported as unknown.
                IEnumerable<string> tcmFiles = System.IO.Directory.EnumerateFiles(tcmDirectory, "timecycle_mods*.xml");

                foreach (string tcmFilename in tcmFiles)
                {
                    XDocument doc = XDocument.Load(tcmFilename);

                    // Only direct modifier children of the root element are read. Elements without
                    // a name attribute are skipped.
                    foreach (XElement modifierElem in doc.Root.Elements("modifier"))
                    {
                        XAttribute nameAttr = modifierElem.Attribute("name");
                        if (null != nameAttr)
                        {
                            // Names are stored lower-cased to match the lower-cased lookup in
                            // VerifyModifierID.
                            this.validTimeCycleNames_.Add(nameAttr.Value.ToLower());
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure in any file discards the names already read, so a partial list
                // is never used.
                this.validTimeCycleNames_.Clear();
                this.hasValidTimeCycleData_ = false;
            }
        }
        #endregion // Private Method(s)

        #region Private Data

        /// <summary>
        /// This field is shared by all Validate calls on this instance. After a failed load it is
        /// empty but not null, so loading is never retried.
        /// </summary>
        private SortedSet<String> validTimeCycleNames_;
        /// <summary>
        /// This flag is read only after LoadTimeCycleModsData has run, which VerifyModifierID
        /// ensures by loading first.
        /// </summary>
        private bool hasValidTimeCycleData_;
        #endregion // Private Data
    } // TimeCycleModifier
}
