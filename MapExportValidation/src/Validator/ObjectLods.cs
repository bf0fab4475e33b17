/*
 * Reports LOD distance problems for the objects in a scene, and skips interior and interior-prop
 * scenes entirely. A first depth-first walk wraps each object in an Entity, linked to its LOD
 * parent if it has one. It warns when the object's world bounding box does not fit inside the
 * streaming extents that come from its LOD distance. A second walk covers only real objects. It
 * resolves each effective LOD distance from scene overrides, ref sources and parent child-distance
 * overrides, then checks it against the parent's distance, the cap for LOD-level objects, and
 * agreement among an SLOD1's children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RSG.SceneXml;
using RSG.SceneXml.MapExport;
using RSG.Base.Configuration;
using RSG.Base.Logging;
using RSG.Base.Math;
using MapExportValidation.Validation;
using RSG.Pipeline.Content;
using RSG.SceneXml.MapExport.Framework;
using System.IO;
using Util = RSG.SceneXml.MapExport.Util;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Checks that each LOD child entity has a sufficiently large LOD
    /// distance to supports its streaming extents.
    /// </summary>
    internal class ObjectLods : ISceneValidator
    {
        #region Private Constants
        /// <summary>
        /// Upper bound, in metres, for the LOD distance of an object at the LOD level; anything
        /// above it is warned about.
        /// </summary>
        private static readonly float maxLODLevelLODDistance_ = 700.0f;
        #endregion // Private Constants

        public override bool Validate(IBranch branch, ContentTreeHelper treeHelper, Scene scene, ValidatorOptions options)
        {
            // Starts true and only ever changes to false, so one failing object makes the whole
            // scene fail while every other object is still checked.
            bool result = true;

            switch (scene.SceneType)
            {
                case SceneType.InteriorProps:
                case SceneType.Interior:
                    {
                        Log.Log__MessageCtx(Path.GetFileNameWithoutExtension(scene.Filename), "Skipping Scene LOD validation for props/interior scene.");
                        return true;
                    }
            }
            
            Dictionary<String, Dictionary<String, TargetObjectDef>> refObjMap = new Dictionary<String, Dictionary<String, TargetObjectDef>>();
            foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (!obj.IsObject())
                    continue;
                
                Entity linkHDObj = null;
                if (obj.HasLODParent())
                {
                    // Only the parent is wrapped here, and it is given no parent link of its own,
                    // so the chain is one level deep.
                    linkHDObj = new Entity(obj.LOD.Parent, linkHDObj);
                }

                Entity entity = new Entity(obj, linkHDObj);

                // For internal refs, the distance shown in the messages is the object's own LOD
                // distance attribute when its ref target is found in the same scene, and -1 when
                // it is not.
                float lodDistance = entity.LODDistance;
                if (entity.Object.IsInternalRef() || entity.Object.IsRefInternalObject())
                {
                    TargetObjectDef refObject = entity.Object.MyScene.FindObject(entity.Object.RefName);
                    if (refObject != null)
                    {
                        lodDistance = entity.Object.GetAttribute(AttrNames.OBJ_LOD_DISTANCE, AttrDefaults.OBJ_LOD_DISTANCE);
                    }
                    else
                    {
                        lodDistance = -1.0f;
                    }
                }

                BoundingBox3f streamingExtents = entity.GetStreamingExtents();
                // Both corners of the world box must lie inside the streaming extents; for two
                // axis-aligned boxes, containing the min and max corners means containing the
                // whole box.
                bool isInStreamingExtents = 
                    streamingExtents.Contains(entity.WorldBoundingBox.Min, false) &&
                    streamingExtents.Contains(entity.WorldBoundingBox.Max, false);

                // Both branches warn; with a LOD parent the extents are centred on the parent's
                // pivot, so that message names the parent instead of giving the entity size.
                if (entity.Object.HasLODParent() && !isInStreamingExtents)
                {
                    String message = String.Format("[art] The LOD distance ({0:F2}m) for '{1}' [{2}] is not large enough; some or all of this entity's geometry exists outside its streaming extents.  This entity has a LOD parent ('{3}') so the game will use the parent's pivot as the centre of this entity's streaming extents.", lodDistance, entity.Object.Name, entity.Object.LODLevel, entity.Parent.Object.Name);
                    this.AddWarning(entity.Object, message);
                    result = false;
                }
                else if (!isInStreamingExtents)
                {
                    // Half the diagonal of the world box; e.g. a box from (0,0,0) to (6,8,0) gives
                    // half-extent (3,4,0) with magnitude 5 m.
                    double entitySize = ((entity.WorldBoundingBox.Max - entity.WorldBoundingBox.Min) / 2.0f).Magnitude();

                    String message = String.Format("[art] Entity {0} [{1}] streaming bound does not enclose its extents because its LOD distance is not large enough.  Entity LOD distance: {2:F2}m and entity size: {3:F2}m.",
                        entity.Object.Name,
                        entity.Object.LODLevel,
                        lodDistance,
                        entitySize);
                    this.AddWarning(entity.Object, message);
                    result = false;
                }

                if (obj.IsRefObject() || obj.IsRefInternalObject() || obj.IsXRef() || obj.IsInternalRef())
                {
                    if (obj.Attributes.ContainsKey(RSG.SceneXml.AttrNames.OBJ_INSTANCE_LOD_DISTANCE))
                    {
                        if (!String.IsNullOrEmpty(obj.RefFile) && !String.IsNullOrEmpty(obj.RefName))
                        {
                            string refFile = Path.GetFileNameWithoutExtension(obj.RefFile);
                            if (!refObjMap.ContainsKey(refFile))
                            {
                                refObjMap.Add(refFile, new Dictionary<string, TargetObjectDef>());
                            }

                            if (!refObjMap[refFile].ContainsKey(obj.RefName))
                            {
                                refObjMap[refFile].Add(obj.RefName, obj);
                            }
                        }
                    }
                }
            }

            // Check normal objects
            foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (!obj.IsObject() || obj.IsInternalRef() || obj.IsRefInternalObject()) // These are "object" types but not real objects 
                    continue;

                // Starts from the scene override integrator. Ref and xref instances take the
                // source object's LOD distance instead, unless the instance has the
                // instance-LOD-distance flag set true or the source is not resolved.
                float lodDistance = Util.SceneOverrideIntegrator.Instance.GetObjectLODDistance(obj);
                if (obj.IsRefObject() || obj.IsXRef()) // Ref/Xref readjust lods
                {
                    bool overrideLODDistance = obj.GetAttribute<bool>(AttrNames.OBJ_INSTANCE_LOD_DISTANCE, AttrDefaults.OBJ_INSTANCE_LOD_DISTANCE);
                    if (!overrideLODDistance && obj.RefObject != null)
                    {
                        lodDistance = obj.RefObject.GetAttribute<float>(AttrNames.OBJ_LOD_DISTANCE, AttrDefaults.OBJ_LOD_DISTANCE);
                    }
                }

                // Check parent lods
                float parentDistance = 0.0f;
                TargetObjectDef parentDef = null;
                if (obj.LOD != null && obj.LOD.Parent != null)
                {
                    parentDef = obj.LOD.Parent;

                    if (parentDef.IsContainerLODRefObject())
                    {
                        // A container LOD ref parent stands for an SLOD2 in another container, so
                        // the real definition is looked up to read its distances. If it cannot be
                        // found, the object is reported and continue skips the rest of its checks,
                        // as there is no parent to compare against.
                        TargetObjectDef intercontainerDef = InterContainerLODManager.Instance.GetSourceSLOD2ObjectDef(parentDef);
                        if (intercontainerDef == null)
                        {
                            String message = String.Format("This object is linked to an invalid SLOD2 object '{0}'.  Has the SLOD2 object been deleted or renamed?", 
                                parentDef.RefName);
                            AddError(obj, message);
                            result = false;
                            continue;
                        }
                        parentDef = intercontainerDef;
                    }

                    if (parentDef != null)
                    {
                        parentDistance = Util.SceneOverrideIntegrator.Instance.GetObjectLODDistance(parentDef);
                        float overrideParentChildLOD = Util.SceneOverrideIntegrator.Instance.GetObjectChildLODDistance(parentDef);
                        // A positive child LOD distance on the parent replaces the child's own
                        // distance for the comparison below; e.g. a parent child-distance of 150
                        // replaces a child distance of 300.
                        if (overrideParentChildLOD > 0)
                        {
                            lodDistance = overrideParentChildLOD;
                        }
                    }
                }
                // A parent distance of 0 means no parent distance was resolved, so the comparison
                // is skipped; e.g. parent 200 with child 250 is an error, while child 200 passes.
                if (parentDistance > 0.0f && lodDistance > parentDistance)
                {
                    String message = String.Format("Object cannot have a greater LOD distance ({0}) than its parent '{1}'({2})", lodDistance, parentDef.Name, parentDistance);
                    AddError(obj, message);
                    result = false;
                }

                // A LOD-level object must have a resolved LOD parent, and its distance may not
                // exceed the 700 m cap.
                if (obj.LODLevel == ObjectDef.LodLevel.LOD)
                {
                    if (parentDef == null)
                    {
                        AddWarning(obj, "LOD object doesn't have an SLOD parent");
                        result = false;
                    }

                    if (lodDistance > maxLODLevelLODDistance_)
                    {
                        AddWarning(obj, String.Format("LOD object has a LOD distance greater than {0}", maxLODLevelLODDistance_));
                        result = false;
                    }

                }
                else if (obj.LODLevel == ObjectDef.LodLevel.SLOD1 && obj.LOD != null && obj.LOD.Children.Length > 0)
                {
                    float childLODDistance = obj.GetAttribute<float>(AttrNames.OBJ_CHILD_LOD_DISTANCE, AttrDefaults.OBJ_CHILD_LOD_DISTANCE);
                    // Children are only compared when the SLOD1 has no positive child LOD distance
                    // of its own; the negated greater-than test also treats zero and negative
                    // values as unset.
                    if (!(childLODDistance > 0))
                    {
                        // The sorted set drops repeats, so more than one entry means at least two
                        // distinct distances; e.g. children at 100, 100 and 150 give {100, 150}
                        // and an error listing "100, 150".
                        SortedSet<float> childLODDistances = new SortedSet<float>();
                        foreach (TargetObjectDef child in obj.LOD.Children.Where(c => null != c))
                        {
                            float distance = Util.SceneOverrideIntegrator.Instance.GetObjectLODDistance(child);
                            childLODDistances.Add(distance);
                        }
                        if (childLODDistances.Count > 1)
                        {
                            AddError(obj, String.Format("SLOD object has a variety of LOD distances set in its LOD children ({0})", String.Join(", ", childLODDistances)));
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
    }
}
