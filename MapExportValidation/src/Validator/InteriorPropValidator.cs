using System;

using RSG.Base.Configuration;
using RSG.SceneXml;

namespace MapExportValidation.Validator
{

    /// <summary>
    /// Interior collision objects are given a special on Interior collision flag.  For dynamic
    /// objects this will makes the object collision static and therefore immovable.  Don't allow
    /// any collision subobjects in an interior with room ids.
    /// </summary>
    internal class InteriorPropValidator : Validation.IObjectDefValidator
    {
        public InteriorPropValidator()
        {
        }

        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene,
            Validation.ValidatorOptions options)
        {
            if (null == obj)
                throw new ArgumentNullException("obj");

            if (SceneType.Interior != scene.SceneType)
            {
                return (true);
            }

            if (obj.IsObject())
            {
                bool bDynamic = obj.GetAttribute<bool>(AttrNames.OBJ_IS_DYNAMIC, AttrDefaults.OBJ_IS_DYNAMIC);
                if (!bDynamic)
                    return (true);

                foreach (TargetObjectDef child in obj.Children)
                {
                    if (child.IsCollision())
                    {
                        int nRoomId = child.GetAttribute<int>(RSG.SceneXml.AttrNames.COLL_ROOM_ID, RSG.SceneXml.AttrDefaults.COLL_ROOM_ID);
                        if (nRoomId > 0)
                        {
                            String errorMsg = String.Format("Collision object '{0}' has a room id set but belongs to a dynamic object.  This is not allowed.  To resolve " +
                                                     "this either set the room id to 0 or make the parent object '{1}' static.", child.Name, obj.Name);
                            AddError(child, errorMsg);
                            return (false);
                        }
                    }
                }
            }

            return (true);
        }
    }
} // MapExportValidation.Validator.InteriorPropValidator
