using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

using RSG.Base.Configuration;
using RSG.SceneXml;

namespace MapExportValidation.Validator
{

    /// <summary>
    /// Expression extensions refer to an expression dictionary and an expression name.  Make sure
    /// that the referenced dictionary and expression both exist.
    /// </summary>
    internal class ExpressionExtensionValidator : Validation.IObjectDefValidator
    {
        /// <summary>
        /// A null table marks the expression data as not yet loaded; it is loaded once, on the
        /// first expression object seen.
        /// </summary>
        public ExpressionExtensionValidator()
        {
            validExpressionNames_ = null;
        }

        public override bool Validate(IBranch branch, TargetObjectDef objectDef, Scene scene, 
                                      Validation.ValidatorOptions options)
        {
            bool validated = true;

            if (objectDef.Is2dfxExpression())
            {
                if (validExpressionNames_ == null)
                {
                    LoadExpressionData(branch);

                    // The warning is issued only on the load attempt, so later objects fail
                    // silently through the skip below.
                    if (!hasValidExpressionNames_)
                    {
                        string ErrorString =
                            "Unable to load expression dictionary data.  Expression objects may be invalid.";
                        AddWarning(objectDef, ErrorString);
                    }
                }

                // Data not loaded?  Skip validation.
                if (!hasValidExpressionNames_)
                    return true;

                // Both names are lowered to match the lower-cased keys and entries built by
                // LoadExpressionData.
                string dictionaryName = objectDef.GetAttribute<string>(AttrNames.TWODFX_EXPRESSION_DICTIONARY_NAME,
                                                                       AttrDefaults.TWODFX_EXPRESSION_DICTIONARY_NAME).ToLower();
                string exprName = objectDef.GetAttribute<string>(AttrNames.TWODFX_EXPRESSION_NAME,
                                                                 AttrDefaults.TWODFX_EXPRESSION_NAME).ToLower();

                    // Does this dictionary exist?  Error if it doesn't.
                if (!validExpressionNames_.ContainsKey(dictionaryName))
                {
                    string ErrorString = String.Format("Expression extension '{0}' refers to an invalid expression dictionary '{1}'.",
                                                       objectDef.Name, dictionaryName);
                    AddError(objectDef, ErrorString);
                    validated = false;
                }
                else
                {
                    // Does the referenced expression exist?  Error if it doesn't.
                    if (!validExpressionNames_[dictionaryName].Contains(exprName))
                    {
                        string ErrorString = String.Format("Expression extension '{0}' refers to an invalid expression '{1}' in dictionary {2}.",
                                                           objectDef.Name, exprName, dictionaryName);
                        AddError(objectDef, ErrorString);
                        validated = false;
                    }
                }
            }

            return validated;
        }

        /// <summary>
        /// Builds a lower-cased table of dictionary name to expression names from the tools config
        /// file.
        /// </summary>
        private void LoadExpressionData(IBranch branch)
        {
            validExpressionNames_ = new Dictionary<string, List<string>>();

            // Set before parsing; any failure to read the file, such as a missing file, bad XML or
            // a missing name attribute, clears it below.
            hasValidExpressionNames_ = true;
            try
            {
                var exprDictionaryPath = Path.Combine(branch.Project.Config.ToolsConfig, "config/characters/expression_dictionaries.xml");
                var xmlDoc = XDocument.Load(exprDictionaryPath);

                foreach (XElement dictElement in xmlDoc.Root.Elements("dict"))
                {
                    var dictNameCaseSensitive = dictElement.Attribute("name").Value;
                    var dictName = dictNameCaseSensitive.ToLower();
                    
                    var exprList = new List<string>();

                    foreach (XElement exprElement in dictElement.Elements("expr"))
                    {
                        var exprNameCaseSensitive = exprElement.Attribute("name").Value;
                        var exprName = exprNameCaseSensitive.ToLower();
                        
                        exprList.Add(exprName);
                    }

                    // Two dict elements whose names differ only in case make Add throw, which fails
                    // the load like any other error.
                    validExpressionNames_.Add(dictName, exprList);
                }
            }
            catch (Exception)
            {
                // Clearing keeps the table non-null, so loading is never retried after a failed
                // load.
                validExpressionNames_.Clear();
                hasValidExpressionNames_ = false;
            }
        }

        // Case insensitive dictionary of case insensitive expression names.
        private Dictionary<string, List<string>> validExpressionNames_;
        private bool hasValidExpressionNames_;
    }

} // MapExportValidation.Validator namespace
