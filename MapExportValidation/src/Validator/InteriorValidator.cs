/*
 * Runs interior checks on milo objects and, in data map scenes, on milo instances.
 * ValidateInteriorGroups requires every member of an interior group to be a room child or an
 * object attached to a portal, resolving group and portal members from stored GUID parameters.
 * ValidateInteriorStreamingExtents compares the interior's physical bounds with its streaming
 * extents, taken from an override box child or else from a cube sized by the LOD distance around
 * the node position. If either check fails, Validate returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RSG.Base.Configuration;
using RSG.Base.Math;
using RSG.SceneXml;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Interior specific validation.
    /// </summary>
    internal class InteriorValidator : Validation.IObjectDefValidator
    {
        public override bool Validate(IBranch branch, TargetObjectDef objectDef, Scene scene, Validation.ValidatorOptions options)
        {
            bool valid = true;

            // Both checks run even if the first fails, so one object can gather errors from each.
            if (objectDef.IsMilo() && !ValidateInteriorGroups(objectDef))
            {
                valid = false;
            }

            if (SceneType.DataMap == scene.SceneType)
            {
                if (objectDef.IsMilo() || objectDef.IsMiloTri())
                {
                    if (!ValidateInteriorStreamingExtents(objectDef))
                    {
                        valid = false;
                    }
                }
            }

            return valid;
        }

        #region Private Functions
        private bool ValidateInteriorGroups(TargetObjectDef objectDef)
        {
            // Only direct children of the milo are searched for portals, rooms and groups, and
            // only direct children of each room count as room contents.
            TargetObjectDef[] portalObjects = objectDef.Children.Where(obj => obj.IsMloPortal()).ToArray();
            TargetObjectDef[] attachedObjects = portalObjects.SelectMany(obj => GetPortalObjects(obj)).ToArray();

            TargetObjectDef[] roomObjects = objectDef.Children.Where(obj => obj.IsMloRoom()).ToArray();
            TargetObjectDef[] roomChildren = roomObjects.SelectMany(obj => obj.Children).ToArray();

            TargetObjectDef[] interiorGroupObjects = objectDef.Children.Where(obj => obj.IsInteriorGroup()).ToArray();
            foreach (TargetObjectDef interiorGroupObject in interiorGroupObjects)
            {
                TargetObjectDef[] objects = GetInteriorGroupObjects(interiorGroupObject);
                foreach (TargetObjectDef obj in objects)
                {
                    // The check stops at the first stray object, so at most one error is reported
                    // per interior even when several group members are misplaced.
                    if ((!attachedObjects.Contains(obj)) && (!roomChildren.Contains(obj)))
                    {
                        string error = String.Format("Object '{0}' is in interior group '{1}' but is neither in a room nor attached to a portal", obj.Name, interiorGroupObject.Name);
                        AddError(obj, error);
                        return false;
                    }
                }
            }

            return true;
        }

        private bool ValidateInteriorStreamingExtents(TargetObjectDef objectDef)
        {
            BoundingBox3f interiorEntityExtents = GetInteriorEntityExtents(objectDef);
            // An interior whose bounds or streaming extents can't be worked out gets a warning and
            // passes rather than failing.
            if (interiorEntityExtents.IsEmpty)
            {
                string warning = String.Format("Unable to determine entity extents of '{0}'", objectDef.Name);
                AddWarning(objectDef, warning);
                return true;
            }

            BoundingBox3f interiorStreamingExtents = GetInteriorStreamingExtents(objectDef);
            if (interiorStreamingExtents.IsEmpty)
            {
                string warning = String.Format("Unable to determine streaming extents of '{0}'", objectDef.Name);
                AddWarning(objectDef, warning);
                return true;
            }

            // Containment is tested on the two corners of the entity box, which suffices for
            // axis-aligned boxes. A pass also logs an info message.
            if (!interiorStreamingExtents.Contains(interiorEntityExtents.Min) || !interiorStreamingExtents.Contains(interiorEntityExtents.Max))
            {
                string error = String.Format("The streaming extents for '{0}' don't encompass the physical extents.  You need to increase the LOD distance or use an RS Streaming Extents Override.  Entity exents [{1}, {2} ,{3} ], [{4}, {5}, {6}].  Streaming exents [{7}, {8} ,{9} ], [{10}, {11}, {12}].  See {13} for more information.",
                    objectDef.Name, interiorEntityExtents.Min.X.ToString("0.000"), interiorEntityExtents.Min.Y.ToString("0.000"), interiorEntityExtents.Min.Z.ToString("0.000"), interiorEntityExtents.Max.X.ToString("0.000"), interiorEntityExtents.Max.Y.ToString("0.000"), interiorEntityExtents.Max.Z.ToString("0.000"), interiorStreamingExtents.Min.X.ToString("0.000"), interiorStreamingExtents.Min.Y.ToString("0.000"), interiorStreamingExtents.Min.Z.ToString("0.000"), interiorStreamingExtents.Max.X.ToString("0.000"), interiorStreamingExtents.Max.Y.ToString("0.000"), interiorStreamingExtents.Max.Z.ToString("0.000"), interiorStreamingExtentsUrl_);
                AddError(objectDef, error);
                return false;
            }

            string info = String.Format("The streaming extents for interior '{0}' are valid.", objectDef.Name);
            AddInfo(objectDef, info);

            return true;
        }

        private static BoundingBox3f GetInteriorEntityExtents(TargetObjectDef objectDef)
        {
            BoundingBox3f interiorBoundingBox = new BoundingBox3f();
            // For an instance, the referenced definition's local box is moved into place by the
            // instance's node transform, transposed first. With no reference or no local box, the
            // box stays empty, which the caller turns into a warning.
            if (objectDef.IsMiloTri())
            {
                if ((objectDef.RefObject != null) && (objectDef.RefObject.LocalBoundingBox != null))
                {
                    Matrix34f nodeTransform = objectDef.NodeTransform.Transpose();
                    interiorBoundingBox = nodeTransform * objectDef.RefObject.LocalBoundingBox;
                }
            }
            else if (objectDef.IsMilo())
            {
                GetEntityExtentsRecursive(objectDef, interiorBoundingBox);
            }

            return interiorBoundingBox;
        }

        /// <summary>
        /// Expands the box it is given, so the caller's box ends up as the union of the world boxes
        /// of the object and all its descendants.
        /// </summary>
        private static void GetEntityExtentsRecursive(TargetObjectDef objectDef, BoundingBox3f boundingBox)
        {
            if (objectDef.WorldBoundingBox != null)
            {
                boundingBox.Expand(objectDef.WorldBoundingBox);
            }

            foreach (TargetObjectDef child in objectDef.Children)
            {
                GetEntityExtentsRecursive(child, boundingBox);
            }
        }

        private static BoundingBox3f GetInteriorStreamingExtents(TargetObjectDef objectDef)
        {
            BoundingBox3f boundingBox = new BoundingBox3f();

            // Is there a streaming extent?
            if (!GetInteriorStreamingExtentsOverride(objectDef, boundingBox))
            {
                // Without an override, the extents are a cube centred on the node's translation
                // with half-size equal to the LOD distance: position (100,200,10) and distance 50
                // give (50,150,-40) to (150,250,60).
                float interiorLODDistance = GetInteriorLODDistance(objectDef);

                Vector3f interiorPosition = new Vector3f();
                interiorPosition.X = objectDef.NodeTransform.D.X - interiorLODDistance;
                interiorPosition.Y = objectDef.NodeTransform.D.Y - interiorLODDistance;
                interiorPosition.Z = objectDef.NodeTransform.D.Z - interiorLODDistance;

                Vector3f extents = new Vector3f();
                extents.X = objectDef.NodeTransform.D.X + interiorLODDistance;
                extents.Y = objectDef.NodeTransform.D.Y + interiorLODDistance;
                extents.Z = objectDef.NodeTransform.D.Z + interiorLODDistance;

                boundingBox = new BoundingBox3f(interiorPosition, extents);
            }

            return boundingBox;
        }

        private static bool GetInteriorStreamingExtentsOverride(TargetObjectDef objectDef, BoundingBox3f boundingBox)
        {
            bool bStreamingExtentDefined = false;
            // Only the first direct child that is an override box is used; any further override
            // boxes are ignored.
            TargetObjectDef overideObject = objectDef.Children.FirstOrDefault<TargetObjectDef>(child => child.IsStreamingExtentsOverrideBox());
            if (overideObject != null)
            {
                boundingBox.Expand(overideObject.WorldBoundingBox);
                bStreamingExtentDefined = true;
            }

            return bStreamingExtentDefined;
        }

        private static float GetInteriorLODDistance(TargetObjectDef objectDef)
        {
            float lodDistance = 0.0f;

            // A milo uses its own detail attribute. An instance uses its per-instance LOD distance
            // when that flag is set. Otherwise it uses the detail of the milo found by the
            // referenced object's name in that object's scene, falling back to the default detail
            // if none is found. Any other object type gets 0.
            if (objectDef.IsMilo())
            {
                lodDistance = objectDef.GetAttribute<float>(AttrNames.MILO_DETAIL, AttrDefaults.MILO_DETAIL);
            }
            else if (objectDef.IsMiloTri())
            {
                bool hasLODDistance = objectDef.GetAttribute<bool>(AttrNames.OBJ_INSTANCE_LOD_DISTANCE, AttrDefaults.OBJ_INSTANCE_LOD_DISTANCE);
                if (hasLODDistance)
                {
                    lodDistance = objectDef.GetAttribute<float>(AttrNames.OBJ_LOD_DISTANCE, AttrDefaults.OBJ_LOD_DISTANCE);
                }
                else
                {
                    lodDistance = AttrDefaults.MILO_DETAIL;

                    if (objectDef.RefObject != null)
                    {
                        string miloName = objectDef.RefObject.GetObjectName();
                        TargetObjectDef miloObjectDef = objectDef.RefObject.MyScene.FindObject(miloName);
                        if (miloObjectDef != null)
                        {
                            lodDistance = miloObjectDef.GetAttribute<float>(AttrNames.MILO_DETAIL, AttrDefaults.MILO_DETAIL);
                        }
                    }
                }
            }

            return lodDistance;
        }

        private static TargetObjectDef[] GetInteriorGroupObjects(TargetObjectDef interiorGroupObject)
        {
            Object[] interiorGroupObjects = interiorGroupObject.GetParameter<Object[]>(ParamNames.INTERIOR_GROUP_OBJECTS, ParamDefaults.INTERIOR_GROUP_OBJECTS);
            List<TargetObjectDef> objectDefs = new List<TargetObjectDef>();

            // Only GUID entries are resolved, and GUIDs that match no object in the group's scene
            // are dropped silently, so they are never checked.
            foreach (Guid groupObject in interiorGroupObjects.OfType<Guid>())
            {
                TargetObjectDef objectDef = interiorGroupObject.MyScene.FindObject(groupObject, false);
                if (objectDef != null)
                {
                    objectDefs.Add(objectDef);
                }
            }

            return objectDefs.ToArray();
        }

        private static TargetObjectDef[] GetPortalObjects(TargetObjectDef portalObject)
        {
            Object[] attachedObjects = portalObject.GetParameter<Object[]>(ParamNames.MLOPORTAL_ATTACHED_OBJECTS, ParamDefaults.MLOPORTAL_ATTACHED_OBJECTS);
            List<TargetObjectDef> objectDefs = new List<TargetObjectDef>();

            // Unresolved attached GUIDs are dropped here too, so a group member linked only
            // through such a GUID is reported as stray.
            foreach (Guid attchedObject in attachedObjects.OfType<Guid>())
            {
                TargetObjectDef objectDef = portalObject.MyScene.FindObject(attchedObject, false);
                if (objectDef != null)
                {
                    objectDefs.Add(objectDef);
                }
            }

            return objectDefs.ToArray();
        }
        #endregion // Private Functions

        private static readonly String interiorStreamingExtentsUrl_ = "https://wiki.example/index.php/Map_Export_Errors#IMAP_Streaming_Extents:_Interiors"; 
    }
}
