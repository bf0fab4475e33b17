/*
 * Command-line tool that loads one or more SceneXml map scene files and writes the map metadata
 * outputs picked by long options: ITYP and IMAP data, IDE, META and IPL6 files, and per-scene
 * statistics. Main parses the options and loads the scenes, either through a shared
 * SceneCollection or one at a time. It then runs each requested serialiser in a fixed order over
 * the same scene list. The ITYP serialiser's containers and a shared interior name map feed the
 * IMAP step, and both steps add entries to one XML manifest, which is saved under the tools temp
 * folder. Failures become a non-zero exit code, and a profiling log is written at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Xml.Linq;
using SceneXml                            = RSG.SceneXml;
using System.Diagnostics;
using RSG.Base.Configuration;
using MapExportIDEIPL.Properties;
using RSG.Pipeline.Content;
using RSG.SceneXml.MapExport;
using Logging = RSG.Base.Logging;

namespace MapExportIDEIPL
{
    /// <summary>
    /// Map Export IDE/IPL Utility
    /// </summary>
    static class Program
    {
        #region Constants
        /// <summary>
        /// Only the two early returns in Main use these codes; every other exit uses the pipeline's
        /// Constants values.
        /// </summary>
        private static readonly int EXIT_SUCCESS = 0;
        private static readonly int EXIT_ERROR = 1;

        /// <summary>
        /// Option names as typed on the command line. Only the names in the LongOption table in
        /// Main are registered with the parser.
        /// </summary>
        private static readonly string OPTION_ITYP = "ityp";
        private static readonly string OPTION_ITYP_OBJECT = "itypobject";
        private static readonly string OPTION_IMAP = "imap";
        private static readonly string OPTION_ASSETCOMBINE = "asset_combine";
        private static readonly string OPTION_IDE = "ide";
        private static readonly string OPTION_META = "meta";
        private static readonly string OPTION_IDE_OBJECT = "ideobject";
        private static readonly string OPTION_IPL6 = "ipl6";
        private static readonly string OPTION_SINGLE = "single";
        private static readonly string OPTION_IPLSTREAM = "iplstream";
        private static readonly string OPTION_LOG = "log";
        private static readonly string OPTION_UNILOG = "unilog";
        private static readonly string OPTION_PROFILE = "profile";
        private static readonly string OPTION_BUILD = "build";
        private static readonly string OPTION_PREVIEW = "preview";
        private static readonly string OPTION_EPISODIC = "episodic";
        private static readonly string OPTION_GENERATESTATS = "genstats";
        private static readonly string OPTION_STREAMSTATSLOCATION = "mapStream";
        private static readonly string OPTION_NEW_UNILOG = "new_unilog";

        /// <summary>
        /// Contact details passed to the stack-trace dialog that Main shows for an unhandled
        /// exception.
        /// </summary>
        private static readonly string AUTHOR = "Jane Doe";
        private static readonly string EMAIL = "jane.doe@tools.example";
        #endregion

        #region Main Method
        /// <summary>
        /// Keeps the main thread single-threaded apartment, which Windows dialogs such as the
        /// exception dialog below need.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            int exitcode = RSG.Pipeline.Core.Constants.Exit_Success;
            // Options marked Required take a value (mostly output paths); options marked None are
            // flags whose presence alone counts.
            RSG.Base.OS.LongOption[] opts = new RSG.Base.OS.LongOption[] 
            {
                new RSG.Base.OS.LongOption(OPTION_ITYP,              RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_IMAP,              RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_IDE,               RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_META,              RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_IDE_OBJECT,        RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_IPL6,              RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_SINGLE,            RSG.Base.OS.LongOption.ArgType.None,     String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_IPLSTREAM,         RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_ASSETCOMBINE,      RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_LOG,               RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_UNILOG,            RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_PROFILE,           RSG.Base.OS.LongOption.ArgType.None,     String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_BUILD,             RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_PREVIEW,           RSG.Base.OS.LongOption.ArgType.None,     String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_GENERATESTATS,     RSG.Base.OS.LongOption.ArgType.None,     String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_STREAMSTATSLOCATION, RSG.Base.OS.LongOption.ArgType.Required, String.Empty ),
                new RSG.Base.OS.LongOption(OPTION_NEW_UNILOG,        RSG.Base.OS.LongOption.ArgType.None,     String.Empty ),
            };

            // Arguments that match no option are kept as TrailingArguments; these are the scene
            // files to process.
            RSG.Base.Configuration.CommandOptions options = new RSG.Base.Configuration.CommandOptions(args, opts);
            bool profile = options.ContainsOption(OPTION_PROFILE);

            RSG.Base.Profiling.IProfiler profiler = null;
            // A stub profiler is used without the profile flag, so StartTask, StopTask and
            // WriteLog can be called the same way in both cases.
            if (profile == true)
                profiler = RSG.Base.Profiling.ProfilerFactory.CreateProfiler();
            else
                profiler = RSG.Base.Profiling.ProfilerFactory.CreateStubProfiler();

            RSG.Base.Profiling.ITask task = profiler.StartTask("Main()");

            object standardOut = (options.ContainsOption(OPTION_LOG) ? options[OPTION_LOG] : String.Empty);

            // Logging is set up before the early-exit checks so those paths can still call
            // ApplicationShutdown.
            Logging.LogFactory.Initialize(null, true);
            Logging.LogFactory.CreateUniversalLogFile(Logging.Log.StaticLog);
            Logging.LogFactory.CreateApplicationConsoleLogTarget();

            bool hasITYP = options.ContainsOption(OPTION_ITYP);
            bool hasITYPObject = options.ContainsOption(OPTION_ITYP_OBJECT);
            bool hasIMAP = options.ContainsOption(OPTION_IMAP);
            bool hasIDE = options.ContainsOption(OPTION_IDE);
            bool hasMETA = options.ContainsOption(OPTION_META);
            bool hasIDEObject = options.ContainsOption(OPTION_IDE_OBJECT);
            bool hasIPL6 = options.ContainsOption(OPTION_IPL6);
            bool hasSingle = options.ContainsOption(OPTION_SINGLE);
            bool hasEpisodic = options.ContainsOption(OPTION_EPISODIC);
            bool hasGenerateStats = options.ContainsOption(OPTION_GENERATESTATS);
            bool hasPreview = options.ContainsOption(OPTION_PREVIEW);

            // An option that is absent leaves its output path empty; CheckOutputDirectory treats
            // an empty path as nothing to create.
            string outputFilenameITYP = (hasITYP ? (options[OPTION_ITYP] as string) : string.Empty);
            string outputFilenameIMAP = (hasIMAP ? (options[OPTION_IMAP] as string) : string.Empty);
            string outputFilenameIDE = (hasIDE ? (options[OPTION_IDE] as string) : string.Empty);
            string outputFilenameMETA = (hasMETA ? (options[OPTION_META] as string) : string.Empty);
            string outputFilenameIDEObject = (hasIDEObject ? (options[OPTION_IDE_OBJECT] as string) : string.Empty);
            string outputFilenameIPL6 = (hasIPL6 ? (options[OPTION_IPL6] as string) : string.Empty);
            // The stream folder is read without a presence check, unlike the output paths above,
            // so the later steps test it with IsNullOrEmpty before use.
            string iplStreamFolder = options[OPTION_IPLSTREAM] as string;

            // Asset combine data is optional input; an empty path means no combine data is given
            // to the ITYP serialiser.
            string assetCombineFile = (options.ContainsOption(OPTION_ASSETCOMBINE) ? (options[OPTION_ASSETCOMBINE] as string) : string.Empty);

            // If no output options supplied just return
            if (false == hasITYP && false == hasIMAP && false == hasITYPObject &&
                false == hasIDE && false == hasIDEObject && false == hasMETA &&
                false == hasIPL6 && false == hasGenerateStats)
            {
                // Returns before the try block, so this path writes no manifest, no profile log
                // and sets no Environment.ExitCode.
                RSG.Base.Logging.LogFactory.ApplicationShutdown();
                return (EXIT_ERROR);
            }

            // If we dont have any trailing options then just return
            if (!options.TrailingArguments.Any<string>())
            {
                RSG.Base.Logging.LogFactory.ApplicationShutdown();
                return (EXIT_ERROR);
            }

            try
            {
                RSG.Base.Profiling.ITask configTask = profiler.StartTask("Loading config");
                // The content tree is built for the branch given on the command line; the helper
                // wraps it for the scene override integrator and the per-file Scene loads.
                RSG.Pipeline.Core.IContentTree tree = RSG.Pipeline.Content.Factory.CreateTree(options.Branch);
                ContentTreeHelper helper = new ContentTreeHelper(tree);
                profiler.StopTask(configTask);

                // Scene overrides come from assets/maps/scene_overrides under the branch, and the
                // integrator must be initialised before any scene is loaded.
                string overridesDirectory = System.IO.Path.Combine(options.Branch.Assets, "maps", "scene_overrides");
                SceneXml.MapExport.Util.SceneOverrideIntegrator.Instance.Initialise(
                    options.Branch, helper, overridesDirectory);

                // The build root goes to both the IMAP and IPL6 serialisers.
                String buildRoot = options[OPTION_BUILD] as String;

                // Only required for statistics and ideobject.  The other options need to make use of the
                // islands associated with each level which are not loaded by the scene collection 
                RSG.SceneXml.SceneCollection collection = null;
                // The shared collection is loaded only when neither ideobject nor stats output is
                // requested; in those two modes each file is loaded as a standalone Scene instead.
                if (!hasIDEObject && !hasGenerateStats)
                {
                    RSG.Base.Profiling.ITask sceneCollectionTask = profiler.StartTask("Loading generic scene data");
                    collection = new RSG.SceneXml.SceneCollection(
                            options.Branch, tree,
                            RSG.SceneXml.SceneCollectionLoadOption.All);
                    profiler.StopTask(sceneCollectionTask);
                }

                RSG.Base.Profiling.ITask contextTask = profiler.StartTask("Loading context-specific scene data");

                // Scenes stay in command-line order, and later steps that use only one scene (the
                // preview, manifest name and ideobject) take the first.
                List<SceneXml.Scene> scenes = new List<SceneXml.Scene>();
                foreach (string file in options.TrailingArguments)
                {
                    SceneXml.Scene scene = null;
                    if (collection != null)
                    {
                        scene = collection.LoadScene(file);
                    }
                    else
                    {
                        scene = new SceneXml.Scene(
                            tree, 
                            helper, 
                            file, 
                            RSG.SceneXml.LoadOptions.All, 
                            false);
                    }

                    scenes.Add(scene);
                }

                SceneXml.MapExport.AssetCombine.AssetFile assetCombineData = null;
                // A path that is given but missing is logged as a warning rather than an error, so
                // the export goes on with no combine data.
                if (!String.IsNullOrEmpty(assetCombineFile) && File.Exists(assetCombineFile))
                {
                    RSG.Base.Logging.Log.Log__Message("Loading Asset Combine data from '{0}'.", assetCombineFile);
                    assetCombineData = new SceneXml.MapExport.AssetCombine.AssetFile(options.Branch, assetCombineFile);
                }
                else if (!String.IsNullOrWhiteSpace(assetCombineFile))
                {
                    RSG.Base.Logging.Log.Log__Warning("Asset Combine input file does not exist: '{0}'.", assetCombineFile);
                }
                profiler.StopTask(contextTask);

                // One name map is shared by the ITYP and IMAP serialisers so that both see the
                // same interior container names.
                RSG.SceneXml.MapExport.Project.GTA5_NG.InteriorContainerNameMap nameMap =
                    new SceneXml.MapExport.Project.GTA5_NG.InteriorContainerNameMap();

                // Create a manifest Xml Document that we can add data to and save to disk later
                // it contains comments about the files that were used to create the ***.imap
                XDocument manifestXmlDoc = CreateManifestFile(scenes);

                // Do some IDE/ITYP stuff.
                SceneXml.MapExport.Project.GTA5_NG.SceneSerialiserITYP itypSerialiser = null;
                // ITYP data is generated only when the itypobject flag is not also set;
                // itypSerialiser stays null otherwise.
                if (hasITYP && !hasITYPObject)
                {
                    IDictionary<string, IEnumerable<ArchetypeLite>> islandArchetypes = 
                        new Dictionary<string, IEnumerable<ArchetypeLite>>();
                    RSG.Base.Profiling.ITask itypTask = profiler.StartTask("Generate ITYP data");
                    CheckFilePermission(outputFilenameITYP);
                    CheckOutputDirectory(outputFilenameITYP);
                    // With an IMAP output also requested, the ITYP serialiser runs in per-island
                    // mode. The empty dictionary is handed in for island archetypes.
                    bool perIslandMode = hasIMAP;
                    itypSerialiser = new SceneXml.MapExport.Project.GTA5_NG.SceneSerialiserITYP(
                        options.Branch, scenes.ToArray(),
                        perIslandMode, assetCombineData, nameMap, string.Empty,
                        islandArchetypes);
                    // Process has to run before Serialise writes the file. WriteManifestData then
                    // adds the ITYP entries to the shared manifest.
                    itypSerialiser.Process(outputFilenameITYP);
                    itypSerialiser.Serialise(outputFilenameITYP);
                    itypSerialiser.WriteManifestData(manifestXmlDoc);
                    profiler.StopTask(itypTask);
                }

                if (true == hasIMAP)
                {
                    RSG.Base.Profiling.ITask imapTask = profiler.StartTask("Generate IMAP data");

                    // Every .imap file at the top level of the stream folder is deleted before the
                    // preview files are generated, so this step should only point at a folder that
                    // holds preview output. Without a stream folder no preview is written.
                    if (hasPreview && !String.IsNullOrEmpty(iplStreamFolder))
                    {
                        // Remove any existing preview IMAP's from the folder first.
                        foreach (string filename in Directory.EnumerateFiles(iplStreamFolder, "*.imap", SearchOption.TopDirectoryOnly))
                            File.Delete(filename);
                    }

                    CheckFilePermission(outputFilenameIMAP);
                    CheckOutputDirectory(outputFilenameIMAP);
                    CheckOutputDirectory(iplStreamFolder);
                    SceneXml.MapExport.Project.GTA5_NG.Collections.ITYPContainer archetypeContainer = null;
                    SceneXml.MapExport.Project.GTA5_NG.Collections.ITYPContainer streamedArchetypeContainer = null;
                    // The IMAP step reuses the archetype containers built by the ITYP step above,
                    // so that step must run first whenever both outputs are requested.
                    if (hasITYP)
                    {
                        archetypeContainer = itypSerialiser.Container;
                        // An empty streamed container is passed as null rather than as a container
                        // with zero archetypes.
                        if (itypSerialiser.StreamedContainer.ArchetypeCount > 0)
                            streamedArchetypeContainer = itypSerialiser.StreamedContainer;
                    }
                    SceneXml.MapExport.Project.GTA5_NG.SceneSerialiserIMAP imapSerialiser =
                        new SceneXml.MapExport.Project.GTA5_NG.SceneSerialiserIMAP(
                            options.Branch, scenes.ToArray(),
                            archetypeContainer,
                            streamedArchetypeContainer,
                            iplStreamFolder,
                            buildRoot, nameMap);
                    // Same order as for ITYP: Process, then Serialise, then add the manifest
                    // entries.
                    imapSerialiser.Process(outputFilenameIMAP);
                    imapSerialiser.Serialise(outputFilenameIMAP);
                    imapSerialiser.WriteManifestData(manifestXmlDoc);
                    if (hasPreview && !String.IsNullOrEmpty(iplStreamFolder))
                    {
                        // Preview IMAPs are generated from the first scene only, into the stream
                        // folder that was emptied of top-level .imap files above.
                        SceneXml.MapExport.Util.IMAPPreview.GenerateIMAPsForPreview_GTA5_NG(
                            options.Branch, iplStreamFolder, tree, scenes.First(), imapSerialiser, true
                        );
                    }
                    profiler.StopTask(imapTask);
                }

                // The manifest is saved whenever the try block gets this far, even if no ITYP or
                // IMAP step ran. For a first scene file named foo.xml it is written to
                // ToolsTemp/manifest/foo/MapExportAdditions.xml.
                SaveManifestFile(options.Branch, manifestXmlDoc, Path.GetFileNameWithoutExtension(scenes[0].Filename));
                
                // Generate data for the TextureStats & GeomStats folders.
                if (hasGenerateStats)
                {
                    RSG.Base.Profiling.ITask statsTask = profiler.StartTask("Generate stats");
                    // The stream stats location is read without a presence check and is passed to
                    // every scene's GenerateStats.
                    String streamStatsLocation = options[OPTION_STREAMSTATSLOCATION] as String;

                    foreach (SceneXml.Scene scene in scenes)
                    {
                        // A read-only scene file throws SerialiserNotReadableError here, which
                        // stops the stats run and any outputs that follow.
                        CheckFilePermission(scene.Filename);
                        scene.GenerateStats(streamStatsLocation);
                    }

                    profiler.StopTask(statsTask);
                }

                // Everything below this is not needed when generating stat data.
                if (true == hasIDE && !hasIDEObject)
                {
                    // Plain IDE output is skipped when ideobject is requested; ideobject takes its
                    // place.
                    CheckFilePermission(outputFilenameIDE);
                    CheckOutputDirectory(outputFilenameIDE);
                    RSG.SceneXml.MapExport.SceneSerialiserIDE ideSerialiser =
                        new RSG.SceneXml.MapExport.SceneSerialiserIDE(
                            options.Branch, scenes.ToArray());
                    ideSerialiser.Write(outputFilenameIDE);
                }

                if (true == hasIDEObject)
                {
                    // IDE object output uses only the first scene and writes its path without the
                    // permission or directory checks the other outputs get.
                    SceneXml.MapExport.SceneSerialiserIDEObject ideObjectSerialiser =
                        new SceneXml.MapExport.SceneSerialiserIDEObject(scenes[0]);
                    ideObjectSerialiser.Write(outputFilenameIDEObject);
                }

                if (true == hasMETA)
                {
                    // META output is written from all scenes, after the same read-only and
                    // directory checks as the other outputs.
                    CheckFilePermission(outputFilenameMETA);
                    CheckOutputDirectory(outputFilenameMETA);
                    SceneXml.MapExport.SceneSerialiserMETA metaSerialiser =
                        new SceneXml.MapExport.SceneSerialiserMETA(options.Branch, scenes.ToArray());
                    metaSerialiser.Write(outputFilenameMETA);
                }

                if (true == hasIPL6)
                {
                    CheckFilePermission(outputFilenameIPL6);
                    CheckOutputDirectory(outputFilenameIPL6);
                    // Combining the folder with a dummy file name makes CheckOutputDirectory
                    // create the stream folder itself. For example, c:\stream becomes
                    // c:\stream\test.ipl, whose directory is c:\stream.
                    if (!String.IsNullOrEmpty(iplStreamFolder))
                        CheckOutputDirectory(Path.Combine(iplStreamFolder, "test.ipl"));
                    SceneXml.MapExport.SceneSerialiserIPL6 ipl6Serialiser =
                        new SceneXml.MapExport.SceneSerialiserIPL6(
                            options.Branch, scenes.ToArray(), iplStreamFolder, buildRoot, hasSingle);
                    ipl6Serialiser.Write(outputFilenameIPL6);
                }
            }
            catch (RSG.SceneXml.MapExport.IDESerialiserFatalError ex)
            {
                // Each known serialiser failure is logged and sets the failure code without a
                // dialog; only the general handler below may show one.
                RSG.Base.Logging.Log.Log__Exception(ex, "Fatal IDE serialiser error");
                exitcode = RSG.Pipeline.Core.Constants.Exit_Failure;
            }
            catch (RSG.SceneXml.MapExport.IPLSerialiserFatalError ex)
            {
                RSG.Base.Logging.Log.Log__Exception(ex, "Fatal IPL serialiser error");
                exitcode = RSG.Pipeline.Core.Constants.Exit_Failure;
            }
            catch (RSG.SceneXml.MapExport.IMDSerialiserFatalError ex)
            {
                RSG.Base.Logging.Log.Log__Exception(ex, "Fatal IMD serialiser error");
                exitcode = RSG.Pipeline.Core.Constants.Exit_Failure;
            }
            catch (RSG.SceneXml.MapExport.SerialiserNotReadableError ex)
            {
                // Also raised by CheckFilePermission when a target file is read-only.
                RSG.Base.Logging.Log.Log__Exception(ex, "Fatal serialiser error");
                exitcode = RSG.Pipeline.Core.Constants.Exit_Failure;
            }
            catch (Exception ex)
            {
                RSG.Base.Logging.Log.Log__Exception(ex, "Unhandled exception during map metadata serialisation.");

                // The stack-trace dialog is shown only when popups are allowed, so runs without
                // popups are not stopped by a modal window.
                if (!options.NoPopups)
                {
                    RSG.Base.Windows.ExceptionStackTraceDlg stackTrace =
                        new RSG.Base.Windows.ExceptionStackTraceDlg(ex, AUTHOR, EMAIL);
                    stackTrace.ShowDialog();
                }
                exitcode = RSG.Pipeline.Core.Constants.Exit_Failure;
            }
            // Errors logged without an exception, for example by the serialisers, also make the
            // run fail.
            if (Logging.Log.StaticLog.HasErrors)
                exitcode = RSG.Pipeline.Core.Constants.Exit_Failure;

            RSG.Base.Logging.LogFactory.ApplicationShutdown();
            // The exit code is set on Environment as well as returned from Main.
            Environment.ExitCode = exitcode;

            profiler.StopTask(task);

            // The profile CSV is written on every run that reaches this point. With the stub
            // profiler there is nothing useful in it.
            string profileFilename = Path.Combine(options.Branch.Project.Config.ToolsLogs, "map_metadata_profile.csv");
            profiler.WriteLog(profileFilename);

            return (exitcode);
        }
        #endregion // Main Method

        #region XML Manifest Methods
        /// <summary>
        /// Creates a container file with comments about what SceneXml files were used to create the data
        /// </summary>
        private static XDocument CreateManifestFile(IEnumerable<SceneXml.Scene> scenes)
        {
            // Creates the manifest document shared by the serialisers: an XML declaration, a
            // comment that lists the source scene files, and an empty ManifestData root that the
            // WriteManifestData calls fill in.
            XDocument xmlDoc = new XDocument(
                new XDeclaration("1.0", "utf-8", null));

            StringBuilder builder = new StringBuilder();
            // Each scene filename goes on its own line, indented by two tabs, under a header line.
            builder.Append("IMAP file generated from SceneXml files:\n");
            foreach (SceneXml.Scene scene in scenes)
                builder.AppendFormat("\t\t{0}{1}", scene.Filename, Environment.NewLine);
            XComment commentBlock = new XComment(builder.ToString());
            xmlDoc.Add(commentBlock);

            // ManifestData is the document's only element, so it is the root that the serialisers
            // add their data to.
            XElement additionsNode = new XElement("ManifestData");
            xmlDoc.Add(additionsNode);

            return xmlDoc;
        }

        /// <summary>
        /// Saves the XML manifest into the manifest directory using the filename parameter as
        /// the name of a subdirectory within that folder and then the file will be called
        /// MapExportAdditions.
        /// </summary>
        private static void SaveManifestFile(IBranch branch, XDocument xmlDoc, string filename)
        {
            // Builds the save path ToolsTemp/manifest/<filename>/MapExportAdditions.xml. Main
            // passes the first scene's file name without its extension.
            string manifestPath = Path.Combine(branch.Project.Config.ToolsTemp, "manifest", filename, "MapExportAdditions.xml");
            if (File.Exists(manifestPath))
                File.Delete(manifestPath);

            // make sure folder exists before we try and save out the file
            string directory = Path.GetDirectoryName(manifestPath);  // Gets the directory portion
            // The manifest subfolder is created if needed, because XDocument.Save does not create
            // missing folders.
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            xmlDoc.Save(manifestPath);
        }
        #endregion // XML Manifest Methods
        #region Check File Methods

        /// <summary>
        /// Throws SerialiserNotReadableError if the file exists and is read-only; a missing file
        /// passes, since it will be created.
        /// </summary>
        private static void CheckFilePermission(string filepath)
        {
            // The read-only bit is tested with a mask, so other attributes set on the file do not
            // change the result.
            if (File.Exists(filepath) && (File.GetAttributes(filepath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // Pop up the exception page and then exit.
                throw new SerialiserNotReadableError(String.Format("Scene XML file: {0} is read-only.  Aborting.", filepath));
            }
        }

        /// <summary>
        /// Creates the folder that contains the given file path, not a folder named by the path
        /// itself; a null or empty path is ignored.
        /// </summary>
        private static void CheckOutputDirectory(string filepath)
        {
            if (String.IsNullOrEmpty(filepath))
                return;

            // For c:\out\maps\a.imap the directory is c:\out\maps, and CreateDirectory also
            // creates any missing parent folders.
            string directory = Path.GetDirectoryName(filepath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
        #endregion
    }
}
