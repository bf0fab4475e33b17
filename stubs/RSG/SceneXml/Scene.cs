// Stand-in for the maker's RSG.SceneXml scene: a scene file's materials and object hierarchy,
// its type from the content tree, and the collection of a branch's map scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.Pipeline.Core;
using RSG.SceneXml.Material;

namespace RSG.SceneXml
{
    #region Enumerations
    /// <summary>
    /// The kind of map section a scene is.
    /// </summary>
    public enum SceneType
    {
        Map,
        Container,
        Prop,
        Interior,
        InteriorProps,
        DataMap,
        Bounds,
    }

    /// <summary>
    /// What a scene loads.
    /// </summary>
    [Flags]
    public enum LoadOptions
    {
        All = -1,
    }

    /// <summary>
    /// What a scene collection loads.
    /// </summary>
    [Flags]
    public enum SceneCollectionLoadOption
    {
        All = -1,
    }
    #endregion // Enumerations

    /// <summary>
    /// A scene file.
    /// </summary>
    public class Scene
    {
        #region Enumerations
        /// <summary>
        /// The order in which Walk visits objects.
        /// </summary>
        public enum WalkMode
        {
            DepthFirst,
            BreadthFirst,
        }
        #endregion // Enumerations

        #region Properties
        /// <summary>
        /// The full path of the scene file.
        /// </summary>
        public String Filename { get; private set; }
        public SceneType SceneType { get; private set; }
        public TargetObjectDef[] Objects { get; private set; }
        public Dictionary<Guid, MaterialDef> MaterialLookup { get; private set; }
        #endregion // Properties

        #region Member Data
        private readonly IContentTree m_Tree;
        private readonly ContentTreeHelper m_Helper;
        private readonly bool m_LoadReferences;
        private readonly Dictionary<Guid, TargetObjectDef> m_Guids = new Dictionary<Guid, TargetObjectDef>();

        /// <summary>
        /// Scenes loaded by file, so that a file is one Scene instance.
        /// </summary>
        private static readonly Dictionary<String, Scene> ms_Loaded = new Dictionary<String, Scene>(StringComparer.OrdinalIgnoreCase);
        #endregion // Member Data

        #region Constructor(s)
        public Scene(IContentTree tree, ContentTreeHelper helper, String filename, LoadOptions options)
            : this(tree, helper, filename, options, true)
        {
        }

        /// <summary>
        /// Reads a scene file; without loadReferences, objects of other scenes are not resolved.
        /// </summary>
        public Scene(IContentTree tree, ContentTreeHelper helper, String filename, LoadOptions options, bool loadReferences)
        {
            this.m_Tree = tree;
            this.m_Helper = helper;
            this.m_LoadReferences = loadReferences;
            this.Filename = Path.GetFullPath(filename);
            XDocument doc = XDocument.Load(this.Filename);

            IContentNode mapNode = helper.GetMapNode(Path.GetFileNameWithoutExtension(filename));
            Object type = null;
            this.SceneType = (null != mapNode && mapNode.Parameters.TryGetValue("type", out type)) ?
                Enum.Parse<SceneType>((String)type, true) : SceneType.Map;

            this.MaterialLookup = new Dictionary<Guid, MaterialDef>();
            XElement materials = doc.Root.Element("materials");
            foreach (XElement mat in (null == materials ? new XElement[0] : materials.Elements("material")))
            {
                this.MaterialLookup[Guid.Parse((String)mat.Attribute("guid"))] = new MaterialDef(
                    Enum.Parse<MaterialTypes>((String)mat.Attribute("type") ?? "Standard", true), (int?)mat.Attribute("submaterials") ?? 0);
            }

            XElement objects = doc.Root.Element("objects");
            this.Objects = (null == objects ? new TargetObjectDef[0] :
                objects.Elements("object").Select(o => new TargetObjectDef(this, null, o)).ToArray());
            foreach (TargetObjectDef obj in this.Walk())
            {
                if (obj.Guid != Guid.Empty && !this.m_Guids.ContainsKey(obj.Guid))
                    this.m_Guids.Add(obj.Guid, obj);
            }
            foreach (TargetObjectDef obj in this.Walk())
                obj.ResolveLinks();
        }
        #endregion // Constructor(s)

        #region Public Methods
        public IEnumerable<TargetObjectDef> Walk()
        {
            return (this.Walk(WalkMode.DepthFirst, null));
        }

        public IEnumerable<TargetObjectDef> Walk(WalkMode mode)
        {
            return (this.Walk(mode, null));
        }

        /// <summary>
        /// Every object of the scene; below an object for which deadEnd is true, nothing.
        /// </summary>
        public IEnumerable<TargetObjectDef> Walk(WalkMode mode, Func<TargetObjectDef, bool> deadEnd)
        {
            LinkedList<TargetObjectDef> pending = new LinkedList<TargetObjectDef>(this.Objects);
            while (pending.Count > 0)
            {
                TargetObjectDef obj = pending.First.Value;
                pending.RemoveFirst();
                yield return obj;
                if (null != deadEnd && deadEnd(obj))
                    continue;
                if (WalkMode.BreadthFirst == mode)
                {
                    foreach (TargetObjectDef child in obj.Children)
                        pending.AddLast(child);
                }
                else
                {
                    foreach (TargetObjectDef child in obj.Children.Reverse())
                        pending.AddFirst(child);
                }
            }
        }

        /// <summary>
        /// The first object, depth first, of the name given, ignoring case; null when none.
        /// </summary>
        public TargetObjectDef FindObject(String name)
        {
            return (this.Walk().FirstOrDefault(o => 0 == String.Compare(o.Name, name, true)));
        }

        /// <summary>
        /// The object of the guid given; when there is none, null, or an exception when
        /// throwIfMissing.
        /// </summary>
        public TargetObjectDef FindObject(Guid guid, bool throwIfMissing)
        {
            TargetObjectDef obj;
            if (this.m_Guids.TryGetValue(guid, out obj))
                return (obj);
            if (throwIfMissing)
                throw new KeyNotFoundException(String.Format("No object {0} in {1}.", guid, this.Filename));
            return (null);
        }

        /// <summary>
        /// Writes (folder)/TextureStats/(scene).xml with each object definition's TXD and
        /// (folder)/GeomStats/(scene).xml with its polygon count.
        /// </summary>
        public void GenerateStats(String folder)
        {
            String name = Path.GetFileNameWithoutExtension(this.Filename) + ".xml";
            TargetObjectDef[] objects = MapExport.MapObjects.Definitions(new Scene[] { this }).ToArray();
            Directory.CreateDirectory(Path.Combine(folder, "TextureStats"));
            Directory.CreateDirectory(Path.Combine(folder, "GeomStats"));
            new XElement("TextureStats", objects.Select(o => new XElement("object", new XAttribute("name", o.Name),
                new XAttribute("txd", o.GetAttribute(AttrNames.OBJ_TXD, AttrDefaults.OBJ_TXD))))).Save(Path.Combine(folder, "TextureStats", name));
            new XElement("GeomStats", objects.Select(o => new XElement("object", new XAttribute("name", o.Name),
                new XAttribute("polycount", o.PolyCount)))).Save(Path.Combine(folder, "GeomStats", name));
        }
        #endregion // Public Methods

        #region Internal Methods
        /// <summary>
        /// The scene of the map node named like the file given (without extension), loaded once
        /// a file; null when the tree names no such scene or references are not loaded.
        /// </summary>
        internal Scene LoadReferencedScene(String refFile)
        {
            if (!this.m_LoadReferences || String.IsNullOrEmpty(refFile))
                return (null);
            IContentNode node = this.m_Helper.GetMapNode(Path.GetFileNameWithoutExtension(refFile));
            String filename = (null == node ? null : this.m_Helper.GetSceneFilename(node));
            if (null == filename || !File.Exists(filename))
                return (null);
            if (String.Equals(filename, this.Filename, StringComparison.OrdinalIgnoreCase))
                return (this);
            return (Load(this.m_Tree, this.m_Helper, filename));
        }

        /// <summary>
        /// The one Scene of a file.
        /// </summary>
        internal static Scene Load(IContentTree tree, ContentTreeHelper helper, String filename)
        {
            Scene scene;
            String fullPath = Path.GetFullPath(filename);
            if (!ms_Loaded.TryGetValue(fullPath, out scene))
            {
                scene = new Scene(tree, helper, fullPath, LoadOptions.All);
                ms_Loaded.Add(fullPath, scene);
            }
            return (scene);
        }
        #endregion // Internal Methods
    }

    /// <summary>
    /// The scenes of a branch's map nodes.
    /// </summary>
    public class SceneCollection
    {
        #region Member Data
        private readonly IContentTree m_Tree;
        private readonly ContentTreeHelper m_Helper;
        private readonly List<Scene> m_Scenes = new List<Scene>();
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Loads the scene file of every map node of the tree that exists.
        /// </summary>
        public SceneCollection(IBranch branch, IContentTree tree, SceneCollectionLoadOption options)
        {
            this.m_Tree = tree;
            this.m_Helper = new ContentTreeHelper(tree);
            foreach (IContentNode node in this.m_Helper.GetMapNodes())
            {
                String filename = this.m_Helper.GetSceneFilename(node);
                if (File.Exists(filename))
                    this.LoadScene(filename);
            }
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// The scene of a file; the same instance for the same file.
        /// </summary>
        public Scene LoadScene(String filename)
        {
            Scene scene = Scene.Load(this.m_Tree, this.m_Helper, filename);
            if (!this.m_Scenes.Contains(scene))
                this.m_Scenes.Add(scene);
            return (scene);
        }

        public IEnumerable<Scene> GetScenesOfMapType(SceneType type)
        {
            return (this.m_Scenes.Where(s => s.SceneType == type).ToArray());
        }

        /// <summary>
        /// The loaded scene of the file name given (without extension); null when none.
        /// </summary>
        public Scene FindScene(String name)
        {
            return (this.m_Scenes.FirstOrDefault(s => 0 == String.Compare(Path.GetFileNameWithoutExtension(s.Filename), name, true)));
        }
        #endregion // Public Methods
    }
} // RSG.SceneXml
