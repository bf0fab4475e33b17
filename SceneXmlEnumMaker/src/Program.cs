/*
 * Prints the names of map objects found in SceneXml files that are passed on the command line, one
 * per line on the console. For each file, Main looks for a project whose branch export directory
 * holds it, loads the scene and hands every top-level object to ProcessObjectDef. ProcessObjectDef
 * walks each object tree recursively, filters it by the export flags and the shared DynamicOnly
 * switch, and prefixes names as the project requires. Problems go to the log, and the exit code is
 * derived from the log's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RSG.Base.OS;
using RSG.Base.Configuration;
using RSG.Base.Logging;
using RSG.Base.Windows;
using RSG.Pipeline.Core;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using RSG.SceneXml.MapExport;

namespace SceneXmlEnumMaker
{
    static class Program
    {
        private static readonly int EXIT_SUCCESS = 0;
        private static readonly int EXIT_WARNING = 1;
        private static readonly int EXIT_ERROR = 2;
        private static readonly int EXIT_CRITIC = 3;
        private static readonly string OPTION_LOG = "log";
        private static readonly string OPTION_UNILOG = "unilog";
        private static readonly string OPTION_PROFILE = "profile";
        private static readonly string OPTION_NOPOPUP = "nopopups";
        private static readonly string OPTION_BUILD = "build";
        private static readonly string OPTION_DEBUG = "debug";
        private static readonly string OPTION_DYNAMIC_ONLY = "dynamiconly";
        private static readonly string AUTHOR = "Tools Team";
        private static readonly string EMAIL = "tools.support@studio.example";

        /// <summary>
        /// Shared between Main and ProcessObjectDef: Main sets it from the dynamiconly switch
        /// before any scene is loaded, so every object of every file is filtered the same way.
        /// </summary>
        static bool DynamicOnly = false;

        [STAThread]
        static int Main(string[] args)
        {
            int result = RSG.Pipeline.Core.Constants.Exit_Success;
            // log, unilog and build may take a value; the other switches are plain flags.
            LongOption[] opts = new LongOption[] {
                new LongOption(Program.OPTION_LOG, LongOption.ArgType.Optional, String.Empty),
                new LongOption(Program.OPTION_UNILOG, LongOption.ArgType.Optional, String.Empty),
                new LongOption(Program.OPTION_PROFILE, LongOption.ArgType.None, String.Empty),
                new LongOption(Program.OPTION_NOPOPUP, LongOption.ArgType.None, String.Empty),
                new LongOption(Program.OPTION_BUILD, LongOption.ArgType.Optional, String.Empty),
                new LongOption(Program.OPTION_DEBUG, LongOption.ArgType.None, String.Empty),
                new LongOption(Program.OPTION_DYNAMIC_ONLY, LongOption.ArgType.None, String.Empty)

            };
            CommandOptions options = new CommandOptions(args, opts);   
            // Logging is set up before the argument check, and both return paths call
            // ApplicationShutdown to close it.
            LogFactory.Initialize();
            LogFactory.CreateUniversalLogFile(Log.StaticLog);
            LogFactory.CreateApplicationConsoleLogTarget();
            bool nopopups = options.ContainsOption(Program.OPTION_NOPOPUP);

            // With no input files, this returns 3 before any file is processed.
            if (!options.TrailingArguments.Any())
            {
                LogFactory.ApplicationShutdown();
                return (EXIT_CRITIC);
            }
            if (nopopups)
            {
                // Clearing the trace listeners removes the default listener, so assertion failures
                // cannot open a dialog when popups are disabled.
                System.Diagnostics.Trace.Listeners.Clear();
            }
            
            try
            {
               
                // One content tree and one helper are built once and reused for every scene that
                // is loaded.
                IContentTree tree = Factory.CreateTree(options.Branch);
                ContentTreeHelper helper = new ContentTreeHelper(tree);
                string targetImap = (string)options[Program.OPTION_BUILD];

                 DynamicOnly = options.ContainsOption(OPTION_DYNAMIC_ONLY);

                IDictionary<string, IProject> projects = options.Config.AllProjects();
                foreach (string file in options.TrailingArguments)
                {
                    // The full path lets relative arguments match the export paths, and the
                    // comparison ignores case, so "x:\Export\maps\a.xml" matches an export path of
                    // "X:\export".
                    string fullPath = Path.GetFullPath(file);

                    // Pull out the project name from the filename.
                    IProject containingProject = null;
                    foreach (KeyValuePair<String, IProject> projKVP in projects)
                    {
                        IProject project = projKVP.Value;
                        foreach (KeyValuePair<String, IBranch> branchKVP in project.Branches)
                        {
                            IBranch branch = branchKVP.Value;
                            String branchExportPath = Path.GetFullPath(branch.Export);
                            if (fullPath.StartsWith(branchExportPath, StringComparison.CurrentCultureIgnoreCase))
                            {
                                containingProject = branch.Project;
                                break;
                            }
                        }
                    }
                    
                    // A file under no branch export path is skipped without any log message.
                    if (null == containingProject)
                        continue; // Could not find matching project
                                    
                    Scene scene = new Scene(tree, helper, file, LoadOptions.All);
                    Log.Message("In project : {0}", containingProject.IsDLC ? "DLC" : "non DLC");
                    // Only top-level objects are visited here; ProcessObjectDef reaches their
                    // children by recursion.
                    foreach (TargetObjectDef obj in scene.Objects)
                    {
                        ProcessObjectDef(containingProject, obj);
                    }
                }
            }
            catch (Exception ex)
            {
                // The try block wraps the whole file loop, so an exception in one file also stops
                // every file after it.
                Log.Exception(ex, "Unhandled exception during map metadata serialisation.");
                if (!nopopups)
                {
                    ExceptionStackTraceDlg dlg = new ExceptionStackTraceDlg(ex, AUTHOR, EMAIL);
                    dlg.ShowDialog();
                }
            }

            if (Log.StaticLog.HasWarnings)
            {
                result = RSG.Pipeline.Core.Constants.Exit_Success;
            }

            // Any error logged during the run, in any file, turns the result into Exit_Failure.
            if (Log.StaticLog.HasErrors)
            {
                result = RSG.Pipeline.Core.Constants.Exit_Failure;
            }

            // The result is both stored in Environment.ExitCode and returned from Main.
            System.Environment.ExitCode = result;
            LogFactory.ApplicationShutdown();
            return (result);
        }

        private static void ProcessObjectDef(IProject project, TargetObjectDef obj)
        {
            // Returning here also skips the children, so an excluded parent hides its whole
            // subtree.
            if (obj.DontExport() || obj.DontExportIDE())
                return;

            // In dynamic-only mode a non-dynamic parent prunes its subtree, including any dynamic
            // children under it.
            if (DynamicOnly && !obj.IsDynObject())
                return;
            
            // Objects of other kinds are not printed, but their children are still visited below.
            if (obj.IsObject() || obj.IsMilo())
            {
                // The project decides whether a map prefix is added; each name goes to standard
                // output on its own line.
                String appendedMapName = MapAsset.AppendMapPrefixIfRequired(project, obj.Name);
                Console.WriteLine("{0}", appendedMapName);
            }
            foreach (TargetObjectDef childObj in obj.Children)
            {
                ProcessObjectDef(project, childObj);
            }
        }
    }
}
