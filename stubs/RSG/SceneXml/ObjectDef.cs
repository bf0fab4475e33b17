// Stand-in for the maker's RSG.SceneXml object definitions: a scene object read from a scene
// file's <object> element, with its settings, hierarchy, LOD links and references.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RSG.Base.Math;
using RSG.ObjectLinks;

namespace RSG.SceneXml
{
    /// <summary>
    /// The enumerations shared by scene objects.
    /// </summary>
    public abstract class ObjectDef
    {
        #region Enumerations
        /// <summary>
        /// An entity's level in its LOD hierarchy.
        /// </summary>
        public enum LodLevel
        {
            Undefined,
            Custom,
            ORPHANHD,
            HD,
            LOD,
            SLOD1,
            SLOD2,
            SLOD3,
        }

        /// <summary>
        /// How an object is instanced.
        /// </summary>
        public enum InstanceType
        {
            None,
            XRef,
            RefObject,
            InternalRef,
            ContainerRef,
        }
        #endregion // Enumerations
    }

    /// <summary>
    /// An object's LOD parent and children; a child the scene does not hold is null.
    /// </summary>
    public class ObjectLOD
    {
        public TargetObjectDef Parent { get; internal set; }
        public TargetObjectDef[] Children { get; internal set; }
    }

    /// <summary>
    /// The objects that an object links to on one channel.
    /// </summary>
    public class SceneLink
    {
        public TargetObjectDef[] Children { get; internal set; }
    }

    /// <summary>
    /// A scene object.
    /// </summary>
    public class TargetObjectDef : ObjectDef
    {
        #region Constants
        private static readonly String[] OBJECT_CLASSES = { "object", "xref", "refobject", "internalref", "refinternalobject" };
        #endregion // Constants

        #region Properties
        public String Name { get; private set; }
        public String Class { get; private set; }
        public Guid Guid { get; private set; }
        public Guid Material { get; private set; }
        public int PolyCount { get; private set; }
        public Scene MyScene { get; private set; }
        public TargetObjectDef Parent { get; private set; }
        public TargetObjectDef[] Children { get; private set; }
        public ObjectLOD LOD { get; private set; }
        public TargetObjectDef SkeletonRoot { get; private set; }
        public Matrix34f NodeTransform { get; private set; }
        public Matrix34f ObjectTransform { get { return this.NodeTransform; } }
        public Vector3f NodeScale { get; private set; }
        public BoundingBox3f LocalBoundingBox { get; private set; }
        public BoundingBox3f WorldBoundingBox { get; private set; }
        public String RefFile { get; private set; }
        public String RefName { get; private set; }
        public Dictionary<String, Object> Attributes { get; private set; }
        public Dictionary<String, Object> Parameters { get; private set; }
        public Dictionary<String, Object> UserProperties { get; private set; }
        public Dictionary<LinkChannel, SceneLink> SceneLinks { get; private set; }

        /// <summary>
        /// The object that an instance stands for: internal refs and refs without a file in their
        /// own scene, other refs in the scene of the map node named like RefFile; null when it
        /// can't be found.
        /// </summary>
        public TargetObjectDef RefObject
        {
            get
            {
                if (String.IsNullOrEmpty(this.RefName))
                    return (null);
                if (this.IsInternalRef() || this.IsRefInternalObject() || String.IsNullOrEmpty(this.RefFile))
                    return (this.MyScene.FindObject(this.RefName));
                Scene refScene = this.MyScene.LoadReferencedScene(this.RefFile);
                return (null == refScene ? null : refScene.FindObject(this.RefName));
            }
        }

        /// <summary>
        /// The level follows the LOD hierarchy: ORPHANHD without parent and children, HD for a
        /// leaf with a parent, then LOD, SLOD1, SLOD2 and SLOD3 above.
        /// </summary>
        public LodLevel LODLevel
        {
            get
            {
                int height = this.LODHeight();
                if (0 == height)
                    return (this.HasLODParent() ? LodLevel.HD : LodLevel.ORPHANHD);
                return ((LodLevel)System.Math.Min((int)LodLevel.HD + height, (int)LodLevel.SLOD3));
            }
        }
        #endregion // Properties

        #region Member Data
        private readonly XElement m_Element;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Reads the object and its children; LOD, link and skeleton guids are resolved by
        /// ResolveLinks once the whole scene is read.
        /// </summary>
        internal TargetObjectDef(Scene scene, TargetObjectDef parent, XElement elem)
        {
            this.m_Element = elem;
            this.MyScene = scene;
            this.Parent = parent;
            this.Name = (String)elem.Attribute("name") ?? String.Empty;
            this.Class = (String)elem.Attribute("class") ?? String.Empty;
            this.Guid = ReadGuid(elem, "guid");
            this.Material = ReadGuid(elem, "material");
            this.PolyCount = (int?)elem.Attribute("polycount") ?? 0;
            this.RefFile = (String)elem.Attribute("reffile");
            this.RefName = (String)elem.Attribute("refname");
            float[] t = ReadFloats(elem, "transform");
            this.NodeTransform = (t.Length < 12) ? new Matrix34f() : new Matrix34f(new Vector3f(t[0], t[1], t[2]),
                new Vector3f(t[3], t[4], t[5]), new Vector3f(t[6], t[7], t[8]), new Vector3f(t[9], t[10], t[11]));
            float[] s = ReadFloats(elem, "scale");
            this.NodeScale = (s.Length < 3) ? new Vector3f(1, 1, 1) : new Vector3f(s[0], s[1], s[2]);
            this.LocalBoundingBox = ReadBox(elem, "localbbox");
            this.WorldBoundingBox = ReadBox(elem, "worldbbox");
            this.Attributes = elem.Elements("attribute").ToDictionary(a => (String)a.Attribute("name"), a => (Object)(String)a.Attribute("value"));
            this.UserProperties = elem.Elements("property").ToDictionary(a => (String)a.Attribute("name"), a => (Object)(String)a.Attribute("value"));
            this.Parameters = new Dictionary<String, Object>();
            foreach (XElement param in elem.Elements("parameter"))
            {
                String guids = (String)param.Attribute("guids");
                this.Parameters[(String)param.Attribute("name")] = (null == guids) ? (Object)(String)param.Attribute("value") :
                    guids.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(g => (Object)Guid.Parse(g)).ToArray();
            }
            this.Children = elem.Elements("object").Select(c => new TargetObjectDef(scene, this, c)).ToArray();
        }
        #endregion // Constructor(s)

        #region Value Methods
        /// <summary>
        /// An attribute converted to the type asked for; the default when it is absent.
        /// </summary>
        public T GetAttribute<T>(String name, T defaultValue)
        {
            return (Convert<T>(this.Attributes, name, defaultValue));
        }

        /// <summary>
        /// A parameter converted to the type asked for; the default when it is absent.
        /// </summary>
        public T GetParameter<T>(String name, T defaultValue)
        {
            return (Convert<T>(this.Parameters, name, defaultValue));
        }

        /// <summary>
        /// The archetype name: the referenced name for instances, else the object name.
        /// </summary>
        public String GetObjectName()
        {
            return (String.IsNullOrEmpty(this.RefName) ? this.Name : this.RefName);
        }

        public InstanceType GetInstanceType()
        {
            switch (this.Class.ToLower())
            {
                case "xref": return (InstanceType.XRef);
                case "refobject": return (InstanceType.RefObject);
                case "internalref":
                case "refinternalobject": return (InstanceType.InternalRef);
                case "containerlodref": return (InstanceType.ContainerRef);
                default: return (InstanceType.None);
            }
        }

        /// <summary>
        /// The effect names of the object's particle effect children.
        /// </summary>
        public IEnumerable<String> GetPtfxEffectTags()
        {
            return (this.Children.Where(c => c.IsClass("2dfx_particle_effect")).Select(c => c.GetAttribute(AttrNames.TWODFX_PARTICLE_TAG, String.Empty)));
        }

        public override String ToString()
        {
            return (this.Name);
        }
        #endregion // Value Methods

        #region Class Predicates
        public bool IsObject() { return (OBJECT_CLASSES.Contains(this.Class.ToLower())); }
        public bool IsXRef() { return (this.IsClass("xref")); }
        public bool IsRefObject() { return (this.IsClass("refobject")); }
        public bool IsInternalRef() { return (this.IsClass("internalref")); }
        public bool IsRefInternalObject() { return (this.IsClass("refinternalobject")); }
        public bool IsMilo() { return (this.IsClass("milo")); }
        public bool IsMiloTri() { return (this.IsClass("milotri")); }
        public bool IsMloPortal() { return (this.IsClass("mloportal")); }
        public bool IsMloRoom() { return (this.IsClass("mloroom")); }
        public bool IsInteriorGroup() { return (this.IsClass("interiorgroup")); }
        public bool IsContainer() { return (this.IsClass("container")); }
        public bool IsContainerLODRefObject() { return (this.IsClass("containerlodref")); }
        public bool IsMAXGroup() { return (this.IsClass("group")); }
        public bool IsCollision() { return (this.Class.StartsWith("col_", StringComparison.OrdinalIgnoreCase)); }
        public bool IsOcclusion() { return (this.IsClass("occlusion")); }
        public bool IsStreamingExtentsOverrideBox() { return (this.IsClass("streamingextentsoverridebox")); }
        public bool Is2dfx() { return (this.Class.StartsWith("2dfx_", StringComparison.OrdinalIgnoreCase)); }
        public bool Is2dfxRSLadder() { return (this.IsClass("2dfx_ladder")); }
        public bool Is2dfxExpression() { return (this.IsClass("2dfx_expression")); }
        public bool IsTimeCycleBox() { return (this.IsClass("2dfx_timecycle_box")); }
        public bool IsTimeCycleSphere() { return (this.IsClass("2dfx_timecycle_sphere")); }

        /// <summary>
        /// Objects and interior instances are placed as entities.
        /// </summary>
        public bool IsEntity() { return (this.IsObject() || this.IsMiloTri()); }
        #endregion // Class Predicates

        #region Setting Predicates
        public bool IsDynObject() { return (this.GetAttribute(AttrNames.OBJ_IS_DYNAMIC, AttrDefaults.OBJ_IS_DYNAMIC)); }
        public bool IsFragment() { return (this.GetAttribute(AttrNames.OBJ_IS_FRAGMENT, false)); }
        public bool IsTimeObject() { return (this.GetAttribute(AttrNames.OBJ_IS_TIME_OBJECT, false)); }
        public bool IsNewDLCObject() { return (this.GetAttribute(AttrNames.OBJ_NEW_DLC, false)); }
        public bool DontExport() { return (this.GetAttribute(AttrNames.OBJ_DONT_EXPORT, AttrDefaults.OBJ_DONT_EXPORT)); }
        public bool DontExportIDE() { return (this.GetAttribute(AttrNames.OBJ_DONT_EXPORT_IDE, false)); }
        public bool DontExportIPL() { return (this.GetAttribute(AttrNames.OBJ_DONT_EXPORT_IPL, false)); }

        /// <summary>
        /// Prop instances have their collision baked when they are scaled or flagged to.
        /// </summary>
        public bool WillHaveCollisionBaked()
        {
            bool scaled = (this.NodeScale.X != 1.0f || this.NodeScale.Y != 1.0f || this.NodeScale.Z != 1.0f);
            return ((this.IsRefObject() || this.IsXRef()) && (scaled || this.GetAttribute(AttrNames.OBJ_FORCE_BAKE_COLLISION, false)));
        }
        #endregion // Setting Predicates

        #region Hierarchy Predicates
        public bool HasParent() { return (null != this.Parent); }
        public bool HasLODParent() { return (null != this.LOD.Parent); }
        public bool HasLODChildren() { return (this.LOD.Children.Length > 0); }
        public bool HasCollision() { return (this.Children.Any(c => c.IsCollision())); }
        public bool HasDrawableLODChildren() { return (this.LOD.Children.Any(c => null != c && c.IsObject())); }

        public bool HasShadowMeshLink()
        {
            return (this.SceneLinks.ContainsKey(LinkChannel.ShadowMesh) && this.SceneLinks[LinkChannel.ShadowMesh].Children.Length > 0);
        }
        #endregion // Hierarchy Predicates

        #region Internal Methods
        /// <summary>
        /// Resolves the LOD, link and skeleton guids against the scene's objects.
        /// </summary>
        internal void ResolveLinks()
        {
            String lodChildren = (String)this.m_Element.Attribute("lodchildren") ?? String.Empty;
            this.LOD = new ObjectLOD()
            {
                Parent = this.MyScene.FindObject(ReadGuid(this.m_Element, "lodparent"), false),
                Children = lodChildren.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(g => this.MyScene.FindObject(Guid.Parse(g), false)).ToArray(),
            };
            this.SkeletonRoot = this.MyScene.FindObject(ReadGuid(this.m_Element, "skeletonroot"), false);
            this.SceneLinks = this.m_Element.Elements("link").ToDictionary(l => Enum.Parse<LinkChannel>((String)l.Attribute("channel"), true),
                l => new SceneLink() { Children = ((String)l.Attribute("children") ?? String.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(g => this.MyScene.FindObject(Guid.Parse(g), false)).Where(o => null != o).ToArray() });
        }
        #endregion // Internal Methods

        #region Private Methods
        private bool IsClass(String name)
        {
            return (0 == String.Compare(this.Class, name, true));
        }

        /// <summary>
        /// Height of the object above the lowest level of its LOD hierarchy.
        /// </summary>
        private int LODHeight()
        {
            TargetObjectDef[] children = this.LOD.Children.Where(c => null != c).ToArray();
            return (0 == children.Length ? 0 : 1 + children.Max(c => c.LODHeight()));
        }

        private static T Convert<T>(Dictionary<String, Object> values, String name, T defaultValue)
        {
            Object value;
            if (!values.TryGetValue(name, out value) || null == value)
                return (defaultValue);
            if (value is T)
                return ((T)value);
            return ((T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
        }

        private static Guid ReadGuid(XElement elem, String name)
        {
            String value = (String)elem.Attribute(name);
            return (String.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value));
        }

        private static float[] ReadFloats(XElement elem, String name)
        {
            String value = (String)elem.Attribute(name) ?? String.Empty;
            return (value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray());
        }

        private static BoundingBox3f ReadBox(XElement elem, String name)
        {
            float[] b = ReadFloats(elem, name);
            return (b.Length < 6 ? new BoundingBox3f() : new BoundingBox3f(new Vector3f(b[0], b[1], b[2]), new Vector3f(b[3], b[4], b[5])));
        }
        #endregion // Private Methods
    }
} // RSG.SceneXml
