// Stand-in for the maker's ITYP and IMAP serialisers of the project namespace that
// MapExportIDEIPL names: XML archetype and entity data computed from the scenes' objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RSG.Base.Configuration;
using RSG.SceneXml.MapExport.AssetCombine;
using RSG.SceneXml.MapExport.Project.GTA5_NG.Collections;

namespace RSG.SceneXml.MapExport.Project.GTA5_NG.Collections
{
    /// <summary>
    /// The archetypes (object definitions) of one ITYP file.
    /// </summary>
    public class ITYPContainer
    {
        public String Name { get; private set; }
        public List<TargetObjectDef> Archetypes { get; private set; }
        public int ArchetypeCount { get { return this.Archetypes.Count; } }

        public ITYPContainer(String name)
        {
            this.Name = name;
            this.Archetypes = new List<TargetObjectDef>();
        }
    }
} // RSG.SceneXml.MapExport.Project.GTA5_NG.Collections

namespace RSG.SceneXml.MapExport.Project.GTA5_NG
{
    /// <summary>
    /// The ITYP container name of each interior archetype, filled by the ITYP serialiser and read
    /// by the IMAP serialiser.
    /// </summary>
    public class InteriorContainerNameMap : Dictionary<String, String>
    {
        public InteriorContainerNameMap() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    /// <summary>
    /// Writes the scenes' object definitions as archetypes; those of a non-default IPL group go
    /// to the streamed container, written beside the main file as (name)_stream.ityp.
    /// </summary>
    public class SceneSerialiserITYP
    {
        #region Properties
        public ITYPContainer Container { get; private set; }
        public ITYPContainer StreamedContainer { get; private set; }
        #endregion // Properties

        #region Member Data
        private readonly Scene[] m_Scenes;
        private readonly bool m_PerIsland;
        private readonly AssetFile m_AssetCombine;
        private readonly InteriorContainerNameMap m_NameMap;
        private readonly IDictionary<String, IEnumerable<ArchetypeLite>> m_IslandArchetypes;
        private readonly List<String> m_Written = new List<String>();
        #endregion // Member Data

        #region Constructor(s)
        public SceneSerialiserITYP(IBranch branch, Scene[] scenes, bool perIsland, AssetFile assetCombine,
            InteriorContainerNameMap nameMap, String dlcPrefix, IDictionary<String, IEnumerable<ArchetypeLite>> islandArchetypes)
        {
            this.m_Scenes = scenes;
            this.m_PerIsland = perIsland;
            this.m_AssetCombine = assetCombine;
            this.m_NameMap = nameMap;
            this.m_IslandArchetypes = islandArchetypes;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Sorts the archetypes into the containers, records interior container names and, per
        /// island, the archetype names of each scene.
        /// </summary>
        public void Process(String filename)
        {
            String name = Path.GetFileNameWithoutExtension(filename);
            this.Container = new ITYPContainer(name);
            this.StreamedContainer = new ITYPContainer(name + "_stream");
            foreach (TargetObjectDef obj in MapObjects.Definitions(this.m_Scenes))
            {
                ITYPContainer container = (null == MapObjects.Group(obj)) ? this.Container : this.StreamedContainer;
                container.Archetypes.Add(obj);
                if (obj.IsMilo())
                    this.m_NameMap[obj.Name] = container.Name;
            }
            if (this.m_PerIsland)
            {
                foreach (Scene scene in this.m_Scenes)
                {
                    this.m_IslandArchetypes[Path.GetFileNameWithoutExtension(scene.Filename)] =
                        MapObjects.Definitions(new Scene[] { scene }).Select(o => new ArchetypeLite(o.Name)).ToList();
                }
            }
        }

        public void Serialise(String filename)
        {
            this.Write(this.Container, filename);
            if (this.StreamedContainer.ArchetypeCount > 0)
                this.Write(this.StreamedContainer, Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filename)), this.StreamedContainer.Name + ".ityp"));
        }

        public void WriteManifestData(XDocument manifest)
        {
            Manifest.Add(manifest, "ITYP", this.m_Written);
        }
        #endregion // Public Methods

        #region Private Methods
        private void Write(ITYPContainer container, String filename)
        {
            XElement ityp = new XElement("ityp", new XAttribute("name", container.Name), container.Archetypes.Select(o => new XElement("archetype",
                new XAttribute("name", o.Name), new XAttribute("lodDist", MapObjects.LODDistance(o)), new XAttribute("txd", MapObjects.TXD(o)),
                new XAttribute("bbMin", o.LocalBoundingBox.IsEmpty ? String.Empty : o.LocalBoundingBox.Min.ToString()),
                new XAttribute("bbMax", o.LocalBoundingBox.IsEmpty ? String.Empty : o.LocalBoundingBox.Max.ToString()),
                (null == this.m_AssetCombine) ? null : this.m_AssetCombine.GetCombinedName(o.Name) is String combined ? new XAttribute("assetCombine", combined) : null)));
            MapObjects.Write(filename, f => ityp.Save(f), (m, e) => new IMDSerialiserFatalError(m, e));
            this.m_Written.Add(Path.GetFullPath(filename));
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Writes the scenes' placed objects as entities; with a stream folder, those of a
    /// non-default IPL group go to (stream folder)/(group).imap.
    /// </summary>
    public class SceneSerialiserIMAP
    {
        #region Member Data
        private readonly Scene[] m_Scenes;
        private readonly ITYPContainer m_Container;
        private readonly ITYPContainer m_StreamedContainer;
        private readonly String m_StreamFolder;
        private readonly InteriorContainerNameMap m_NameMap;
        private readonly List<String> m_Written = new List<String>();
        private Dictionary<String, List<TargetObjectDef>> m_Files;
        #endregion // Member Data

        #region Constructor(s)
        public SceneSerialiserIMAP(IBranch branch, Scene[] scenes, ITYPContainer container, ITYPContainer streamedContainer,
            String streamFolder, String buildRoot, InteriorContainerNameMap nameMap)
        {
            this.m_Scenes = scenes;
            this.m_Container = container;
            this.m_StreamFolder = streamFolder;
            this.m_StreamedContainer = streamedContainer;
            this.m_NameMap = nameMap;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Sorts the entities into the files they go to.
        /// </summary>
        public void Process(String filename)
        {
            this.m_Files = new Dictionary<String, List<TargetObjectDef>>();
            this.m_Files[filename] = new List<TargetObjectDef>();
            foreach (TargetObjectDef obj in MapObjects.Entities(this.m_Scenes))
            {
                String group = MapObjects.Group(obj);
                String file = (null == group || String.IsNullOrEmpty(this.m_StreamFolder)) ? filename : Path.Combine(this.m_StreamFolder, group + ".imap");
                if (!this.m_Files.ContainsKey(file))
                    this.m_Files[file] = new List<TargetObjectDef>();
                this.m_Files[file].Add(obj);
            }
        }

        public void Serialise(String filename)
        {
            foreach (KeyValuePair<String, List<TargetObjectDef>> file in this.m_Files)
                this.Write(file.Key, file.Value);
        }

        public void WriteManifestData(XDocument manifest)
        {
            Manifest.Add(manifest, "IMAP", this.m_Written);
        }
        #endregion // Public Methods

        #region Internal Methods
        /// <summary>
        /// Writes the entities given as an IMAP file; a LOD parent index is the parent's place in
        /// the same file, -1 when it is not there.
        /// </summary>
        internal void Write(String filename, List<TargetObjectDef> entities)
        {
            XElement imap = new XElement("imap", entities.Select(o => new XElement("entity",
                new XAttribute("archetype", o.GetObjectName()), new XAttribute("position", o.NodeTransform.D.ToString()),
                new XAttribute("lodDist", MapObjects.LODDistance(o)), new XAttribute("parentIndex", entities.IndexOf(o.LOD.Parent)),
                new XAttribute("lodLevel", o.LODLevel), this.ContainerOf(o) is String ityp ? new XAttribute("ityp", ityp) : null)));
            MapObjects.Write(filename, f => imap.Save(f), (m, e) => new IMDSerialiserFatalError(m, e));
            this.m_Written.Add(Path.GetFullPath(filename));
        }

        /// <summary>
        /// The entities of one scene.
        /// </summary>
        internal List<TargetObjectDef> EntitiesOf(Scene scene)
        {
            return (this.m_Files.Values.SelectMany(e => e).Where(o => o.MyScene == scene).ToList());
        }
        #endregion // Internal Methods

        #region Private Methods
        /// <summary>
        /// The ITYP container holding the entity's archetype: interiors by the name map, others
        /// by the containers given; null when none does.
        /// </summary>
        private String ContainerOf(TargetObjectDef obj)
        {
            String name = obj.GetObjectName();
            if (obj.IsMiloTri())
                return (this.m_NameMap.TryGetValue(name, out String interior) ? interior : null);
            foreach (ITYPContainer container in new ITYPContainer[] { this.m_Container, this.m_StreamedContainer })
            {
                if (null != container && container.Archetypes.Any(a => 0 == String.Compare(a.Name, name, true)))
                    return (container.Name);
            }
            return (null);
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Adds the files that a serialiser wrote to the manifest's ManifestData element.
    /// </summary>
    internal static class Manifest
    {
        public static void Add(XDocument manifest, String type, IEnumerable<String> files)
        {
            foreach (String file in files)
                manifest.Root.Add(new XElement("File", new XAttribute("type", type), new XAttribute("path", file)));
        }
    }
} // RSG.SceneXml.MapExport.Project.GTA5_NG
