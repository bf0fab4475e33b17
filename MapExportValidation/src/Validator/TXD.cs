/*
 * Adds an error to top-level objects whose TXD attribute still holds its default value. Children
 * of objects, non-objects, internal refs, XRefs, ref objects and ref internal objects are all
 * skipped with a true result. Any object that reaches the TXD check with the default value gets an
 * error and returns false.
 */
using System;
using RSG.Base.Configuration;
using RSG.SceneXml;
using RSG.SceneXml.Statistics;
using RSG.Pipeline.Core;
using RSG.Pipeline.Content;
using MapExportValidation.Validation;

namespace MapExportValidation.Validator
{
    internal class TXD : IObjectDefValidator
    {
        public override bool Validate(IBranch branch,
                                      TargetObjectDef obj, 
                                      Scene scene, 
                                      ValidatorOptions options)
        {
            // go no further; we only check at the top-most level references.
            if (obj.HasParent())
            {
                // Only a parent that is itself an object stops the check. Objects with no parent,
                // or with a parent of another kind, go on to the checks below.
                if (obj.Parent.IsObject())
                    return true;
            }

            if (!obj.IsObject())
                return (true);

            if (obj.IsInternalRef())
                return (true);

            if (obj.IsXRef())
                return (true);

            if (obj.IsRefObject())
                return (true);

            if (obj.IsRefInternalObject())
                return (true);

            // bug 2216501; make sure that non-internal-refs have a non-default TXD defined
            String txd = obj.GetAttribute(AttrNames.OBJ_TXD, AttrDefaults.OBJ_TXD);
            // The comparison ignores case, so a value that differs from the default only in letter
            // case still counts as the default.
            if (0 == String.Compare(txd, AttrDefaults.OBJ_TXD, true))
            {
                AddError(obj, String.Format("Object {0} has default TXD set ({1}).",
                    obj.Name, AttrDefaults.OBJ_TXD));
                return (false);
            }
            return (true);
        }
    }
}
