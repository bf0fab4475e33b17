/*
 * Rebuilds in process the setup that MapExportValidation performs from a tools root, so one
 * validator can be tested on a section without running the program. The first Findings sets
 * TOOLS_ROOT, resolves the branch, builds the content tree, initialises the scene override and
 * inter-container LOD singletons, loads the section scene, and then calls the validator through
 * whichever interface it implements. The second writes a one-section core root and deletes it once
 * the findings are collected. Test parallelization is turned off for the assembly, since
 * TOOLS_ROOT is process-wide and the singletons are re-initialised on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MapExportValidation.Validation;
using RSG.Base.Configuration;
using RSG.Base.OS;
using RSG.Pipeline.Content;
using RSG.Pipeline.Core;
using RSG.SceneXml;
using RSG.SceneXml.MapExport.Framework;
using RSG.SceneXml.MapExport.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MapExport.Tests
{
    /// <summary>
    /// Loads a tools root as MapExportValidation's Program does and runs one validator on a section, returning
    /// its findings as "Level name: message" lines.
    /// </summary>
    internal static class Validation
    {
        public static List<String> Findings(IValidator validator, ToolsRoot root, String section, String project = null, String build = null)
        {
            // The variable is process-wide, so each call repoints it at the root it was given.
            Environment.SetEnvironmentVariable("TOOLS_ROOT", root.Root);
            CommandOptions options = new CommandOptions(null == project ? new String[0] : new String[] { "--project", project }, new LongOption[0]);
            // For a DLC project, the branch with the same name as the core branch is taken from
            // the DLC project's own branches.
            IBranch branch = options.Project.IsDLC ? options.Project.Branches[options.Branch.Name] : options.Branch;
            IContentTree tree = Factory.CreateTree(branch);
            ContentTreeHelper helper = new ContentTreeHelper(tree);
            SceneOverrideIntegrator.Instance.Initialise(branch, helper, Path.Combine(branch.Assets, "maps", "scene_overrides"));
            SceneCollection collection = new SceneCollection(branch, tree, SceneCollectionLoadOption.All);
            InterContainerLODManager.Instance.Initialise(collection, helper);
            Scene scene = collection.LoadScene(Path.Combine(branch.Export, section + ".xml"));
            ValidatorOptions vOptions = new ValidatorOptions();
            vOptions["build"] = build;

            // IInterSceneValidator is checked first, so a validator that implements both scene
            // interfaces also receives the collection.
            if (validator is IInterSceneValidator)
                ((IInterSceneValidator)validator).Validate(branch, helper, scene, collection, vOptions);
            else if (validator is ISceneValidator)
                ((ISceneValidator)validator).Validate(branch, helper, scene, vOptions);
            else
            {
                // Any other validator is cast to IObjectDefValidator and called for each object of
                // the breadth-first walk that is not flagged Dont Export; a validator of none of
                // the three interfaces makes the cast throw.
                foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.BreadthFirst, o => o.IsMAXGroup()).Where(o => !o.DontExport()))
                    ((IObjectDefValidator)validator).Validate(branch, obj, scene, vOptions);
            }
            // Errors come first, then warnings, then infos, each line made of the level, the
            // object name and the message.
            return (Lines("Error", validator.Errors).Concat(Lines("Warning", validator.Warnings)).Concat(Lines("Info", validator.Infos)).ToList());
        }

        /// <summary>
        /// Findings of a validator on a core section of the type given holding the objects given.
        /// </summary>
        public static List<String> Findings(IValidator validator, String type, String objects, String materials = "")
        {
            // The root is deleted on return, after the findings have been collected.
            using (ToolsRoot root = new ToolsRoot())
            {
                root.Content("assets", "section:" + type);
                root.Scene("export/section.xml", objects, materials);
                return (Findings(validator, root, "section"));
            }
        }

        private static IEnumerable<String> Lines(String level, Dictionary<TargetObjectDef, List<String>> found)
        {
            return (found.SelectMany(kv => kv.Value.Select(message => String.Format("{0} {1}: {2}", level, kv.Key.Name, message))));
        }
    }
}
