/*
 * Base for validators that check one scene against the others in the scene collection. It owns
 * three message dictionaries, for errors, warnings and infos, keyed by object def. Derived classes
 * fill them through the Add helpers during Validate, and Program logs them afterwards. Enabled
 * defaults to true and can be overridden to skip a validator.
 */
using System;
using System.Collections.Generic;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;

namespace MapExportValidation.Validation
{

    public abstract class IInterSceneValidator : IValidator
    {
        #region Properties
        public Dictionary<TargetObjectDef, List<String>> Errors { get; private set; }
        public Dictionary<TargetObjectDef, List<String>> Warnings { get; private set; }
        public Dictionary<TargetObjectDef, List<String>> Infos { get; private set; }

        public virtual Boolean Enabled { get { return (true); } }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// The dictionaries are created here, so they exist before any Add helper or the logging
        /// step reads them; their setters are private, so they are never replaced afterwards.
        /// </summary>
        public IInterSceneValidator()
        {            
            Errors = new Dictionary<TargetObjectDef, List<String>>();
            Warnings = new Dictionary<TargetObjectDef, List<String>>();
            Infos = new Dictionary<TargetObjectDef, List<String>>();
        }
        #endregion
        
        #region Abstract Methods
        /// <summary>
        /// Returning false fails the inter-scene pass for the section but does not stop other
        /// validators.
        /// </summary>
        public abstract Boolean Validate(IBranch branch, ContentTreeHelper treeHelper, Scene scene, SceneCollection sceneCollection, ValidatorOptions options);
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Creates the object's list on first use and then appends, so repeated identical messages
        /// are kept, not merged.
        /// </summary>
        protected virtual void AddError(TargetObjectDef obj, String error)
        {
            if (!Errors.ContainsKey(obj))
                Errors.Add(obj, new List<String>());
            Errors[obj].Add(error);
        }

        protected virtual void AddWarning(TargetObjectDef obj, String warning)
        {
            if (!Warnings.ContainsKey(obj))
                Warnings.Add(obj, new List<String>());
            Warnings[obj].Add(warning);
        }

        protected virtual void AddInfo(TargetObjectDef obj, String info)
        {
            if (!Infos.ContainsKey(obj))
                Infos.Add(obj, new List<String>());
            Infos[obj].Add(info);
        }
        #endregion
    } // IInterSceneValidator
} // MapExportValidation.Validation
