/*
 * Warns about collision objects with more than 64 triangles anywhere under a dynamic object;
 * Validate always returns true, so this only adds warnings and never fails the pass.
 */
using System;
using RSG.Base.Configuration;
using RSG.Base.Logging;
using RSG.SceneXml;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    class BoundComplexity : IObjectDefValidator
    {
        #region Private Functions
        /// <summary>
        /// Recurses through obj and all its descendants, keeping root for the message. A collision
        /// object with a PolyCount of 65 warns and one with 64 does not. The warning is keyed by
        /// the collision object, not the dynamic root.
        /// </summary>
        private void CheckChildForBoundComplexity(TargetObjectDef root, TargetObjectDef obj)
        {
            if (obj.IsCollision() && (obj.PolyCount > 64))
            {
                AddWarning(obj, String.Format("Collision Object {0} of dynamic object {1} has more then 64 triangles: {2}. Please check that this is really required.", obj.Name, root.Name, obj.PolyCount));
            }

            foreach (TargetObjectDef child in obj.Children)
                CheckChildForBoundComplexity(root, child);
        }
        #endregion // Private Functions

        #region Overriden Methods
        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            if (obj.IsDynObject())
            {
                // Check for high polygon count.
                CheckChildForBoundComplexity(obj, obj);
            }
            return (true);
        }
        #endregion
    } // BoundComplexity
} // MapExportValidation.Validator
