/*
 * Base for validators run once per scene section. Validate gets the branch, the content-tree
 * helper, the scene and the options, and returning false fails the scene pass. Messages recorded
 * through the Add helpers sit in dictionaries keyed by object def, created in the constructor and
 * read-only from outside, until Program logs them after the pass.
 */
using System;
using System.Collections.Generic;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.SceneXml;

namespace MapExportValidation.Validation
{

    public abstract class ISceneValidator : IValidator
    {
        #region Member Data
        private Dictionary<TargetObjectDef, List<String>> m_dErrors;
        private Dictionary<TargetObjectDef, List<String>> m_dWarnings;
        private Dictionary<TargetObjectDef, List<String>> m_dInfos;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Creating the dictionaries here keeps them non-null for the Add helpers and for the
        /// logging step.
        /// </summary>
        public ISceneValidator()
        {
            Errors = new Dictionary<TargetObjectDef, List<String>>();
            Warnings = new Dictionary<TargetObjectDef, List<String>>();
            Infos = new Dictionary<TargetObjectDef, List<String>>();
        }
        #endregion

        #region Properties
        public Dictionary<TargetObjectDef, List<String>> Errors
        {
            get { return this.m_dErrors; }
            private set { this.m_dErrors = value; }
        }
        public Dictionary<TargetObjectDef, List<String>> Warnings
        {
            get { return this.m_dWarnings; }
            private set { this.m_dWarnings = value; }
        }
        public Dictionary<TargetObjectDef, List<String>> Infos
        {
            get { return this.m_dInfos; }
            private set { this.m_dInfos = value; }
        }
        /// <summary>
        /// Overriding this to return false makes Program skip Validate, though the validator's
        /// dictionaries are still passed to the logging step.
        /// </summary>
        public virtual Boolean Enabled { get { return (true); } }
        #endregion // Properties
        
        #region Abstract Methods
        public abstract Boolean Validate(IBranch branch, ContentTreeHelper treeHelper, Scene scene, ValidatorOptions options);
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Adds a list for the object on first use and appends to it, keeping duplicates.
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
    } // ISceneValidator
} // MapExportValidation.Validation
