/*
 * Checks one object's place in the LOD hierarchy and collects every rule it breaks rather than
 * stopping at the first. A MILO in a map scene that shares its LOD parent fails at once. Otherwise
 * any object with a LOD parent or children must sit at the root of its container or scene and be
 * an entity, a MILO or a container LOD ref. Plain objects and container LOD refs then go through
 * further checks on export flags, child types, LOD levels, priority and the low-priority flag, and
 * each failed check clears isValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RSG.Base.Configuration;
using RSG.SceneXml;
using MapExportValidation.Validation;
using RSG.Pipeline.Content;

namespace MapExportValidation.Validator
{
    class LODHierarchy : IObjectDefValidator
    {
        /// <summary>
        /// Makes sure the LOD hierarchy is correctly setup
        /// </summary>
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            // Starts true and is only ever cleared, so every later check still runs and reports
            // its own error.
            bool isValid = true;

            TargetObjectDef lodParent;
            string message;

            // Check if this is a maps scene and that this object is in the LOD
            // hierarchy and it has more than 1 child.  This checks that given an
            // object (the MILO) can not share LOD parents with any other object
            // (another MILO or object).
            if (scene.SceneType == RSG.SceneXml.SceneType.Map)
            {
                if (obj.IsMilo() || obj.IsMiloTri())
                {
                    if (obj.HasLODParent())
                    {
                        lodParent = obj.LOD.Parent;
                        // The parent's child list includes this MILO, so any count above one means
                        // it has a sibling.
                        if (lodParent.LOD.Children.Length > 1)
                        {
                            message = String.Format("The MILO '{0}' must be the only child of its LOD parent '{1}'.  There is no runtime support for MILO LOD siblings.", obj.Name, lodParent.Name);
                            AddError(obj, message);
                            // Returns before the remaining checks, so no other errors are reported
                            // for this MILO.
                            return false;
                        }
                    }
                }
            }

            if ( obj.HasLODParent() || obj.HasLODChildren() )
            {
                // A null parent means the object is already at the scene root.
                if (null != obj.Parent && !obj.Parent.IsContainer())
                {
                    AddError(obj, String.Format("Object {0} is part of a LOD hierarchy but isn't at the root of the container/scene.  To be exported correctly this object needs to be unlinked from its parent and placed at the root of the container/scene.", obj.Name));
                    isValid = false;
                }

                // Container LOD ref objects pass this check even though they are not entities.
                if (!obj.IsEntity() && !obj.IsMilo() && !obj.IsContainerLODRefObject())
                {
                    AddError(obj, String.Format("Object {0} is part of a LOD hierarchy but is neither a valid entity, a milo nor a container LOD ref object.  This object needs to be removed from the LOD hierarchy.", obj.Name));
                    isValid = false;
                }
            }
                        
            // Everything below applies only to plain objects and container LOD ref objects; for
            // the others, the errors above decide the result.
            if (!obj.IsObject() && !obj.IsContainerLODRefObject())
                return isValid;

            // A LOD child that the SceneXML does not define is a null entry, which none of the
            // checks below can look at.
            if (obj.LOD.Children.Contains(null))
            {
                AddError(obj, "Object is supposed to have LOD child which is not defined in SceneXML. Check whether the objects share the container.");
                return false;
            }
            
            if (obj.HasLODChildren())
            {
                // For plain objects, each non-exported LOD child gets its own error, raised on the
                // child.
                if (!obj.IsContainerLODRefObject())
                {
                    foreach (TargetObjectDef childObject in obj.LOD.Children)
                    {
                        if (childObject.DontExport())
                        {
                            AddError(childObject, String.Format("Object {0} has LOD parent ({1}) but is set to not export.  This is invalid.", childObject.Name, obj.Name));
                            isValid = false;
                        }
                    }
                }
                else
                {
                    // A container LOD ref instead gets one error on itself, listing the names of
                    // every non-exported child joined by commas.
                    string[] dontExportChildLodObjs = obj.LOD.Children.Where((childObject) => { return childObject.DontExport(); }).Select((childObject) => { return childObject.Name; }).ToArray();
                    if (dontExportChildLodObjs.Length > 0)
                    {
                        message = String.Format("LOD Container Ref object {0} has LOD children ({1}) that are set to not export.  This is invalid.", obj.Name, String.Join(",", dontExportChildLodObjs));
                        AddError(obj, message);
                        isValid = false;
                    }
                }
            }

            // A LOD parent that will not be exported invalidates the child, whatever the child's
            // own flags.
            if (obj.HasLODParent())
            {
                if (obj.LOD.Parent.DontExport())
                {
                    AddError(obj, String.Format("Object {0} has LOD parent ({1}) that is set to not export.  This is invalid.", obj.Name, obj.LOD.Parent.Name));
                    isValid = false;
                }
            }

            if (obj.HasLODChildren())
            {
                foreach (TargetObjectDef lodChild in obj.LOD.Children)
                {
                    // Each child must be an entity or a MILO, and the error is raised on the
                    // child.
                    if (!lodChild.IsEntity() && !lodChild.IsMilo())
                    {
                        AddError(lodChild, String.Format("Object {0} has a LOD parent ({1}) but is not a Gta Object.  This is invalid.", lodChild.Name, obj.Name));
                        isValid = false;
                    }
                }
            }

            if (obj.HasLODChildren())
            {
                // Only entity children are collected, and the set keeps each distinct level once.
                // Three HD children give a count of one and pass, while any child at another level
                // raises the count to two.
                SortedSet<ObjectDef.LodLevel> childLodLevels = new SortedSet<ObjectDef.LodLevel>();

                foreach (TargetObjectDef lodChild in obj.LOD.Children.Where((TargetObjectDef lodChild) => { return (lodChild.IsEntity()); }))
                {
                    childLodLevels.Add(lodChild.LODLevel);
                }

                // The message shows this object's own level beside the distinct child levels,
                // though only the children's levels are compared.
                if (childLodLevels.Count > 1)
                {
                    AddError(obj, String.Format("Object {0} has a LOD level of '{1}' and LOD children with different LOD levels ('{2}').", obj.Name, obj.LODLevel.ToString(), String.Join(",", childLodLevels)));
                    isValid = false;
                }
            }

            if (obj.HasLODChildren() || obj.HasLODParent())
            {
                // The priority attribute falls back to its default when unset. Any value above
                // zero fails for an object with a LOD parent or children.
                int priority = obj.GetAttribute(AttrNames.OBJ_PRIORITY, AttrDefaults.OBJ_PRIORITY);

                if (priority > 0)
                {
                    message = String.Format("The object '{0}' is part of a LOD hierarchy but also has a priority greater than 0 (it's set to {1}).  The priority must be 0 for objects in the LOD hierarchy.", obj.Name, priority);
                    AddError(obj, message);
                    isValid = false;
                }
            }

            if (obj.HasLODChildren())
            {
                List<TargetObjectDef> lowPriObjs = new List<TargetObjectDef>();
                bool lowPriority;

                foreach (TargetObjectDef childObjDef in obj.LOD.Children)
                {
                    lowPriority = childObjDef.GetAttribute(AttrNames.OBJ_LOW_PRIORITY, AttrDefaults.OBJ_LOW_PRIORITY);

                    if (lowPriority)
                    {
                        lowPriObjs.Add(childObjDef);
                    }
                }

                // Either no child or every child may carry the flag. With three children, one
                // flagged child gives 1 against 3 and fails, while none or all three pass.
                if (lowPriObjs.Count > 0 && lowPriObjs.Count != obj.LOD.Children.Length)
                {
                    AddError(obj, String.Format("Object {0} has LOD children with a mixture of 'Low Priorty' flag settings.  All LOD children should have the same 'Low Priority' flag setting.  The following children have the 'Low Priority' flag set '{1}'", obj.Name, String.Join(", ", lowPriObjs.Select(lowPriChild => { return lowPriChild.Name; }).ToArray())));
                    isValid = false;
                }
            }

            return isValid;
        }

        public LODHierarchy()
        {
        }
    }
}
