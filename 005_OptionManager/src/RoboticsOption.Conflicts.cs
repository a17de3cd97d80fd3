/*
 * Works out which features clash with a clicked or requested option, using the conflict and
 * dependency rules read from each product manifest in ManifestReaders. A conflict entry ending in
 * "_none" stands for every feature whose Id starts with the text before it, so most helpers expand
 * such entries by prefix through FindFeaturesByPrefix or FindFeatureIdsByPrefix. HasConflict
 * compares these entries with the current selection that CollectOptionIds gathers from
 * selectedOption. GetConflictFeatures keeps only conflicting features that are already selected.
 * CanSelectOption and CanAddRobot compare robot option counts against license limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using LicenseManager;

namespace OptionManager
{
    public partial class RoboticsOption
    {
        /// <summary>
        /// Expands both the rule's ConflictFeatures and its FeatureId into concrete feature Ids,
        /// with duplicates removed. A "_none" entry adds every feature sharing its prefix. A plain
        /// entry adds only an exact match, and Ids that no manifest knows are dropped silently.
        /// </summary>
        private IEnumerable<string> ExpandConflictFeatures(Conflict conflict)
        {
            List<FeatureInformation> excludeFeaturesList = new List<FeatureInformation>();
            foreach (var conflictFeature in conflict.ConflictFeatures)
            {
                if (conflictFeature.Contains("_none"))
                    excludeFeaturesList.AddRange(FindFeaturesByPrefix(conflictFeature.Replace("_none", "")));
                else
                {
                    FeatureInformation conflictSelection = this.FindFeature(conflictFeature);
                    if (conflictSelection != null)
                        excludeFeaturesList.Add(conflictSelection);
                }
            }
            // An empty FeatureId adds nothing, so only the ConflictFeatures entries contribute.
            if(conflict.FeatureId!="")
            {
                if (conflict.FeatureId.Contains("_none"))
                    excludeFeaturesList.AddRange(FindFeaturesByPrefix(conflict.FeatureId.Replace("_none", "")));
                else
                {
                    FeatureInformation conflictSelection = this.FindFeature(conflict.FeatureId);
                    if (conflictSelection != null)
                        excludeFeaturesList.Add(conflictSelection);
                }
            }
            return excludeFeaturesList.Select(a => a.Id).ToList().Distinct();
        }

        /// <summary>
        /// Runs in two stages. The clicked option must first appear among the conflict entries,
        /// either directly or through a "_none" prefix. If it does, the rule's other side must
        /// already be selected.
        /// </summary>
        private bool HasConflict(Conflict conflict, Option optionClicked)
        {
            bool exists = false;
            foreach (var item in conflict.ConflictFeatures)
            {
                // This test uses EndsWith, whereas ExpandConflictFeatures uses Contains. An entry
                // with "_none" in the middle is therefore matched only by the exact comparison
                // below.
                if (item.EndsWith("_none"))
                {
                    if (FindFeaturesByPrefix(item.Replace("_none", "")).Any(a => a.Id == optionClicked.OptionID))
                        exists = true;
                }
                // Both sides are trimmed, so stray spaces in manifest entries still match.
                if (optionClicked.OptionID.Trim() == item.Trim())
                    exists = true;
                if (exists)
                    break;
            }
            if (!exists)
            {
                return false;
            }
            // "*" (RulesInformation's mark) is a rule with no owning feature. In that case the other conflict
            // entries are checked against the current selection instead.
            if (conflict.FeatureId != "*")
            {
                string featureName = conflict.FeatureId;
                // An owner Id without '_' is checked by building an option for it against the
                // clicked option and asking whether the selection already holds that option.
                if (!featureName.Contains('_'))//Its params or bool etc
                {
                    if (ContainsOption(CreateOption(featureName, optionClicked)))
                    {
                        return true;
                    }
                }
                if (featureName.Contains('_'))//Its not a parameter
                {
                    // TrimEnd strips trailing underscores from the prefix. For example, an owner
                    // of "abc_none" becomes the prefix "abc" and is then intersected with the Ids
                    // of the other selected options.
                    if (FindFeatureIdsByPrefix(featureName.Replace("_none", "").TrimEnd('_')).Intersect(CollectOptionIds(optionClicked).Distinct()).Count() > 0)
                    {
                        return true;
                    }
                }
            }
            if (conflict.FeatureId == "*")
            {
                // With no owning feature, the rule only fires if the selection already holds one
                // of the listed entries, or some member of a "_none" prefix group.
                List<string> selectedOptionIds = new List<string>(CollectOptionIds(optionClicked).Distinct());
                foreach (string item in conflict.ConflictFeatures)
                {
                    if (item.EndsWith("_none"))
                    {
                        if (FindFeatureIdsByPrefix(item.Replace("_none", "")).Intersect(selectedOptionIds).Count() > 0)
                        {
                            return true;
                        }
                    }
                    if (selectedOptionIds.Contains(item))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the Ids of all system options, plus robot options on every robot except the
        /// clicked option's own robot. A second option on the same robot therefore does not count
        /// as already selected.
        /// </summary>
        private IEnumerable<string> CollectOptionIds(Option optionClicked)
        {
            List<string> selectedOptions = new List<string>();
            foreach (SystemOption item in this.selectedOption.GetSysOptions())
            {
                selectedOptions.Add(item.OptionID);
            }
            RobotOption currentRobotOption = new RobotOption();
            currentRobotOption.RobotIndex = 1;
            // The exact type comparison means a subclass of RobotOption is not recognised. In that
            // case the default robot index 1 is excluded instead.
            if (optionClicked.GetType() == typeof(RobotOption))
            {
                currentRobotOption = (RobotOption)optionClicked;
            }
            foreach (RobotOption item in this.selectedOption.GetRobotOptions().Where(a => a.RobotIndex != currentRobotOption.RobotIndex))
            {
                selectedOptions.Add(item.OptionID);
            }
            return selectedOptions;
        }

        /// <summary>
        /// Searches only the manifests whose product Id is a prefix of id and returns the first
        /// exact match. It returns null when none matches.
        /// </summary>
        private FeatureInformation FindFeature(string id)
        {
            foreach (ProductManifestReader item in ManifestReaders)
            {
                if (id.StartsWith(item.ProductInfo.Id))
                {
                    foreach (FeatureInformation itemSP in item.FeaturesInfo)
                    {
                        if (itemSP.Id.Equals(id))
                        {
                            return itemSP;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same product filter as FindFeature, but collects every feature whose Id starts
        /// with id from all matching manifests, not just the first.
        /// </summary>
        private IEnumerable<FeatureInformation> FindFeaturesByPrefix(string id)
        {
            List<FeatureInformation> features = new List<FeatureInformation>();
            foreach (var item in ManifestReaders)
            {
                if (id.StartsWith(item.ProductInfo.Id))
                {
                    foreach (var itemSP in item.FeaturesInfo)
                    {
                        if (itemSP.Id.StartsWith(id))
                        {
                            features.Add(itemSP);
                        }
                    }
                }
            }
            return features;
        }

        private IEnumerable<string> FindFeatureIdsByPrefix(string id)
        {
            List<string> featureIds = new List<string>();
            foreach (var item in ManifestReaders)
            {
                if (id.StartsWith(item.ProductInfo.Id))
                {
                    foreach (var itemSP in item.FeaturesInfo)
                    {
                        if (itemSP.Id.StartsWith(id))
                        {
                            featureIds.Add(itemSP.Id);
                        }
                    }
                }
            }
            return featureIds;
        }

        /// <summary>
        /// Returns the first non-null dependency found, in manifest order, or null if no manifest
        /// defines one.
        /// </summary>
        private Dependency FindDependency(Feature feature)
        {
            Dependency dependency = new Dependency();
            foreach (var item in ManifestReaders)
            {
                dependency = item.RulesInfo.GetDependency(feature.FeatureId);
                if (dependency != null)
                {
                    return dependency;
                }
            }
            return null;
        }

        /// <summary>
        /// Options outside the "hs210" prefix are always allowed. For the others, a limit of zero
        /// or less blocks selection. Otherwise the count of selected robot options matched by the
        /// second prefix test, plus this one, must not exceed the limit. For example, with a limit
        /// of 2 and one option already selected, 1 + 1 = 2 is allowed.
        /// </summary>
        private bool CanSelectOption(Option optionbutton)
        {
            if (optionbutton.OptionID.StartsWith("hs210")  )
            {
                if (licenseManagerObject.GetLicenseLimit(optionbutton.OptionID) <= 0)
                {
                    return false;
                }
                else if ((selectedOption.GetRobotOptions().Count(a => a.OptionID.StartsWith("HS210")) + 1) <= licenseManagerObject.GetLicenseLimit(optionbutton.OptionID))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when adding one more robot with this exact Id would go past licenseLimit.
        /// For example, with 3 already selected and a limit of 3, 4 &gt; 3 gives true.
        /// </summary>
        private bool CanAddRobot(string optionId, int licenseLimit)
        {
            if ((selectedOption.GetRobotOptions().Count(a => a.OptionID == optionId) + 1) > licenseLimit)
                return true;
            return false;
        }

        /// <summary>
        /// Returns conflicting feature Ids that are currently selected, deduplicated, in first-seen
        /// order. Each manifest's rules may contribute one conflict for the feature.
        /// </summary>
        public ICollection<string> GetConflictFeatures(string feature, int selectionDBIndex)
        {
            List<FeatureInformation> allFeatures = new List<FeatureInformation>();
            foreach (ProductManifestReader item in ManifestReaders)
            {
                allFeatures.AddRange(item.FeaturesInfo);
            }
            List<Conflict> conflicts = new List<Conflict>();
            List<string> validConflicts = new List<string>();
            foreach (ProductManifestReader item in ManifestReaders)
            {
                    Conflict temp = item.RulesInfo.GetConflicts(feature);
                    if (temp != null)
                        conflicts.Add(temp);
            }

            List<string> conflictString;
            foreach (var temp in conflicts)
            {
                foreach (var conflictValue in temp.ConflictFeatures)
                {
                    if (conflictValue.Contains("_none"))// remove all the products of similar categories
                    {
                        conflictString = new List<string>();
                        // The text before "_none" names the category. It is matched as a
                        // prefix against the features of all products.
                        string[] str = conflictValue.Split(new string[] { "_none" }, StringSplitOptions.None);

                        // Unlike FindFeaturesByPrefix, this prefix match runs over the features of
                        // every manifest, with no product-Id filter.
                        foreach (FeatureInformation info in allFeatures)
                        {
                            if (info.Id.StartsWith(str[0]))
                            {
                                conflictString.Add(info.Id);
                            }
                        }
                        foreach (string item in conflictString)
                        {
                            try
                            {
                                bool isValid;
                                // For selection index 0, robot-classified features count as
                                // selected if they are in any group. All other features are
                                // checked against the given selection index.
                                if (GetFeatureInformation(item).Classification == FeatureType.Robot && selectionDBIndex == 0)
                                    isValid = IsFeatureInAnyGroup(item);
                                else
                                    isValid = IsFeatureSelected(item, selectionDBIndex);
                                if (!isValid)
                                    continue;
                            }
                            catch (OptionManagerException)
                            {
                                continue;
                            }
                            // The Contains check keeps each Id once even when several rules or
                            // prefixes produce it.
                            if (!validConflicts.Contains(item))
                                validConflicts.Add(item);
                        }
                    }
                    else
                    {
                        // A plain entry goes through the same selection test and exception
                        // handling as each member of a "_none" group.
                        try
                        {
                            bool isValid;
                            if (GetFeatureInformation(conflictValue).Classification == FeatureType.Robot && selectionDBIndex == 0)
                                isValid = IsFeatureInAnyGroup(conflictValue);
                            else
                                isValid = IsFeatureSelected(conflictValue, selectionDBIndex);
                            if (!isValid)
                                continue;
                        }
                        catch (OptionManagerException)
                        {
                            continue;
                        }
                        if (!validConflicts.Contains(conflictValue))
                            validConflicts.Add(conflictValue);
                    }
                }
            }
            return validConflicts;
        }
    }
}
