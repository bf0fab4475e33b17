// Stand-in for the maker's RSG.Pipeline.Content library: the content tree read from a branch's
// assets/content.xml and the helper that finds map nodes in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RSG.Base.Configuration;
using RSG.Pipeline.Core;

namespace RSG.Pipeline.Content
{
    /// <summary>
    /// Creates content trees.
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// Reads (branch assets)/content.xml: processes with their input and output nodes.
        /// </summary>
        public static IContentTree CreateTree(IBranch branch)
        {
            XDocument doc = XDocument.Load(Path.Combine(branch.Assets, "content.xml"));
            List<IProcess> processes = doc.Root.Elements("process").Select(p => (IProcess)new Process(
                (String)p.Attribute("type"), p.Elements("input").Select(ReadNode).ToList(),
                p.Elements("output").Select(ReadNode).ToList())).ToList();
            return (new ContentTree(branch, processes));
        }

        /// <summary>
        /// A node's name is its name attribute; every other attribute is a parameter, with true
        /// and false as bool.
        /// </summary>
        private static IContentNode ReadNode(XElement elem)
        {
            Dictionary<String, Object> parameters = new Dictionary<String, Object>();
            foreach (XAttribute attr in elem.Attributes().Where(a => a.Name != "name"))
            {
                bool flag;
                parameters[attr.Name.LocalName] = bool.TryParse(attr.Value, out flag) ? (Object)flag : attr.Value;
            }
            return (new ContentNode((String)elem.Attribute("name"), parameters));
        }

        #region Implementation
        private class ContentTree : IContentTree
        {
            public IBranch Branch { get; private set; }
            public IEnumerable<IProcess> Processes { get; private set; }

            public ContentTree(IBranch branch, IEnumerable<IProcess> processes)
            {
                this.Branch = branch;
                this.Processes = processes;
            }
        }

        private class Process : IProcess
        {
            public String Type { get; private set; }
            public IEnumerable<IContentNode> Inputs { get; private set; }
            public IEnumerable<IContentNode> Outputs { get; private set; }

            public Process(String type, IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs)
            {
                this.Type = type;
                this.Inputs = inputs;
                this.Outputs = outputs;
            }
        }

        private class ContentNode : IContentNode
        {
            public String Name { get; private set; }
            public IDictionary<String, Object> Parameters { get; private set; }

            public ContentNode(String name, IDictionary<String, Object> parameters)
            {
                this.Name = name;
                this.Parameters = parameters;
            }
        }
        #endregion // Implementation
    }

    /// <summary>
    /// Queries on a content tree.
    /// </summary>
    public class ContentTreeHelper
    {
        #region Constants
        private static readonly String PROCESS_MAPEXPORT = "mapexport";
        private static readonly String PARAM_SCENEXML = "scenexml";
        #endregion // Constants

        #region Properties
        public IContentTree Tree { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public ContentTreeHelper(IContentTree tree)
        {
            this.Tree = tree;
        }
        #endregion // Constructor(s)

        #region Public Methods
        public IEnumerable<IProcess> GetAllMapExportProcesses()
        {
            return (this.Tree.Processes.Where(p => p.Type == PROCESS_MAPEXPORT));
        }

        /// <summary>
        /// The output of the map export process that takes the map node.
        /// </summary>
        public IContentNode GetExportZipNodeFromMaxFileNode(IContentNode mapNode)
        {
            return (this.GetAllMapExportProcesses().Where(p => p.Inputs.Contains(mapNode)).SelectMany(p => p.Outputs).FirstOrDefault());
        }

        /// <summary>
        /// The output of the process that takes the export zip node.
        /// </summary>
        public IContentNode GetProcessedZipNodeFromExportZipNode(IContentNode exportZipNode)
        {
            return (this.Tree.Processes.Where(p => p.Inputs.Any(n => n.Name == exportZipNode.Name)).SelectMany(p => p.Outputs).FirstOrDefault());
        }

        /// <summary>
        /// The map node of a map export process with the name given, ignoring case; null when
        /// there is none.
        /// </summary>
        public IContentNode GetMapNode(String name)
        {
            return (this.GetAllMapExportProcesses().SelectMany(p => p.Inputs).FirstOrDefault(n => 0 == String.Compare(n.Name, name, true)));
        }

        /// <summary>
        /// The full path of a map node's scene file, relative to the branch export folder.
        /// </summary>
        public String GetSceneFilename(IContentNode mapNode)
        {
            Object file;
            if (!mapNode.Parameters.TryGetValue(PARAM_SCENEXML, out file))
                return (null);
            return (Path.GetFullPath(Path.Combine(this.Tree.Branch.Export, (String)file)));
        }

        /// <summary>
        /// The map nodes of every map export process that have a scene file.
        /// </summary>
        public IEnumerable<IContentNode> GetMapNodes()
        {
            return (this.GetAllMapExportProcesses().SelectMany(p => p.Inputs).Where(n => n.Parameters.ContainsKey(PARAM_SCENEXML)));
        }
        #endregion // Public Methods
    }
} // RSG.Pipeline.Content
