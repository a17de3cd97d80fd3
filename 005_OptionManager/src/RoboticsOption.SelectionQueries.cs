/*
 * Answers questions about the current feature selections: which features conflict with a given
 * feature, whether and how often a feature is selected, whether a feature's dependency rule is
 * unmet, and whether features are licensed. Selection state lives in FeatureLists, indexed by
 * selection index; index 0 is where system-classified features are looked up, and indices 1 to 5
 * are the per-list selections that the count helpers scan. Manifest rules come from each reader in
 * ManifestReaders, and license data comes from licenseManagerObject. GetDependency combines
 * IsFeatureSelected and IsFeatureInAnyGroup to decide whether a rule is already satisfied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LicenseManager;
using System.Collections;
using System.Globalization;

namespace OptionManager
{
    public partial class RoboticsOption
    {
        #region new implementation

        /// <summary>
        /// It is concerned with the fact that which feature is conflicting with the provided feature and at the time finds
        /// the relevant configurationIds (RA_Fs_.....) from the linked document feature to show in OptionManager Window
        /// </summary>
        /// <param name="feature">Feature</param>
        internal ICollection<string> GetAllConflictFeatures(string feature)
        {
            // Collects every feature known to any manifest reader, so that wildcard conflict
            // entries below can be matched against the full set of ids.
            List<FeatureInformation> allFeatures = new List<FeatureInformation>();

            foreach (ProductManifestReader node in ManifestReaders)
            {
                allFeatures.AddRange(node.FeaturesInfo);
            }

            List<Conflict> conflicts = new List<Conflict>();

            // Each reader contributes at most one Conflict for the feature; readers returning null
            // are skipped.
            foreach (ProductManifestReader node in ManifestReaders)
            {
                Conflict conflict = node.RulesInfo.GetConflicts(feature);

                if (conflict != null)
                {
                    conflicts.Add(conflict);
                }
            }

            List<string> CompleteConflictFeatures = new List<string>();

            foreach (Conflict conflict in conflicts)
            {
                foreach (string confFeatures in conflict.ConflictFeatures)
                {
                    #region Updating the conflicts properly

                    // A wildcard entry keeps only the text before its first underscore and matches
                    // any known id that contains that text anywhere, not only as a prefix. For
                    // example, "AB_*" gives "AB", which matches both "AB_1" and "XAB_2".
                    if (confFeatures.Contains("*"))
                    {
                        List<string> conflictFeatures = new List<string>();

                        string[] val = confFeatures.Split(new char[] { '_' });

                        foreach (FeatureInformation featureInfo in allFeatures)
                        {
                            if (featureInfo.Id.Contains(val[0]))
                            {
                                conflictFeatures.Add(featureInfo.Id);
                            }
                        }

                        foreach (string conflictId in conflictFeatures)
                        {
                            if (!CompleteConflictFeatures.Contains(conflictId))
                            {
                                CompleteConflictFeatures.Add(conflictId);
                            }
                        }
                    }
                    else
                    {
                        // Duplicates are dropped here and in the wildcard branch, so each id
                        // appears once, in the order first seen.
                        if (!CompleteConflictFeatures.Contains(confFeatures))
                        {
                            CompleteConflictFeatures.Add(confFeatures);
                        }
                    }

                    #endregion Updating the conflicts properly
                }
            }

            // Empty when no reader reports a conflict for the feature.
            return CompleteConflictFeatures;
        }


        #region new implementation

        /// <summary>
        /// Counts how many of lists 1 to 5 contain the feature, counting only when the feature
        /// requires a license, and reports whether that count has reached the license limit. For
        /// example, with a limit of 2 and the feature in lists 1 and 3, the count is 2 and the
        /// result is true.
        /// </summary>
        private bool IsWithinLicenseLimit(string enumerableFeatureType)
        {
            int count = licenseManagerObject.GetLicenseLimit(enumerableFeatureType);

            FeatureInformation myNodewiseFeatureSelection = GetFeatureInformation(enumerableFeatureType);

            // A limit of zero always yields false, before any list is scanned.
            if (count == 0)
            {
                return false;
            }

            int maximumPermissibleCount = 0;

            for (int selectionDBIndex = 1; selectionDBIndex <= 5; selectionDBIndex++)
            {
                foreach (Feature featureInformation in FeatureLists[selectionDBIndex])
                {
                    if (featureInformation.FeatureId.ToLower(CultureInfo.InvariantCulture) == enumerableFeatureType.ToLower(CultureInfo.InvariantCulture) &&
                        (myNodewiseFeatureSelection.IsRequiresLicense == true))
                    {
                        maximumPermissibleCount += 1;
                        // Break stops at the first match, so each list adds at most one, no matter
                        // how many entries it holds.
                        break;
                    }
                }
            }

            if (maximumPermissibleCount >= count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts the lists from 1 to 5 that contain the feature (list 0 is not counted) and
        /// compares with &gt;=. For example, count 2 with the feature in lists 1 and 4 gives true.
        /// </summary>
        private bool
IsFeatureCountAtLeast(string featureId, int count)
        {
            int robotCount = 0;

            for (int selectionDBIndex = 1; selectionDBIndex <= 5; selectionDBIndex++)
            {
                foreach (Feature selected in FeatureLists[selectionDBIndex])
                {
                    if (selected.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                    {
                        robotCount += 1;
                        break;
                    }
                }
            }

            if (robotCount >= count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same per-list count as IsFeatureCountAtLeast but compared strictly: count 2 with the
        /// feature in exactly two lists gives false.
        /// </summary>
        private bool IsFeatureCountAbove(string featureId, int count)
        {
            int robotCount = 0;

            for (int selectionDBIndex = 1; selectionDBIndex <= 5; selectionDBIndex++)
            {
                foreach (Feature selected in FeatureLists[selectionDBIndex])
                {
                    if (selected.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                    {
                        robotCount += 1;
                        break;
                    }
                }
            }

            if (robotCount > count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans every list, including index 0, and returns true as soon as any list holds the id,
        /// compared case-insensitively.
        /// </summary>
        private bool
IsFeatureInAnyGroup(string featureId)
        {
            return this.FeatureLists.Any(
                (features) =>
                {
                    foreach (Feature selected in features)
                    {
                        if (selected.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                        {
                            return true;
                        }
                    }

                    return false;
                });
        }

        /// <summary>
        /// The index argument only decides the early false when that list is null. The search then
        /// covers every list and needs both a case-insensitive id match and an equal RobotNumber.
        /// </summary>
        private bool
HasSameFeatureOnRobot(Feature feature, int selctionDBIndex)
        {
            var featureSelectionInfo = FeatureLists[selctionDBIndex];

            if (featureSelectionInfo == null)
            {
                return false;
            }

            for (int selectionDBIndex = 0; selectionDBIndex < FeatureLists.Count(); selectionDBIndex++)
            {
                foreach (Feature selected in FeatureLists[selectionDBIndex])
                {
                    if (selected.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.FeatureId.ToLower(CultureInfo.InvariantCulture))
                    {
                        if (selected.RobotNumber == feature.RobotNumber)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks in the given list first and then falls back to list 0, so a feature selected at
        /// index 0 counts as selected for every index. A null list at the given index returns false
        /// without checking list 0.
        /// </summary>
        private bool
IsFeatureSelected(string featureId, int selctionDBIndex)
        {
            var featureSelectionInfo = FeatureLists[selctionDBIndex];

            if (featureSelectionInfo == null)
            {
                return false;
            }

            foreach (Feature selected in featureSelectionInfo)
            {
                if (selected.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                {
                    return true;
                }
            }

            if (FeatureLists[0] != null)
            {
                foreach (Feature selected in FeatureLists[0])
                {
                    if (selected.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the feature's dependency rule when it is unmet, and null when no reader defines
        /// one or the rule is satisfied. The first reader that returns a dependency wins. Null or
        /// empty ids throw ArgumentException.
        /// </summary>
        internal Dependency GetDependency(string feature, int selectionDBIndex)
        {
            if (String.IsNullOrEmpty(feature))
            {
                throw new ArgumentException("Feature string should not be empty for getting dependency");
            }

            FeatureType featureType = GetFeatureInformation(feature).Classification;

            // System-classified features are always judged against list 0, whatever index the
            // caller passed.
            if (featureType == FeatureType.System)
            {
                selectionDBIndex = 0;
            }

            Dependency dependency = null;

            foreach (ProductManifestReader product in ManifestReaders)
            {
                Dependency productDependency = product.RulesInfo.GetDependency(feature);

                if (productDependency != null)
                {
                    dependency = productDependency;
                    break;
                }
            }

            if (dependency == null)
            {
                return null;
            }

            bool isSelected = false;

            foreach (string andFeature in dependency.DependencyAndFeatures)
            {
                // At index 0, a robot-classified prerequisite is satisfied if it appears in any
                // list.
                if (this.GetFeatureInformation(andFeature).Classification == FeatureType.Robot && selectionDBIndex == 0)
                {
                    isSelected = this.IsFeatureInAnyGroup(andFeature);
                }
                else
                {
                    isSelected = this.IsFeatureSelected(andFeature, selectionDBIndex);
                }

                if (isSelected == false)
                {
                    // At a nonzero index, a missing AND prerequisite is forgiven only when list 0
                    // holds it. Otherwise the first missing one returns the dependency at once.
                    if (selectionDBIndex != 0)
                    {
                        if (this.IsFeatureSelected(andFeature, 0) == true)
                        {
                            isSelected = false;
                        }
                        else
                        {
                            return dependency;
                        }
                    }
                    else
                    {
                        return dependency;
                    }
                }
            }

            // Reset so that the AND results do not carry into the OR check. With no OR features
            // the value stays false, and the empty-list check below then returns null.
            isSelected = false;

            foreach (string orFeature in dependency.DependencyORFeatures)
            {
                if (this.GetFeatureInformation(orFeature).Classification == FeatureType.Robot && selectionDBIndex == 0)
                {
                    isSelected = this.IsFeatureInAnyGroup(orFeature);
                }
                else
                {
                    isSelected = this.IsFeatureSelected(orFeature, selectionDBIndex);
                }

                if (isSelected == true)
                {
                    break;
                }

                // As with the AND features, an OR feature found in list 0 satisfies the rule at a
                // nonzero index.
                if (selectionDBIndex != 0)
                {
                    if (this.IsFeatureSelected(orFeature, 0) == true)
                    {
                        isSelected = true;

                        break;
                    }
                }
            }

            if (isSelected)
            {
                return null;
            }

            // Reached only when no OR feature is selected. An empty OR list means the AND features
            // alone decided, so null is returned. For example, AND {A} and OR {B, C}, with only A
            // selected, returns the dependency.
            if (dependency.DependencyORFeatures.Count == 0)
            {
                return null;
            }

            return dependency;
        }

        /// <summary>
        /// Internal features come first, then the lists in index order. The duplicate check here is
        /// case-sensitive, unlike the id comparisons elsewhere in this class.
        /// </summary>
        private List<string> GetDistinctFeatureIds()
        {
            List<string> features = new List<string>();

            foreach (Feature feature in GetInternalFeatures())
            {
                if (!features.Contains(feature.FeatureId))
                {
                    features.Add(feature.FeatureId);
                }
            }

            foreach (List<Feature> fea in this.FeatureLists)
            {
                foreach (Feature f in fea)
                {
                    if (!features.Contains(f.FeatureId))
                    {
                        features.Add(f.FeatureId);
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Fails on the first feature that requires a license the license manager does not grant;
        /// an empty selection returns true.
        /// </summary>
        internal bool HasLicense(DependencySelection dependencySelection)
        {
            foreach (Feature feature in dependencySelection.Selection)
            {
                if (GetFeatureInformation(feature.FeatureId).IsRequiresLicense == true && !this.licenseManagerObject.HasLicense(feature.FeatureId))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule as the DependencySelection overload, applied to bare feature ids.
        /// </summary>
        internal bool HasLicense(Queue<string> dependencySelection)
        {
            foreach (string feature in dependencySelection)
            {
                if (GetFeatureInformation(feature).IsRequiresLicense == true && !this.licenseManagerObject.HasLicense(feature))
                {
                    return false;
                }
            }
            return true;
        }

        internal bool IsFeatureAlreadySet(string featureId, int selectionDBIndex)
        {
            // Index 0 means any list: lists 0 through 5 are scanned, and null lists are skipped.
            if (selectionDBIndex == 0)
            {
                for (int index = 0; index <= 5; index++)
                {
                    var featureList = FeatureLists[index];

                    if (featureList == null)
                    {
                        continue;
                    }

                    foreach (Feature iterator in FeatureLists[index])
                    {
                        if (iterator.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                // A nonzero index checks only that list, with no fallback to list 0, unlike
                // IsFeatureSelected.
                var featureList = FeatureLists[selectionDBIndex];

                if (featureList == null)
                {
                    return false;
                }

                foreach (Feature iterator in FeatureLists[selectionDBIndex])
                {
                    if (iterator.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion new implementation
        #endregion
    }
}
