/*
 * Runs map export validation on each scene section named in the trailing arguments and turns the
 * outcome into a process exit code. Main sets up logging and resolves the branch, swapping in the
 * project's own branch when the project is DLC. It then builds the content tree and scene
 * collection and initialises two shared singletons before any scene is loaded. Each section gets
 * three passes in a fixed order: inter-scene, scene, then per-object. Each pass finds its
 * validators by reflection over the entry assembly and logs their collected messages when it ends.
 * A failing pass, an exception or any logged error makes the exit code a failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using RSG.Base.Configuration;
using RSG.Base.Logging;
using RSG.Base.OS;
using RSG.Base.Windows;
using RSG.Pipeline.Content;
using RSG.Pipeline.Core;
using RSG.SceneXml;
using RSG.SceneXml.MapExport.Util;
using RSG.SceneXml.MapExport.Framework;
using MapExportValidation.Validation;
using MapExportValidation.Validator;

namespace MapExportValidation
{
    /// <summary>
    /// Map Export Validation Program.
    /// </summary>
    internal static class Program
    {
        #region Constants
        /// <summary>
        /// Key used to read the build root from the parsed options; the value is handed to
        /// validators under the literal key "build", not through this constant.
        /// </summary>
        private static readonly String OPTION_BUILD = "build";
        private static readonly String AUTHOR = "Export Support Team";
        private static readonly String EMAIL = "*support@studio.example";
        #endregion // Constants

        #region Entry Point
        /// <returns>exit code</returns>
        [STAThread]
        private static int Main(string[] args)
        {
            // Create command line options and instantiate.
            LongOption[] lo = new LongOption[] {
            };
            // The long-option array is empty; Branch, Project, NoPopups and TrailingArguments used
            // below all come from CommandOptions itself.
            CommandOptions options = new CommandOptions(args, lo);

            // Setup logging to break into the content system.
            LogFactory.Initialize();
            // Logging is set up before the argument check so every exit path, including the early
            // return, can call ApplicationShutdown.
            LogFactory.CreateUniversalLogFile(Log.StaticLog);
            LogFactory.CreateApplicationConsoleLogTarget();

            // Get our build option; as this is what we use to filter 
            // validators.
            int exitCode = Constants.Exit_Success;
            // Null when the option is absent or not a string, because of the as-cast; it is passed
            // on unchanged either way.
            String buildRoot = (options[OPTION_BUILD] as String);

            // With no section names there is nothing to validate, so the run fails before any
            // content tree is built.
            if (!options.TrailingArguments.Any())
            {
                // Need at least one map section.
                LogFactory.ApplicationShutdown();
                return Constants.Exit_Failure;
            }

            // A single try covers every section, so an exception in one section stops the
            // remaining sections from being validated.
            try
            {
                // Our branch and our content tree; which we then hand over to
                // the helper.
                IBranch branch = options.Branch;
                if (options.Project.IsDLC)
                {
                    Log.StaticLog.Message("Overriding core branch {0} with DLC branch {1} - {0}", 
                                          options.Project.Name,
                                          branch.Name);
                    // The replacement is looked up by the same branch name in the project's branch
                    // table, and every later step uses it rather than the branch from the options.
                    branch = options.Project.Branches[options.Branch.Name]; 
                }
                IContentTree tree = Factory.CreateTree(branch);
                ContentTreeHelper treeHelper = new ContentTreeHelper(tree);
                // Overrides are read from maps/scene_overrides under the assets directory of
                // whichever branch was chosen above.
                String sceneOverridesRoot = Path.Combine(branch.Assets, "maps", "scene_overrides");
                SceneOverrideIntegrator.Instance.Initialise(branch, treeHelper, sceneOverridesRoot);

                // Initialise our InterContainerLOD manager.
                SceneCollection sceneCollection = new SceneCollection(branch, tree, SceneCollectionLoadOption.All);
                // Both singletons are initialised once, before the loop, so every section
                // validated below shares their state.
                InterContainerLODManager.Instance.Initialise(sceneCollection, treeHelper);

                // Now load our scene and walk it.
                foreach (String section in options.TrailingArguments)
                {
                    Scene scene = sceneCollection.LoadScene(section);

                    // Build dummy validator options.
                    ValidatorOptions vOptions = new ValidatorOptions();
                    // A fresh options bag is made per section; the build root is its only entry.
                    vOptions["build"] = buildRoot;

                    // Do our real validation work.
                    Log.StaticLog.Message("Starting validation:");
                    Log.StaticLog.Message("  Scene: {0}", section);

                    // The three passes run in this order for every section, each inside its own
                    // profile block so its time is logged separately.
                    Log.StaticLog.Profile("Inter-scene validators.");
                    bool bInterSceneValidSuccess = ValidateInterScene(branch, treeHelper, scene, sceneCollection, vOptions);
                    Log.StaticLog.ProfileEnd();

                    Log.StaticLog.Profile("Scene validators.");
                    bool bSceneValidSuccess = ValidateScene(branch, treeHelper, scene, vOptions);
                    Log.StaticLog.ProfileEnd();

                    Log.StaticLog.Profile("Object validators.");
                    bool bObjectValidSuccess = ValidateObjects(branch, scene, vOptions);
                    Log.StaticLog.ProfileEnd();
 
                    // Failure is only ever set, never cleared, so one failing section fails the
                    // whole run even if later sections pass.
                    if (!bInterSceneValidSuccess || !bSceneValidSuccess || !bObjectValidSuccess)
                        exitCode = Constants.Exit_Failure;
                }
            }
            // Catch other exceptions and report them now.
            catch (Exception ex)
            {
                exitCode = Constants.Exit_Failure;
                // The failure code and log entry are recorded before the dialog, so the result
                // stands even if the modal dialog is left open.
                Log.StaticLog.ToolExceptionCtx(ex.Source, ex, "Unhandled exception during Map Export validation: {0}", ex.Source);
                // In no-popup mode the exception is only logged, so an unattended run does not
                // wait on a modal dialog.
                if (!options.NoPopups)
                {
                    ExceptionStackTraceDlg exceptionStackTraceDialog = new ExceptionStackTraceDlg(ex, AUTHOR, EMAIL);
                    exceptionStackTraceDialog.ShowDialog();
                }
            }

            // A failed validator, or any error logged, fails the run; warnings alone do not
            // change the code.
            if (Log.StaticLog.HasErrors)
            {
                exitCode = Constants.Exit_Failure;
            }

            // The code is both stored on Environment.ExitCode and returned, so the process ends
            // with the same value either way.
            Environment.ExitCode = exitCode;
            LogFactory.ApplicationShutdown();
            return exitCode;
        }

        /// <summary>
        /// Finds every non-abstract type in the entry assembly assignable to T, which leaves out
        /// interfaces and the abstract base classes, and creates one instance of each through its
        /// parameterless constructor. Each call builds new instances, so message dictionaries start
        /// empty for every pass of every section. The order follows GetTypes, which defines none.
        /// </summary>
        private static List<T> LoadValidators<T>() where T : class
        {
            var types =
                from t in Assembly.GetEntryAssembly().GetTypes()
                where t.IsAbstract != true
                where typeof(T).IsAssignableFrom(t)
                select t;
            List<T> validators = new List<T>();
            foreach (var t in types)
                validators.Add(Activator.CreateInstance(t) as T);
            return validators;
        }

        /// <summary>
        /// Writes a validator's collected errors, warnings and infos to the log, each keyed and
        /// prefixed by the object name. Logged errors feed the final exit code in Main.
        /// </summary>
        private static void LogValidatorMessages(IValidator validator)
        {
            // One enumerator variable is reused for all three dictionaries, since they share key
            // and value types.
            Dictionary<TargetObjectDef, List<String>>.Enumerator eit;

            // Example: error "bad" recorded against object prop_a is logged as "prop_a: bad" with
            // prop_a as the context.
            eit = validator.Errors.GetEnumerator();
            while (eit.MoveNext())
            {
                foreach (String error in eit.Current.Value)
                    Log.StaticLog.ErrorCtx(eit.Current.Key.Name, String.Format("{0}: {1}", eit.Current.Key.Name, error));
            }
            eit = validator.Warnings.GetEnumerator();
            while (eit.MoveNext())
            {
                foreach (String warning in eit.Current.Value)
                    Log.StaticLog.WarningCtx(eit.Current.Key.Name, String.Format("{0}: {1}", eit.Current.Key.Name, warning));
            }
            eit = validator.Infos.GetEnumerator();
            while (eit.MoveNext())
            {
                foreach (String info in eit.Current.Value)
                    Log.StaticLog.MessageCtx(eit.Current.Key.Name, String.Format("{0}: {1}", eit.Current.Key.Name, info));
            }
        }

        /// <summary>
        /// Runs every enabled inter-scene validator on the section with access to the whole
        /// collection. A failing validator does not stop the others; the result is true only if
        /// every enabled validator returned true, and also when none are found.
        /// </summary>
        private static bool ValidateInterScene(IBranch branch, ContentTreeHelper treeHelper, Scene scene, SceneCollection sceneCollection, ValidatorOptions options)
        {
            List<IInterSceneValidator> validators = LoadValidators<IInterSceneValidator>();
            bool bResult = true;

            foreach (IInterSceneValidator validator in validators)
            {
                if (!validator.Enabled)
                    continue;

                if (!validator.Validate(branch, treeHelper, scene, sceneCollection, options))
                {
                    bResult = false;
                    continue;
                }
            }
            // Messages are logged only after all validators have run, so output is grouped per
            // validator; disabled validators go through this loop as well.
            foreach (IInterSceneValidator validator in validators)
                LogValidatorMessages(validator);
            return (bResult);
        }
        /// <summary>
        /// Same pattern as the inter-scene pass, but validators see only the one scene, without the
        /// collection.
        /// </summary>
        private static bool ValidateScene(IBranch branch, ContentTreeHelper treeHelper, Scene scene, ValidatorOptions options)
        {
            List<ISceneValidator> validators = LoadValidators<ISceneValidator>();
            bool bResult = true;

            foreach (ISceneValidator validator in validators)
            {
                if (!validator.Enabled)
                    continue;

                if (!validator.Validate(branch, treeHelper, scene, options))
                {
                    bResult = false;
                    continue;
                }
            }
            foreach (ISceneValidator validator in validators)
                LogValidatorMessages(validator);
            return (bResult);
        }
        /// <summary>
        /// Passed to the scene walk as its dead-end test; returns true for objects that are max
        /// groups.
        /// </summary>
        private static bool DeadEndFunc(TargetObjectDef obj)
        {
            return obj.IsMAXGroup();
        }
        /// <summary>
        /// Walks the scene breadth-first and runs every enabled object validator on each exported
        /// object. One instance per validator type serves every object, so its dictionaries gather
        /// messages for the whole scene and are logged once at the end.
        /// </summary>
        private static bool ValidateObjects(IBranch branch, Scene scene, ValidatorOptions options)
        {
            List<IObjectDefValidator> validators = LoadValidators<IObjectDefValidator>();
            bool bResult = true;

            foreach (TargetObjectDef o in scene.Walk(Scene.WalkMode.BreadthFirst, DeadEndFunc))
            {
                // Objects flagged as not exported are skipped before any validator sees them.
                if (o.DontExport())
                  continue;

                foreach (IObjectDefValidator validator in validators)
                {
                    if (!validator.Enabled)
                        continue;

                    if (!validator.Validate(branch, o, scene, options))
                    {
                        bResult = false;
                        continue;
                    }
                }
            }
            foreach (IObjectDefValidator validator in validators)
                LogValidatorMessages(validator);
            return (bResult);
        }
        #endregion
    } // Program
} // MapExportValidation
