/*
 * Checks each collision object's flags and shape, using the flags and shape kind that
 * CollisionObject derives. It records an error when no collision type flag is set, unless the
 * parent is a dynamic object. It also records one when the foliage flag sits on a shape that is
 * neither a capsule nor a sphere.
 */
using RSG.Base.Configuration;
using RSG.Base.Logging;
using RSG.Bounds.BNDFile;
using RSG.SceneXml;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    class BoundTypeValidator : IObjectDefValidator
    {
        #region Overriden Methods
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            bool bRet = true;

            if (obj.IsCollision())
            {
                // A collision object with no parent counts as not being under a dynamic object.
                bool parentIsDynamic = ((obj.Parent != null) ? obj.Parent.IsDynObject() : false);
                // Built only after the IsCollision check, because CollisionObject's constructor
                // throws for non-collision objects.
                CollisionObject collObj = new CollisionObject(obj);

                if (collObj.CollisionType == CollisionType.None && !parentIsDynamic)
                {
                    AddError(obj, "Collision object has no valid collision type flags (weapon|mover|river|deep_material_surface|foliage|horse|cover|vehicle|stair_slope) set.");
                }

                // Example: foliage="true" on class col_box gives shape Box and an error; the same
                // flag on col_sphere passes.
                if (collObj.CollisionType.HasFlag(RSG.Bounds.BNDFile.CollisionType.Foliage) &&
                    (collObj.ObjectType != CollisionObject.CollisionObjectType.Capsule && collObj.ObjectType != CollisionObject.CollisionObjectType.Sphere))
                {
                    AddError(obj, "Collision object has foliage type flag but is neither a capsule nor a sphere");
                }
            }

            return (bRet);
        }
        #endregion
    } // BoundTypeValidator
} // MapExportValidation.Validator
