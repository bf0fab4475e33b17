/*
 * Reports objects whose particle effects resolve to more than one PTFX asset, unless those assets
 * are directly related as parent and child. On first use, each instance loads the parent/child
 * asset relationships from the branch's effects metadata file, or from the core project branch for
 * DLC, and keeps them for later calls. Validate collects the effect tags of the object or of its
 * skeleton root, maps each tag to an asset name, and checks any set of several distinct names
 * against those relationships. An unrelated set produces one error plus one warning per asset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MapExportValidation.Validation;
using RSG.Base.Configuration;
using RSG.SceneXml;
using RSG.SceneXml.MapExport;
using RSG.Base.Logging;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MapExportValidation.Validator
{
    /// <summary>
    /// Makes sure that object definitions only use emittors belonging to the same asset
    /// </summary>
    class PtfxAssetnameConsistency : IObjectDefValidator
    {
        private const String HREF_EFFECT_MULTIPLE_NAMES = "https://wiki.example/index.php/Map_Export_Errors#Particle_Effects:_Multiple_PTFX_Asset_Sources";

        #region Constructor(s)
        public PtfxAssetnameConsistency()
        {
            // Filled lazily by LoadPtfxHierarchy on the first Validate call; the flag stops the
            // file from being read again.
            m_PTFXAssets = new List<PtfxAsset>();
            m_PTFXAssetsLoaded = false;
        }
        #endregion // Constructor(s)

        public override bool Validate(IBranch branch, TargetObjectDef obj, Scene scene, ValidatorOptions options)
        {
            if (!obj.IsObject())
                return true;

            // We don't want to check referenced objects as they
            // have no effect on the resolved asset name
            if (obj.IsRefObject())
                return true;

            if (!m_PTFXAssetsLoaded)
                LoadPtfxHierarchy(branch);

            TargetObjectDef definition = obj;
            // For skinned objects the effect tags are read from the skeleton root rather than from
            // the object itself.
            if (obj.SkeletonRoot != null)
                definition = obj.SkeletonRoot;

            List<String> tags = new List<String>();
            tags.AddRange(definition.GetPtfxEffectTags());

            // Get the effect names for each tag
            List<String> assetnames = new List<String>();
            // A new EffectCollection is built for the branch on each call and maps each effect tag
            // to its asset name.
            EffectCollection effectMap = new EffectCollection(branch);
            foreach (String tag in tags)
            {
                String assetname = effectMap.GetAssetNameForEffect(tag);
                // Names are kept distinct, so two effects from the same asset count once.
                if (!assetnames.Contains(assetname))
                {
                    assetnames.Add(assetname);
                }
            }

            // Validate asset name consistency
            if (assetnames.Count > 1 && !ArePtfxAssetsRelated(assetnames))
            {
                String error = String.Format("Entity '{0}' has particle effects from multiple assets (Assets: {1}, Particles: {2}).  All effects must come from the same asset hierarchy.  See {3} for more information.",
                    obj.Name, assetnames.Count, tags.Count, HREF_EFFECT_MULTIPLE_NAMES);
                AddError(obj, error);
                foreach (String assetname in assetnames)
                {
                    error = String.Format("Archetype '{0}' uses PTFX Asset: {1}.",
                                obj.Name, assetname);
                    AddWarning(obj, error);
                }
            }

            return true;
        }

        private void LoadPtfxHierarchy(RSG.Base.Configuration.IBranch branch)
        {
            String ptfxPath = String.Empty;
            if (!branch.Project.IsDLC)
            {
                ptfxPath = Path.Combine(branch.Common, "data", "effects", "ptfxassetinfo.meta");
            }
            else
            {
                // DLC projects read the metadata of the core project's branch that has the same
                // name.
                RSG.Base.Configuration.IBranch coreBranch = branch.Project.Config.CoreProject.Branches[branch.Name];
                ptfxPath = Path.Combine(coreBranch.Common, "data", "effects", "ptfxassetinfo.meta");
            }

            // The loaded flag is set on every exit path, including a missing file and a parse
            // failure, so a failed load is not retried and later checks use whatever relationships
            // were read (none if the file is missing).
            if (!File.Exists(ptfxPath))
            {
                Log.StaticLog.Warning("Failed to load PTFX Asset Dependency Info: {0} does not exist.", ptfxPath);
                m_PTFXAssetsLoaded = true;
                return;
            }

            try
            {
                XDocument doc = XDocument.Load(ptfxPath);
                IEnumerable<XElement> dependencies = doc.XPathSelectElements("/CPtFxAssetInfoMgr/ptfxAssetDependencyInfos/Item");
                foreach (XElement relationship in dependencies)
                {
                    XElement parentNameXml = relationship.Element("parentName");
                    XElement childNameXml = relationship.Element("childName");
                    if ((parentNameXml == null) || (childNameXml == null))
                    {
                        LogXmlInfo.Warning(Log.StaticLog, relationship, "Incomplete parent/child set; parent: '{0}', child: '{1}'.",
                            (parentNameXml != null ? parentNameXml.Value : String.Empty),
                            (childNameXml != null ? childNameXml.Value : String.Empty));
                        continue;
                    }

                    String assetName = parentNameXml.Value;
                    String childName = childNameXml.Value;

                    // Parent names are matched case-insensitively, so differently cased parents
                    // merge into one entry; child names are stored as written and compared
                    // exactly.
                    PtfxAsset asset = m_PTFXAssets.Where(p => (0 == String.Compare(p.Asset, assetName, true))).FirstOrDefault();
                    if (asset == null)
                    {
                        asset = new PtfxAsset(assetName);
                        m_PTFXAssets.Add(asset);
                    }

                    if (!asset.Children.Contains(childName))
                    {
                        asset.Children.Add(childName);
                    }
                    else
                    {
                        Log.StaticLog.Warning("Duplicate PTFX asset relationship for {0}; child: {1}.", assetName, childName);
                    }
                }
                m_PTFXAssetsLoaded = true;
            }
            catch (Exception ex)
            {
                Log.StaticLog.Exception(ex, "Failed to load PTFX Asset Dependency Info: {0} failed to parse.", ptfxPath);
                m_PTFXAssetsLoaded = true;
            }
        }
        private bool ArePtfxAssetsRelated(IEnumerable<String> assetNames)
        {
            // The names are related when one of them is related to every other name, whatever
            // their order; the list must not be empty.
            String first = assetNames.FirstOrDefault(a => assetNames.All(b => (b == a) || ArePtfxAssetsRelated(a, b))) ?? assetNames.First();
            // With names {B, A, C} where A lists B and C as children, B fails the search because B
            // and C are unrelated, A passes and becomes first, and the loop then confirms each
            // other name. With only {B, C}, neither passes, first falls back to B, and the loop
            // returns false at C.
            for (int n = 0; n < assetNames.Count(); ++n)
            {
                if ((assetNames.ElementAt(n) != first) && !ArePtfxAssetsRelated(first, assetNames.ElementAt(n)))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Only a direct link counts: asset1 lists asset2 as a child, or asset2 lists asset1;
        /// grandchildren are not followed.
        /// </summary>
        private bool ArePtfxAssetsRelated(String asset1, String asset2)
        {
            PtfxAsset a1 = m_PTFXAssets.Where(a => (0 == String.Compare(asset1, a.Asset, true))).FirstOrDefault();
            PtfxAsset a2 = m_PTFXAssets.Where(a => (0 == String.Compare(asset2, a.Asset, true))).FirstOrDefault();

            if (a1 != null && a1.Children.Contains(asset2))
                return true;
            if (a2 != null && a2.Children.Contains(asset1))
                return true;
            return false;
        }

        #region Private Data
        private List<PtfxAsset> m_PTFXAssets;
        private bool m_PTFXAssetsLoaded;
        #endregion // Private Data
    }

    /// <summary>
    /// Helper class 
    /// </summary>
    class PtfxAsset
    {
        /// <summary>
        /// Parent asset name as read from the metadata; Children holds the child names listed under
        /// it, without repeats.
        /// </summary>
        public String Asset { get; private set; }
        public ICollection<String> Children { get; private set; }

        public PtfxAsset(String asset)
        {
            Asset = asset;
            Children = new List<String>();
        }
    }
}
