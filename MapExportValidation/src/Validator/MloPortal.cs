/*
 * Validates MLO portals and the dynamic objects inside MILOs in two passes over the scene. The
 * first pass reads each portal's mirror flags and mirror type, then reports every attribute that
 * is set but not allowed for that combination. The second pass gathers, for each MILO, the object
 * GUIDs attached to its direct child portals. It then flags each exported dynamic entity among the
 * MILO's direct children that no portal holds. Failures are collected so that all of them are
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;
using RSG.SceneXml.MapExport.Flags;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Checks the mirror settings of MLO portals and that the dynamic objects in a milo are linked to a portal
    /// </summary>
    class MloPortal : ISceneValidator
    {
        #region ISceneValidator Methods
        public override bool Validate(IBranch branch, ContentTreeHelper treeHelper, Scene scene, ValidatorOptions options)
        {
            bool isValid = true;

            foreach (TargetObjectDef objectDef in scene.Walk())
            {
                if (objectDef.IsMloPortal())
                {
                    int mirrorType = objectDef.GetAttribute(AttrNames.MLOPORTAL_MIRROR_TYPE, AttrDefaults.MLOPORTAL_MIRROR_TYPE);
                    // The stored integer is cast straight to the enum, and the None value is what
                    // the checks below treat as no mirror type.
                    MLOPortalMirrorType mirrorTypeEnum = (MLOPortalMirrorType)mirrorType;

                    bool mirrorCanSeeExteriorView = objectDef.GetAttribute(AttrNames.MLOPORTAL_MIRROR_CAN_SEE_EXTERIOR_VIEW, AttrDefaults.MLOPORTAL_MIRROR_CAN_SEE_EXTERIOR_VIEW);
                    bool mirrorPortalTraversable = objectDef.GetAttribute(AttrNames.MLOPORTAL_MIRROR_PORTAL_TRAVERSAL, AttrDefaults.MLOPORTAL_MIRROR_PORTAL_TRAVERSAL);

                    // A mirror that can see the exterior view must also be traversable.
                    if (mirrorCanSeeExteriorView && !mirrorPortalTraversable)
                    {
                        AddError(objectDef, String.Format("Object {0} has '{1}' set, but has not got '{2}' set, which has to be.", objectDef.Name, AttrNames.MLOPORTAL_MIRROR_CAN_SEE_EXTERIOR_VIEW, AttrNames.MLOPORTAL_MIRROR_PORTAL_TRAVERSAL));
                        isValid = false;
                    }

                    // The rules below apply only when neither the mirror nor the mirror floor
                    // attribute is set; otherwise only the exterior-view check above runs.
                    if (!objectDef.GetAttribute(AttrNames.MLOPORTAL_MIRROR, AttrDefaults.MLOPORTAL_MIRROR) && !objectDef.GetAttribute(AttrNames.MLOPORTAL_MIRROR_FLOOR, AttrDefaults.MLOPORTAL_MIRROR_FLOOR))
                    {
                        // Collects the name of every offending attribute.
                        List<string> falseAttributes = new List<string>();

                        // With no mirror type, the four mirror-related attributes must all be
                        // clear. For example, a portal with exterior view and traversal both set
                        // gets two errors.
                        if (mirrorTypeEnum == MLOPortalMirrorType.None)
                        {
                            if (mirrorCanSeeExteriorView)
                            {
                                falseAttributes.Add(AttrNames.MLOPORTAL_MIRROR_CAN_SEE_EXTERIOR_VIEW);
                            }

                            if (mirrorPortalTraversable)
                            {
                                falseAttributes.Add(AttrNames.MLOPORTAL_MIRROR_PORTAL_TRAVERSAL);
                            }

                            bool mirrorUsesDirectionalLight = objectDef.GetAttribute(AttrNames.MLOPORTAL_MIRROR_USES_DIRECTIONAL_LIGHT, AttrDefaults.MLOPORTAL_MIRROR_USES_DIRECTIONAL_LIGHT);

                            if (mirrorUsesDirectionalLight)
                            {
                                falseAttributes.Add(AttrNames.MLOPORTAL_MIRROR_USES_DIRECTIONAL_LIGHT);
                            }

                            bool expensiveShaders = objectDef.GetAttribute(AttrNames.MLOPORTAL_EXPENSIVE_SHADERS, AttrDefaults.MLOPORTAL_EXPENSIVE_SHADERS);

                            if (expensiveShaders)
                            {
                                falseAttributes.Add(AttrNames.MLOPORTAL_EXPENSIVE_SHADERS);
                            }

                            foreach (string attr in falseAttributes)
                            {
                                AddError(objectDef, String.Format("Object {0} has no mirror type set, but has '{1}' set which isn't allowed if no mirror type is set.", objectDef.Name, attr));
                                isValid = false;
                            }

                            // Skips the mirror-type checks below and moves to the next object.
                            continue;
                        }

                        // From here a mirror type is set, and the general portal flags allow
                        // closing, draw low LOD only, one way, MLO link and ignore by modifier
                        // must each be clear.
                        bool allowClosing = objectDef.GetAttribute(AttrNames.MLOPORTAL_ALLOW_CLOSING, AttrDefaults.MLOPORTAL_ALLOW_CLOSING);

                        if (allowClosing)
                        {
                            falseAttributes.Add(AttrNames.MLOPORTAL_ALLOW_CLOSING);
                        }

                        bool drawLowLODOnly = objectDef.GetAttribute(AttrNames.MLOPORTAL_DRAW_LOW_LOD_ONLY, AttrDefaults.MLOPORTAL_DRAW_LOW_LOD_ONLY);

                        if (drawLowLODOnly)
                        {
                            falseAttributes.Add(AttrNames.MLOPORTAL_DRAW_LOW_LOD_ONLY);
                        }

                        bool oneWay = objectDef.GetAttribute(AttrNames.MLOPORTAL_ONE_WAY, AttrDefaults.MLOPORTAL_ONE_WAY);

                        if (oneWay)
                        {
                            falseAttributes.Add(AttrNames.MLOPORTAL_ONE_WAY);
                        }

                        bool mloLink = objectDef.GetAttribute(AttrNames.MLOPORTAL_MLO_LINK, AttrDefaults.MLOPORTAL_MLO_LINK);

                        if (mloLink)
                        {
                            falseAttributes.Add(AttrNames.MLOPORTAL_MLO_LINK);
                        }

                        bool ignoreByModifier = objectDef.GetAttribute(AttrNames.MLOPORTAL_IGNORE_BY_MODIFIER, AttrDefaults.MLOPORTAL_IGNORE_BY_MODIFIER);

                        if (ignoreByModifier)
                        {
                            falseAttributes.Add(AttrNames.MLOPORTAL_IGNORE_BY_MODIFIER);
                        }

                        // Each offending attribute gets its own error, so one portal can add
                        // several.
                        foreach (string attr in falseAttributes)
                        {
                            AddError(objectDef, String.Format("Object {0} has a mirror type set, but has '{1}' set which isn't allowed if a mirror type is set.", objectDef.Name, attr));
                            isValid = false;
                        }
                    }
                }
            }

            // In the second pass, each MILO is checked against its own direct child portals and
            // objects.
            foreach (TargetObjectDef mlo in scene.Walk().Where(objectDef => objectDef.IsMilo()))
            {
                // Holds the GUIDs of objects attached to any of this MILO's portals; an object
                // attached to two portals is stored once.
                SortedSet<Guid> linkedPortals = new SortedSet<Guid>();
                // Only direct children are searched, so portals nested deeper in the MILO are not
                // counted.
                TargetObjectDef[] portals = mlo.Children.Where(childObjDef => childObjDef.IsMloPortal()).ToArray();

                foreach (TargetObjectDef portal in portals)
                {
                    // A portal's attached-objects parameter is an object array. Only its Guid
                    // entries are kept and Guid.Empty is dropped, so a portal attaching g1 and an
                    // empty slot contributes just g1.
                    object[] portalObjs = portal.GetParameter<object[]>(ParamNames.MLOPORTAL_ATTACHED_OBJECTS, ParamDefaults.MLOPORTAL_ATTACHED_OBJECTS);

                    foreach (Guid guid in portalObjs.OfType<Guid>().Where(guid => !(guid.Equals(Guid.Empty))))
                    {
                        linkedPortals.Add(guid);
                    }
                }

                // Only exported dynamic entities directly under the MILO must be attached.
                TargetObjectDef[] objectsToPortal = mlo.Children.Where(childObjDef => (childObjDef.IsEntity() && childObjDef.IsDynObject() && !(childObjDef.DontExport()))).ToArray();

                foreach (TargetObjectDef objectToPortal in objectsToPortal)
                {
                    // An object is accepted if any portal of the same MILO holds its Guid,
                    // whichever portal that is.
                    if (!(linkedPortals.Contains(objectToPortal.Guid)))
                    {
                        string warning = String.Format("Object '{0}' is in milo '{1}' but isn't linked to a portal.  You need to either attach it to a portal, remove it from the milo, or mark it as 'Do not export'", objectToPortal.Name, mlo.Name);
                        // Added as an error despite the warning wording.
                        AddError(objectToPortal, warning);
                        isValid = false;
                    }
                }
            }

            return isValid;
        }
        #endregion
    }
}
