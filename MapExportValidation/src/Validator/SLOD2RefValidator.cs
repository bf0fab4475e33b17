using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.Pipeline.Core;
using RSG.SceneXml;
using RSG.SceneXml.MapExport;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Scene-level rule: the low-detail ref objects in one container may point into at most one
    /// other container, and a container flagged as linked must have at least one such ref.
    /// </summary>
    internal class SLOD2RefValidator : ISceneValidator
    {
        public override bool Validate(IBranch branch,
                                      ContentTreeHelper treeHelper,
                                      Scene scene,
                                      ValidatorOptions options)
        {
            // The map node is looked up by file name without extension, compared
            // case-insensitively in GetMapMaxNode.
            string mapname = Path.GetFileNameWithoutExtension(scene.Filename);
            IContentNode mapNode = GetMapMaxNode(treeHelper, mapname);
            // A scene with no matching content node is not checked and passes.
            if (null == mapNode)
                return true;

            TargetObjectDef[] slod2RefObjects = GetConnectedContainerLODRefObjects(scene);

            // Make sure that there's actually a node when there should be!
            SortedSet<string> linkedContainers = new SortedSet<string>();

            // Count the number of referenced Containers
            IEnumerable<TargetObjectDef> slod1RefObjects = slod2RefObjects.Where(ro =>
                !String.IsNullOrEmpty(ro.RefFile)
            );
            // Names are lower-cased and go into a set, so several refs into the same file count
            // once; "A.max" and "a.maxc" both give "a".
            foreach (TargetObjectDef slod2Object in slod1RefObjects)
            {
                string refName = Path.GetFileNameWithoutExtension(slod2Object.RefFile).ToLower();
                linkedContainers.Add(refName);
            }

            // This runs before the link flag is read, so it applies even to containers that are
            // not flagged as linked.
            if (linkedContainers.Count >= 2)
            {
                StringBuilder msg = new StringBuilder();
                msg.AppendFormat("The container '{0}' references SLOD2 nodes in more then one other container.  ", mapname);
                msg.Append("This is not supported.  The following containers were referenced: ");
                msg.Append(string.Join(", ", linkedContainers));
                // Errors are reported against the first scene object; an empty scene would throw
                // here if two containers were found.
                AddError(scene.Objects[0], msg.ToString());
                return false;
            }

            bool linkedToSlod2 = false;
            // A missing parameter counts as not linked, and the rule then passes.
            if (mapNode.Parameters.ContainsKey(Constants.ParamMap_SLOD2Link))
            {
                linkedToSlod2 = (bool)mapNode.Parameters[Constants.ParamMap_SLOD2Link];
            }

            // Skip on export even if we still have a reference!
            if (!linkedToSlod2)
                return true;

            // An empty scene is not reported, but it still fails through the return below.
            if (slod2RefObjects.Length == 0 && scene.Objects.Length > 0)
            {
                string msg = String.Format(@"At least one SLOD1 object in this container must have a LOD parent that is a ref to an SLOD2 object. For more information see {0}",
                    missingContainerLODRefURL_);
                AddError(scene.Objects[0], msg);
            }
            return (slod2RefObjects.Length > 0);
        }

        /// <summary>
        /// For a given map name find its corresponding content map node
        /// among the inputs of the map export processes.
        /// </summary>
        /// <param name="treeHelper"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static IContentNode GetMapMaxNode(ContentTreeHelper treeHelper,
                                                                  string name)
        {
            IEnumerable<IProcess> processes = treeHelper.GetAllMapExportProcesses();
            IEnumerable<IContentNode> mapExportNodes = processes.SelectMany(p => p.Inputs);
            // Only the first input with a matching name is used; duplicates in other processes are
            // ignored.
            IContentNode result = mapExportNodes.Where(n => 0 == String.Compare(name, n.Name, true)).FirstOrDefault();
            return (result);
        }

        /// <summary>
        /// For a given map export zip node find its corresponding processed ZIP file.
        /// </summary>
        /// <param name="treeHelper"></param>
        /// <param name="mapExportNode"></param>
        /// <returns></returns>
        private static IContentNode GetMapProcessedNode(ContentTreeHelper treeHelper,
                                                        IContentNode mapExportNode)
        {
            IContentNode mapExportZipNode = treeHelper.GetExportZipNodeFromMaxFileNode(mapExportNode);
            IContentNode mapProcessedZipNode = treeHelper.GetProcessedZipNodeFromExportZipNode(mapExportZipNode);
            return (mapProcessedZipNode);
        }

        /// <summary>
        /// Find children of the scene that are connected ContainerLOD ref objects that have children.
        /// </summary>
        /// <param name="scene"></param>
        /// <returns></returns>
        private static TargetObjectDef[] GetConnectedContainerLODRefObjects(Scene scene)
        {
            // Filled depth-first across every root, so nested refs are found as well as top-level
            // ones.
            List<TargetObjectDef> slod2RefObjects = new List<TargetObjectDef>();

            // Any SLOD1 ref objects in our scene with LOD children connects this scene to an SLOD2 scene.
            // The LOD children will be in the referenced container.
            foreach (TargetObjectDef objectDef in scene.Objects)
            {
                GetConnectedContainerLODRefObjectsRecursive(objectDef, slod2RefObjects);
            }

            return slod2RefObjects.ToArray();
        }

        /// <summary>
        /// Collect user referenced child objects that are reference containers that are connected to
        /// an SLOD2 node.  This is done by checking for bridges (containerLOD ref object with 
        /// LOD children).
        /// </summary>
        /// <param name="objectDef"></param>
        /// <param name="slod2RefObjects"></param>
        private static void GetConnectedContainerLODRefObjectsRecursive(TargetObjectDef objectDef, ICollection<TargetObjectDef> slod2RefObjects)
        {
            // A ref only counts when it has LOD children; an unconnected ref does not tie this
            // scene to another.
            if (objectDef.IsContainerLODRefObject() && (objectDef.LOD != null) && objectDef.LOD.Children.Length > 0)
                slod2RefObjects.Add(objectDef);
            foreach (TargetObjectDef child in objectDef.Children)
                GetConnectedContainerLODRefObjectsRecursive(child, slod2RefObjects);
        }

        static readonly string missingContainerLODRefURL_ = "https://wiki.example/index.php/Map_Export_Errors#Missing_SLOD2_Ref";
    }
}
