/*
 * Converts a parsed relkey into a ProductManifest. Convert creates a fresh manifest with a single
 * features category, then calls BuildGroup for each main group. BuildGroup walks the items,
 * recurses into the subgroups they reference, and adds features, dependency rules and conflict
 * rules to the shared manifest. Features are keyed by the identity from GetFeatureId and are
 * defined only once, while group entries may reference the same identity repeatedly. Feature data
 * comes from per-item dat files in the given directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Packaging;


namespace AddOptConverterLib
{
    public class RelkeyConverter
    {
        /// <summary>
        /// Combined with each item's DatFilename; a file missing there contributes no feature data.
        /// </summary>
        private readonly string datFileDirectory;
        private readonly Relkey relkey;

        private ProductManifest manifest;
        /// <summary>
        /// Names of groups that already produced a conflict rule, so a group reached more than once
        /// through several parent items yields one conflict only.
        /// </summary>
        private List<string> addedConflictGroupNamesList;

        /// <summary>
        /// Only relkey is validated here.
        /// </summary>
        public RelkeyConverter(Relkey relkey, string datFileDirectory)
        {
            if (relkey == null)
                throw new ArgumentNullException("relkey");

            this.relkey = relkey;
            this.datFileDirectory = datFileDirectory;
        }

        /// <summary>
        /// Each call replaces manifest and the conflict-name list, so repeated calls build
        /// independent manifests. BuildGroup relies on both being set here before it runs.
        /// </summary>
        public ProductManifest Convert()
        {
            addedConflictGroupNamesList = new List<string>();
            manifest = new ProductManifest();
            manifest.Product = new ProductManifestProduct();
            manifest.Rules = new ProductManifestRules();
            manifest.Product.Name = relkey.Info.Title;
            // The product takes the relkey title as its name and is always marked Virtual.
            manifest.Product.Type = ProductManifestProductType.Virtual;

            // The category name is the product name followed by " Features", e.g. "Robot Features"
            // for the title "Robot".
            var productFeaturesCategory = new ProductManifestCategory(string.Format("{0} Features", manifest.Product.Name), ProductManifestCategoryType.ExactlyOneGroupOrNone);

            foreach (var relkeyGroup in relkey.Groups)
            {
                // Subgroups are skipped here because BuildGroup reaches them through the items
                // that reference them and nests them under those items.
                if (relkeyGroup.IsSubGroup)
                    continue;

                var productFeatureGroup = new ProductManifestGroup(relkeyGroup.DisplayName);

                BuildGroup(productFeatureGroup, relkeyGroup);

                productFeaturesCategory.Groups.Add(productFeatureGroup);
            }

            manifest.Categories.Add(productFeaturesCategory);

            return manifest;
        }

        /// <summary>
        /// Only the first item's mutual-option flag is consulted; the array copy lets the sequence
        /// be enumerated once.
        /// </summary>
        private static bool HasConflicts(IEnumerable<RelkeyGroupItem> list)
        {
            var relkeyGroupItems = list as RelkeyGroupItem[] ?? list.ToArray();
            return list != null && relkeyGroupItems.Any() && relkeyGroupItems.ElementAt(0).Constraints.IsMutualOption;
        }

        /// <summary>
        /// Adds each item of relkeyGroup to manifestGroup and defines the item's feature in the
        /// manifest once. Plain features become leaf references. Items with a subgroup become
        /// references holding a nested group built by recursion, so child features enter
        /// manifest.Features before their parent. A "void" item with no subgroup raises
        /// InvalidOperationException.
        /// </summary>
        private void BuildGroup(ProductManifestGroup manifestGroup, RelkeyGroup relkeyGroup)
        {
            foreach (var item in relkeyGroup.Items)
            {
                if (item.IsFeature && !item.HasSubGroup)
                {
                    manifestGroup.Features.Add(new ProductManifestFeatureReferenceWithSubGroup(item.GetFeatureId()));

                    // The group always gets the reference, but the feature definition is skipped
                    // when the same identity was added earlier, e.g. through another parent of a
                    // shared subgroup.
                    if (!FeatureExists(manifest.Features, item.GetFeatureId()))
                    {
                        // Default selection holds only for the first item of a group with no
                        // parent items. Locking also needs a mutual, non-free option that is the
                        // group's only item. Example: constraints "1,1" on a lone item in a main
                        // group make both true, while "1,1,f" leaves IsSelectionLocked false.
                        var productManifestFeature = new ProductManifestFeature()
                        {
                            DisplayName = item.DisplayName,
                            Identity = item.GetFeatureId(),                            
                            RequiresLicense = !item.Constraints.IsFreeOption,
                            IsDefaultSelected = item.Constraints.IsDefaultSelected && relkeyGroup.Items.IndexOf(item) == 0 && !relkeyGroup.HasParentItems(),
                            IsSelectionLocked = item.Constraints.IsDefaultSelected && item.Constraints.IsMutualOption && !item.Constraints.IsFreeOption && relkeyGroup.Items.Count == 1 && !relkeyGroup.HasParentItems()
                        };

                        // Each key/value pair read from the item's dat file becomes feature data.
                        foreach (var keyValuePair in GetDatFileContents(Path.Combine(datFileDirectory, item.DatFilename)))
                        {
                            productManifestFeature.FeatureData.Add(keyValuePair);
                        }

                        manifest.Features.Add(productManifestFeature);

                        // Features in a group reached from parent items depend on those parents. A
                        // single parent becomes a required reference; several parents are listed
                        // as alternatives, any one of which satisfies the rule.
                        if (item.ParentGroup.ParentItems.Count > 0)
                        {                            
                            var dependency = new ProductManifestDependency(productManifestFeature.Identity);

                            if (item.ParentGroup.ParentItems.Count == 1)
                            {                                
                                dependency.AllFeaturesReferencies.Add(new ProductManifestFeatureReference(item.ParentGroup.ParentItems[0].GetFeatureId()));
                            }
                            else
                            {
                                foreach (var parentItem in item.ParentGroup.ParentItems)
                                {                                    
                                    dependency.AnyFeaturesReferencies.Add(new ProductManifestFeatureReference(parentItem.GetFeatureId()));
                                }
                            }
                            manifest.Rules.Dependencies.Add(dependency);
                        }
                    }                        
                }                
                else if (item.IsFeature || item.IsGroup)
                {
                    // An item that reaches this branch without being a feature has the dat
                    // filename "void", and such items must name a subgroup.
                    if (item.HasSubGroup)
                    {
                        var productManifestGroupReference = new ProductManifestFeatureReferenceWithSubGroup(item.GetFeatureId());
                        // Takes the first group whose SubGroupId equals the item's reference.
                        var relkeyChildGroup = FindSubGroup(item.SubGroupRefenceId);
                        var manifestChildGroup = new ProductManifestGroup(relkeyChildGroup.DisplayName);

                        // Recursion fills the child group before it is attached, so the nested
                        // structure is complete when this item's reference is added.
                        BuildGroup(manifestChildGroup, relkeyChildGroup);

                        productManifestGroupReference.Groups.Add(manifestChildGroup);
                        manifestGroup.Features.Add(productManifestGroupReference);

                        if (!FeatureExists(manifest.Features, item.GetFeatureId()))
                        {
                            var productManifestFeature = new ProductManifestFeature()
                            {
                                DisplayName = item.DisplayName,
                                Identity = item.GetFeatureId(),                                
                                RequiresLicense = !item.Constraints.IsFreeOption,
                                IsDefaultSelected = item.Constraints.IsDefaultSelected && relkeyGroup.Items.IndexOf(item) == 0 && !relkeyGroup.HasParentItems(),
                                IsSelectionLocked = item.Constraints.IsDefaultSelected && item.Constraints.IsMutualOption && !item.Constraints.IsFreeOption && relkeyGroup.Items.Count == 1 && !relkeyGroup.HasParentItems()
                            };
                            // Items with a "void" dat filename have no dat file, so their feature
                            // entry carries no feature data.
                            if (item.IsFeature)
                            {
                                foreach (var keyValuePair in GetDatFileContents(Path.Combine(datFileDirectory, item.DatFilename)))
                                {
                                    productManifestFeature.FeatureData.Add(keyValuePair);
                                }
                            }

                            manifest.Features.Add(productManifestFeature);

                            // Same parent rule as for leaf features: one parent is required,
                            // several are alternatives.
                            if (item.ParentGroup.ParentItems.Count > 0)
                            {                                
                                var dependency = new ProductManifestDependency(productManifestFeature.Identity);

                                if (item.ParentGroup.ParentItems.Count == 1)
                                {                                    
                                    dependency.AllFeaturesReferencies.Add(new ProductManifestFeatureReference(item.ParentGroup.ParentItems[0].GetFeatureId()));
                                }
                                else
                                {
                                    foreach (var parentItem in item.ParentGroup.ParentItems)
                                    {                                        
                                        dependency.AnyFeaturesReferencies.Add(new ProductManifestFeatureReference(parentItem.GetFeatureId()));
                                    }
                                }
                                manifest.Rules.Dependencies.Add(dependency);
                            }
                            // When the subgroup's first item is default-selected, the parent
                            // feature gains a dependency on the subgroup: on its only item if it
                            // has one, otherwise on any of its items.
                            if (item.HasSubGroup)
                            {
                                var subGroup = FindSubGroup(item.SubGroupRefenceId);
                                if (subGroup.HasItems && subGroup.Items[0].Constraints.IsDefaultSelected)
                                {
                                    var childGroupDependency = new ProductManifestDependency(productManifestFeature.Identity);

                                    if (subGroup.Items.Count == 1)
                                    {                                        
                                        childGroupDependency.AllFeaturesReferencies.Add(new ProductManifestFeatureReference(subGroup.Items[0].GetFeatureId()));
                                    }
                                    else
                                    {
                                        foreach (var subGroupItem in subGroup.Items)
                                        {                                            
                                            childGroupDependency.AnyFeaturesReferencies.Add(new ProductManifestFeatureReference(subGroupItem.GetFeatureId()));
                                        }
                                    }
                                    manifest.Rules.Dependencies.Add(childGroupDependency);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A "void" item without a subgroup reference has no manifest form and
                        // stops the conversion.
                        throw new InvalidOperationException();
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
            // A conflict rule is added when the first item is a mutual option and the group has at
            // least two items. Every item is listed, so choosing one excludes the rest. The name
            // list stops a group reached again through another parent from adding the rule twice.
            if (HasConflicts(relkeyGroup.Items) && relkeyGroup.Items.Count() > 1 && !addedConflictGroupNamesList.Contains(relkeyGroup.GroupName))
            {
                var conflict = new ProductManifestConflict();

                foreach (var relkeyGroupItem in relkeyGroup.Items)
                {                    
                    conflict.FeaturesReferencies.Add(new ProductManifestFeatureReference(relkeyGroupItem.GetFeatureId()));
                }
                manifest.Rules.Conflicts.Add(conflict);
                addedConflictGroupNamesList.Add(relkeyGroup.GroupName);
            }
        }

        /// <summary>
        /// Returns null when no group has that SubGroupId.
        /// </summary>
        private RelkeyGroup FindSubGroup(string groupRef)
        {
            return relkey.Groups.FirstOrDefault(group => group.SubGroupId == groupRef);
        }

        /// <summary>
        /// Lazily yields one key/value pair per dat-file line of the form -id Key -key Value. Empty
        /// lines, '#' lines and lines whose first token is not -id or whose third token is not -key
        /// are skipped. When the fourth token is -id or -path, the fifth token is re-quoted,
        /// because ExtractLine strips quotes. For example, -id Tool -key -path "dir/a b" gives key
        /// Tool and value -path "dir/a b". Any other fourth token becomes the value on its own.
        /// </summary>
        private static IEnumerable<ProductManifestFeatureKeyValue> GetDatFileContents(string path)
        {
            // A missing file ends the sequence without opening anything.
            if (!File.Exists(path))
            {
                yield break;
            }
            using (FileStream fileStream = File.OpenRead(path))
            {
                var reader = new StreamReader(fileStream);
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                        continue;
                    if (line.Length == 0)
                        continue;
                    if (line.StartsWith("#"))
                        continue;

                    var split = RelkeyReader.ExtractLine(line);

                    if (split[0] != "-id")
                        continue;
                    if (split[2] != "-key")
                        continue;

                    if (split[3].Trim(' ') == "-id")
                    {
                        yield return new ProductManifestFeatureKeyValue(split[1], $"-id \"{split[4]}\"");
                    }
                    else if (split[3].Trim(' ') == "-path")
                    {
                        yield return new ProductManifestFeatureKeyValue(split[1], $"-path \"{split[4]}\"");
                    }
                    else
                    {
                        yield return new ProductManifestFeatureKeyValue(split[1], $"{split[3]}");
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan comparing identities with ordinal, case-sensitive string equality.
        /// </summary>
        private bool FeatureExists(IEnumerable<ProductManifestFeature> features, string featureId)
        {
            return features.Any(feature => feature.Identity == featureId);
        }
    }
}
