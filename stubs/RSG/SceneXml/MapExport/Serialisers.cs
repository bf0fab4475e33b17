// Stand-in for the maker's RSG.SceneXml.MapExport serialisers: plain text and XML forms of the
// IDE, IPL and META data, computed from the scenes' objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RSG.Base.Configuration;
using RSG.SceneXml.MapExport.Util;

namespace RSG.SceneXml.MapExport
{
    #region Errors
    /// <summary>
    /// An IDE serialiser could not write its file.
    /// </summary>
    public class IDESerialiserFatalError : Exception
    {
        public IDESerialiserFatalError(String message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// An IPL serialiser could not write its file.
    /// </summary>
    public class IPLSerialiserFatalError : Exception
    {
        public IPLSerialiserFatalError(String message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// An ITYP, IMAP or META serialiser could not write its file.
    /// </summary>
    public class IMDSerialiserFatalError : Exception
    {
        public IMDSerialiserFatalError(String message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// A file that a serialiser needs can't be written.
    /// </summary>
    public class SerialiserNotReadableError : Exception
    {
        public SerialiserNotReadableError(String message) : base(message) { }
    }
    #endregion // Errors

    /// <summary>
    /// The name of an archetype written for an island (scene).
    /// </summary>
    public class ArchetypeLite
    {
        public String Name { get; private set; }

        public ArchetypeLite(String name)
        {
            this.Name = name;
        }
    }

    /// <summary>
    /// The objects that the serialisers write.
    /// </summary>
    internal static class MapObjects
    {
        /// <summary>
        /// Object definitions: objects and interiors that are not references, outside
        /// don't-export subtrees and not flagged don't-export-IDE.
        /// </summary>
        public static IEnumerable<TargetObjectDef> Definitions(IEnumerable<Scene> scenes)
        {
            return (Exported(scenes).Where(o => (o.IsObject() || o.IsMilo()) && o.GetInstanceType() == ObjectDef.InstanceType.None && !o.DontExportIDE()));
        }

        /// <summary>
        /// Placed objects: entities outside don't-export subtrees and not flagged
        /// don't-export-IPL.
        /// </summary>
        public static List<TargetObjectDef> Entities(IEnumerable<Scene> scenes)
        {
            return (Exported(scenes).Where(o => o.IsEntity() && !o.DontExportIPL()).ToList());
        }

        /// <summary>
        /// The object's IPL group in lower case; null for the default group.
        /// </summary>
        public static String Group(TargetObjectDef obj)
        {
            String group = obj.GetAttribute(AttrNames.OBJ_IPL_GROUP, AttrDefaults.OBJ_IPL_GROUP).ToLower();
            return ((String.IsNullOrEmpty(group) || group == AttrDefaults.OBJ_IPL_GROUP) ? null : group);
        }

        public static float LODDistance(TargetObjectDef obj)
        {
            return (SceneOverrideIntegrator.Instance.GetObjectLODDistance(obj));
        }

        public static String TXD(TargetObjectDef obj)
        {
            return (obj.GetAttribute(AttrNames.OBJ_TXD, AttrDefaults.OBJ_TXD));
        }

        /// <summary>
        /// Writes a file, turning a failure into the serialiser's own error.
        /// </summary>
        public static void Write(String filename, Action<String> write, Func<String, Exception, Exception> error)
        {
            try
            {
                String directory = Path.GetDirectoryName(Path.GetFullPath(filename));
                Directory.CreateDirectory(directory);
                write(filename);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw error(String.Format("Failed to write {0}: {1}", filename, ex.Message), ex);
            }
        }

        /// <summary>
        /// The "name, txd, lodDistance" lines of an objs section.
        /// </summary>
        public static String IDEText(IEnumerable<TargetObjectDef> definitions)
        {
            return ("objs\n" + String.Concat(definitions.Select(o => String.Format("{0}, {1}, {2}\n", o.Name, TXD(o), LODDistance(o)))) + "end\n");
        }

        /// <summary>
        /// The "name, x, y, z, lodIndex" lines of an inst section; lodIndex is the line of the LOD
        /// parent in the same section, -1 when it is not there.
        /// </summary>
        public static String IPLText(List<TargetObjectDef> entities)
        {
            return ("inst\n" + String.Concat(entities.Select(o => String.Format("{0}, {1}, {2}, {3}, {4}\n", o.GetObjectName(),
                o.NodeTransform.D.X, o.NodeTransform.D.Y, o.NodeTransform.D.Z, entities.IndexOf(o.LOD.Parent)))) + "end\n");
        }

        private static IEnumerable<TargetObjectDef> Exported(IEnumerable<Scene> scenes)
        {
            return (scenes.SelectMany(s => s.Walk(Scene.WalkMode.DepthFirst, o => o.DontExport())).Where(o => !o.DontExport()));
        }
    }

    /// <summary>
    /// Writes the object definitions of the scenes as an IDE file.
    /// </summary>
    public class SceneSerialiserIDE
    {
        private readonly Scene[] m_Scenes;

        public SceneSerialiserIDE(IBranch branch, Scene[] scenes)
        {
            this.m_Scenes = scenes;
        }

        public void Write(String filename)
        {
            MapObjects.Write(filename, f => File.WriteAllText(f, MapObjects.IDEText(MapObjects.Definitions(this.m_Scenes))),
                (m, e) => new IDESerialiserFatalError(m, e));
        }
    }

    /// <summary>
    /// Writes the object definitions of one scene as an IDE file.
    /// </summary>
    public class SceneSerialiserIDEObject
    {
        private readonly Scene m_Scene;

        public SceneSerialiserIDEObject(Scene scene)
        {
            this.m_Scene = scene;
        }

        public void Write(String filename)
        {
            MapObjects.Write(filename, f => File.WriteAllText(f, MapObjects.IDEText(MapObjects.Definitions(new Scene[] { this.m_Scene }))),
                (m, e) => new IDESerialiserFatalError(m, e));
        }
    }

    /// <summary>
    /// Writes each exported object's name with its attributes as XML.
    /// </summary>
    public class SceneSerialiserMETA
    {
        private readonly Scene[] m_Scenes;

        public SceneSerialiserMETA(IBranch branch, Scene[] scenes)
        {
            this.m_Scenes = scenes;
        }

        public void Write(String filename)
        {
            XElement meta = new XElement("meta", MapObjects.Definitions(this.m_Scenes).Select(o => new XElement("object",
                new XAttribute("name", o.Name), o.Attributes.Select(a => new XElement("attribute", new XAttribute("name", a.Key), new XAttribute("value", a.Value))))));
            MapObjects.Write(filename, f => meta.Save(f), (m, e) => new IMDSerialiserFatalError(m, e));
        }
    }

    /// <summary>
    /// Writes the placed objects of the scenes as an IPL file; unless single, objects of an IPL
    /// group go to (stream folder)/(group).ipl.
    /// </summary>
    public class SceneSerialiserIPL6
    {
        private readonly Scene[] m_Scenes;
        private readonly String m_StreamFolder;
        private readonly bool m_Single;

        public SceneSerialiserIPL6(IBranch branch, Scene[] scenes, String streamFolder, String buildRoot, bool single)
        {
            this.m_Scenes = scenes;
            this.m_StreamFolder = streamFolder;
            this.m_Single = single;
        }

        public void Write(String filename)
        {
            List<TargetObjectDef> entities = MapObjects.Entities(this.m_Scenes);
            bool stream = !this.m_Single && !String.IsNullOrEmpty(this.m_StreamFolder);
            List<TargetObjectDef> main = entities.Where(o => !stream || null == MapObjects.Group(o)).ToList();
            MapObjects.Write(filename, f => File.WriteAllText(f, MapObjects.IPLText(main)), (m, e) => new IPLSerialiserFatalError(m, e));
            foreach (IGrouping<String, TargetObjectDef> group in entities.Except(main).GroupBy(MapObjects.Group))
            {
                MapObjects.Write(Path.Combine(this.m_StreamFolder, group.Key + ".ipl"), f => File.WriteAllText(f, MapObjects.IPLText(group.ToList())),
                    (m, e) => new IPLSerialiserFatalError(m, e));
            }
        }
    }
} // RSG.SceneXml.MapExport

namespace RSG.SceneXml.MapExport.AssetCombine
{
    /// <summary>
    /// An asset combine file: asset elements naming the objects combined into them.
    /// </summary>
    public class AssetFile
    {
        private readonly Dictionary<String, String> m_CombinedName = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

        public AssetFile(IBranch branch, String filename)
        {
            foreach (XElement asset in XDocument.Load(filename).Root.DescendantsAndSelf("asset"))
            {
                foreach (XElement input in asset.Elements("input"))
                    this.m_CombinedName[(String)input.Attribute("name")] = (String)asset.Attribute("name");
            }
        }

        /// <summary>
        /// The combined asset that names the object; null when none does.
        /// </summary>
        public String GetCombinedName(String objectName)
        {
            String name;
            return (this.m_CombinedName.TryGetValue(objectName, out name) ? name : null);
        }
    }
} // RSG.SceneXml.MapExport.AssetCombine
