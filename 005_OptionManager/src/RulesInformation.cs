#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.XPath;

#endregion

namespace OptionManager
{
    /// <summary>
    ///     Rules of the Advanced Option Manager
    /// </summary>
    public class RulesInformation
    {
        internal IEnumerable<string> Features;
        public List<Dependency> dependenciesDB = new List<Dependency>();
        public List<Conflict> conflictsDB = new List<Conflict>();

        /// <summary>
        /// Instances are only created through GetConstraintsInformation, which fills Features,
        /// dependenciesDB and conflictsDB.
        /// </summary>
        private RulesInformation()
        {
        }

        /// <summary>
        ///     Get the constraint information from product manifest file
        /// </summary>
        /// <param name="productManifestFilePath">Path of the product manifest file</param>
        /// <returns>RulesInformation object with the Dependecies and Conflicts information</returns>
        /// <exception cref="OptionManagerException">Ocurring when it cannot get the RulesInformation</exception>
        public static RulesInformation GetConstraintsInformation(string productManifestFilePath)
        {
            // Every failure, including an I/O or XML error, leaves here as an
            // OptionManagerException that carries only the original message.
            try
            {
                var productManifest = Utility.ReadXmlFile(productManifestFilePath);

                return ReadRules(productManifest);
            }
            catch (Exception e)
            {
                throw new OptionManagerException(e.Message);
            }
        }

        private static RulesInformation ReadRules(IXPathNavigable productManifest)
        {
            try
            {
                var ruleInformationDB = new RulesInformation();
                // Features is materialised first because every wildcard in Dependencies and
                // Conflicts is expanded against it.
                ruleInformationDB.Features = FeatureInformation.GetFeatures(productManifest).ToList();
                foreach (
                    XPathNavigator dependenciesInformationNavigator in
                        productManifest.CreateNavigator().Select("//Dependencies/Feature"))
                {
                    var currentFeature = dependenciesInformationNavigator.GetAttribute("id", "");
                    // Feature nodes with an empty or missing id are skipped entirely.
                    if (!string.IsNullOrEmpty(currentFeature))
                    {
                        var requiredFeatures = dependenciesInformationNavigator.Select("RequiredFeature");
                        var optDependenciesInformation = dependenciesInformationNavigator.Select("OptionalDependency");
                        var featuresList = new List<string>();
                        var currentFeatureLength = currentFeature.Length;
                        if (currentFeature.Contains("*"))
                        {
                            string[] featureSplit;
                            // A wildcard pattern is accepted only when "*" is its last character,
                            // so "Tools.*" passes and "Tools.*.Extra" is rejected. This exception
                            // is caught below and rethrown as a new OptionManagerException that
                            // keeps only the message.
                            if (currentFeature.Substring(currentFeatureLength - 1) != "*")
                            {
                                throw new OptionManagerException("The valid syntax is:" + currentFeature);
                            }

                            // Only the text before the first '.' is kept as the prefix. Any known
                            // feature that contains it anywhere (case-sensitive) is selected, so
                            // "Tools.*" selects both "Tools.Editor" and "DevTools.Debug".
                            featureSplit = currentFeature.Split('.');
                            foreach (var feature in ruleInformationDB.Features)
                            {
                                // A pattern that matches no known feature leaves featuresList
                                // empty, so the Dependencies entry adds nothing.
                                if (feature.Contains(featureSplit[0]))
                                {
                                    featuresList.Add(feature);
                                }
                            }
                        }
                        else
                        {
                            featuresList.Add(currentFeature);
                        }

                        foreach (var feature in featuresList)
                        {
                            // A Feature node with no RequiredFeature children adds no required
                            // entry for this feature.
                            if (requiredFeatures.Count != 0)
                            {
                                var dependency = GetDependenciesInformation(feature, requiredFeatures,
                                    ruleInformationDB,
                                    ruleInformationDB.Features, true);

                                // existingIndex ends as the index of the first entry whose
                                // FeatureId matches case-insensitively. Only when existsFeature is
                                // true is it a valid index into dependenciesDB.
                                var existingIndex = 0;
                                var existsFeature = false;
                                foreach (var existingDependency in ruleInformationDB.dependenciesDB)
                                {
                                    if (
                                        existingDependency.FeatureId.ToLower(
                                            CultureInfo.InvariantCulture) ==
                                        feature.ToLower(CultureInfo.InvariantCulture))
                                    {
                                        existsFeature = true;
                                        break;
                                    }
                                    existingIndex++;
                                }
                                // Each feature keeps a single Dependency entry. Rules from later
                                // Dependencies/Feature nodes, or from several wildcards that
                                // expand to the same feature, are appended to that entry rather
                                // than added as a second entry. Duplicates are not removed.
                                if (existsFeature)
                                {
                                    foreach (var featureId in dependency.DependencyAndFeatures)
                                    {
                                        ruleInformationDB.dependenciesDB[existingIndex].DependencyAndFeatures.Add
                                            (featureId);
                                    }
                                    foreach (var featureId in dependency.DependencyORFeatures)
                                    {
                                        ruleInformationDB.dependenciesDB[existingIndex].DependencyORFeatures.Add
                                            (featureId);
                                    }
                                }
                                else
                                ruleInformationDB.dependenciesDB.Add(dependency);
                            }

                            // Optional dependencies are merged into the same entry as the required
                            // ones. Because of this, one Dependency can hold both
                            // DependencyAndFeatures and DependencyORFeatures.
                            if (optDependenciesInformation.Count != 0)
                            {
                                var dependency = GetDependenciesInformation(feature, optDependenciesInformation,
                                    ruleInformationDB,
                                    ruleInformationDB.Features, false);

                                var existingIndex = 0;
                                var existsFeature = false;
                                foreach (var existingDependency in ruleInformationDB.dependenciesDB)
                                {
                                    if (
                                        existingDependency.FeatureId.ToLower(
                                            CultureInfo.InvariantCulture) ==
                                        feature.ToLower(CultureInfo.InvariantCulture))
                                    {
                                        existsFeature = true;
                                        break;
                                    }
                                    existingIndex++;
                                }
                                if (existsFeature)
                                {
                                    foreach (var featureId in dependency.DependencyAndFeatures)
                                    {
                                        ruleInformationDB.dependenciesDB[existingIndex].DependencyAndFeatures.Add
                                            (featureId);
                                    }
                                    foreach (var featureId in dependency.DependencyORFeatures)
                                    {
                                        ruleInformationDB.dependenciesDB[existingIndex].DependencyORFeatures.Add
                                            (featureId);
                                    }
                                }
                                else
                                ruleInformationDB.dependenciesDB.Add(dependency);
                            }
                        }
                    }
                }
                // Every Conflicts element anywhere in the document produces one Conflict, even
                // when it has no RequiredFeature children.
                foreach (XPathNavigator conflictsInformation in productManifest.CreateNavigator().Select("//Conflicts"))
                {
                    var newConflict = new Conflict();
                    var featureIdConflict = conflictsInformation.GetAttribute("id", "");
                    // A Conflicts node without an id is stored under the FeatureId "*".
                    // GetConflicts then gives each listed feature the others as conflicts.
                    newConflict.FeatureId = string.IsNullOrEmpty(featureIdConflict) ? "*" : featureIdConflict;
                    foreach (XPathNavigator conflictingFeatures in conflictsInformation.Select("RequiredFeature"))
                    {
                        var conflictInformation = conflictingFeatures.GetAttribute("id", "");
                        var conflictIdLength = conflictInformation.Length;
                        if (conflictInformation.Contains("*"))
                        {
                            string[] featureSplit;
                            // Same rule as for dependencies: a "*" anywhere but at the end rejects
                            // the whole manifest.
                            if (conflictInformation.Substring(conflictIdLength - 1) != "*")
                                throw new OptionManagerException("The valid syntax is:" + conflictInformation);
                            featureSplit = conflictInformation.Split('.');
                            foreach (var feature in ruleInformationDB.Features)
                            {
                                // Every known feature that does not contain the prefix adds the
                                // raw pattern text once, so the unexpanded wildcard also ends up
                                // in ConflictFeatures. GetConflicts depends on this stored "*"
                                // text for its wildcard checks.
                                if (feature.Contains(featureSplit[0]))
                                {
                                    if (!newConflict.ConflictFeatures.Contains(feature))
                                        newConflict.ConflictFeatures.Add(feature);
                                }
                                else if (!newConflict.ConflictFeatures.Contains(conflictInformation))
                                    newConflict.ConflictFeatures.Add(conflictInformation);
                            }
                        }
                        else
                            newConflict.ConflictFeatures.Add(conflictInformation);
                    }
                    ruleInformationDB.conflictsDB.Add(newConflict);
                }
                return ruleInformationDB;
            }
            catch (Exception e)
            {
                throw new OptionManagerException(e.Message);
            }
        }

        /// <summary>
        ///     Gets a new instance of Dependency, this new instance holds the information of the dependencies and optional
        ///     dependency of the current feature, required is true if the function will return dependencies info and false if
        ///     it will return optional dependencies info
        /// </summary>
        /// <param name="currentFeature">Feature identifier the dependency belongs to</param>
        /// <param name="dependenciesInformationNavigators">Nodes holding the dependent features</param>
        /// <param name="ruleInformationDb">Rules being read</param>
        /// <param name="featuresInformation">All known feature identifiers</param>
        /// <param name="required">True for required dependencies, false for optional ones</param>
        /// <returns>The dependency information of the current feature</returns>
        private static Dependency GetDependenciesInformation(string currentFeature,
            XPathNodeIterator dependenciesInformationNavigators,
            RulesInformation ruleInformationDb, IEnumerable<string> featuresInformation, bool required)
        {
            var featureIds = new List<string>();
            var newDependency = new Dependency();
            newDependency.FeatureId = currentFeature;
            // Every matched id is added to one flat list. The required flag only decides whether
            // that list becomes the AND list (required) or the OR list (optional).
            foreach (XPathNavigator requiredFeature in dependenciesInformationNavigators)
            {
                var dependencyId = requiredFeature.GetAttribute("id", "");

                var dependencyIdLength = dependencyId.Length;
                var isWildCharacter = false;
                List<string> listfeature = new List<string>();
                // An empty or missing id has Length 0 and no "*", so it is added as a literal
                // empty entry. Substring(Length - 1) is only reached when "*" is present, so
                // Length is at least 1 there.
                if (dependencyId.Contains("*"))
                {
                    string[] dependencyIdSplit;
                    if (dependencyId.Substring(dependencyIdLength - 1) != "*")
                    {
                        throw new OptionManagerException("The valid syntax is:" + dependencyId);
                    }
                    dependencyIdSplit = dependencyId.Split('.');
                    foreach (var feature in featuresInformation)
                    {
                        if (feature.Contains(dependencyIdSplit[0]))
                        {
                            listfeature.Add(feature);
                        }
                    }
                    // For a wildcard, only the expanded features are added and never the pattern
                    // text itself, even when nothing matched.
                    isWildCharacter = true;
                }
                foreach (var temp in listfeature)
                {
                    featureIds.Add(temp);
                }

                if (!isWildCharacter)
                {
                    featureIds.Add(dependencyId);
                }


            }

            if (required)
                newDependency.DependencyAndFeatures = featureIds;
            else
                newDependency.DependencyORFeatures = featureIds;
            return newDependency;
        }

        /// <summary>
        ///     Get The constraint information from Product manifest memory stream in BPM 
        /// </summary>
        /// <param name="productManifest">Product manifest input stream </param>
        /// <returns>Rule information object with the Dependecies and Conflicts information</returns>
        /// <exception cref="OptionManagerException">Ocurring when it cannot get the RulesInformation</exception>
        public static RulesInformation GetConstraintsInformation(MemoryStream productManifest)
        {
            try
            {
                var productManifestXpathNavigable = Utility.ReadXmlFile(productManifest);

                return ReadRules(productManifestXpathNavigable);
            }
            catch (Exception e)
            {
                throw new OptionManagerException(e.Message);
            }
        }

        /// <summary>
        /// The comparison uses the invariant culture and ignores case, the same way GetDependency
        /// compares.
        /// </summary>
        private static bool CheckifFeatureExists(ICollection<Dependency> dependenciesDB, string feature)
        {
            foreach (var temp in dependenciesDB)
            {
                {
                    if (temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == feature.ToLower(CultureInfo.InvariantCulture))
                        return true;
                }
            }

            return false;
        }



        /// <summary>
        ///     Get dependency information of the selected feature
        /// </summary>
        /// <param name="featureId">Current selected Feature identifier</param>
        /// <returns>A Dependency object with all the dependencies information</returns>
        /// <exception cref="ArgumentException">Occurring when the feature id is empty or null</exception>
        public Dependency GetDependency(string featureId)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                throw new ArgumentException("The feature id cannot be empty or null");
            }

            // Returns the first entry that matches case-insensitively. ReadRules keeps at most one
            // entry per feature.
            foreach (var temp in dependenciesDB)
            {
                if (temp.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                {
                    return temp;
                }
            }

            // Null means the feature has no required or optional dependencies. It does not mean
            // the feature is unknown.
            return null;
        }

        /// <summary>
        ///     Get the conflict information of the selected feature
        /// </summary>
        /// <param name="featureId">Current selectedFeature identifier</param>
        /// <returns>A Conflict object with all the conflict information</returns>
        /// <exception cref="ArgumentException">Occurring when the feature id is empty or null</exception>
        public Conflict GetConflicts(string featureId)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                throw new ArgumentException("The feature id cannot be empty or null");
            }

            List<Conflict> conflictingFeatures = new List<Conflict>();
            foreach (var conflict in conflictsDB)
            {
                // An exact, case-insensitive owner match takes the conflict as it is. Checking
                // continues with the next Conflict.
                if (conflict.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                {
                    conflictingFeatures.Add(conflict);
                    continue;
                }

                // When the owner is a wildcard such as "Tools.*", any featureId containing the
                // prefix "Tools" gets a copy of its conflicts under its own id.
                if (conflict.FeatureId.Contains("*"))
                {
                    String[] parentFeature = conflict.FeatureId.Split('.');
                    if (
                        featureId.Contains(parentFeature[0]))
                    {
                        Conflict parentConflict = new Conflict();
                        parentConflict.FeatureId = featureId;
                        foreach (string conflictingFeature in conflict.ConflictFeatures)
                        {
                            parentConflict.ConflictFeatures.Add(conflictingFeature);
                        }
                        conflictingFeatures.Add(parentConflict);
                        continue;
                    }
                }

                foreach (var conflictFeature in conflict.ConflictFeatures)
                {
                    // Wildcard entries in ConflictFeatures are only evaluated for the global "*"
                    // owner. For any other owner the entry is skipped and the list's expanded
                    // features are still checked.
                    if (conflictFeature.Contains("*"))
                    {
                        if (conflict.FeatureId.ToLower(CultureInfo.InvariantCulture) != "*")
                        {
                            continue;
                        }
                        String[] conflictFeatureSplit = conflictFeature.Split('.');
                        if (featureId.Contains(conflictFeatureSplit[0]))
                        {
                            conflictingFeatures.Add(conflict);
                            break;
                        }
                        continue;
                    }
                    // When featureId itself appears in a conflict's list, the conflict is reported
                    // from the other side. The owning features then become conflicts of featureId.
                    if (conflictFeature.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
                    {
                        // For a wildcard owner, each known feature matching its prefix is added as
                        // a conflicting feature, together with the list's own entries. A rule
                        // without an owner ("*") is a plain set: its other entries conflict.
                        if (conflict.FeatureId.Contains("*") && conflict.FeatureId != "*")
                        {
                            List<string> tempListOfconflctFeatures = new List<string>();
                            foreach (string conflictingFeature in conflict.ConflictFeatures)
                            {
                                tempListOfconflctFeatures.Add(conflictingFeature);
                            }
                            String[] conflictFeatureSplit = conflict.FeatureId.Split('.');
                            foreach (string featureTemp in Features)
                            {
                                if (featureTemp.Contains(conflictFeatureSplit[0]))
                                {
                                    Conflict conflicttemp = new Conflict();
                                    conflicttemp.FeatureId = "*";
                                    conflicttemp.ConflictFeatures = tempListOfconflctFeatures;
                                    conflicttemp.ConflictFeatures.Add(featureTemp);
                                    conflictingFeatures.Add(conflicttemp);
                                }
                            }
                            continue;
                        }
                        conflictingFeatures.Add(conflict);
                        break;
                    }
                }
            }

            // Null means no conflict rule mentions featureId.
            if (conflictingFeatures.Count != 0)
            {
                return GetConflictsInformation(conflictingFeatures, featureId);
            }

            return null;
        }

        /// <summary>
        /// Merges every collected conflict, with its owner unless that is featureId or "*", into a
        /// single Conflict for featureId. The exact featureId string is left out and duplicates are
        /// dropped. Both comparisons are ordinal and case-sensitive, unlike the matching in
        /// GetConflicts.
        /// </summary>
        private Conflict GetConflictsInformation(IEnumerable<Conflict> conflictingFeatures, string featureId)
        {
            var newConflict = new Conflict();
            newConflict.FeatureId = featureId;

            foreach (var conflict in conflictingFeatures)
            {
                if (conflict.FeatureId != featureId && conflict.FeatureId != "*" && !newConflict.ConflictFeatures.Contains(conflict.FeatureId))
                {
                    newConflict.ConflictFeatures.Add(conflict.FeatureId);
                }
                foreach (var feature in conflict.ConflictFeatures)
                {
                    if (feature != featureId)
                    {
                        if (!newConflict.ConflictFeatures.Contains(feature))
                        {
                            newConflict.ConflictFeatures.Add(feature);
                        }
                    }
                }
            }
            return newConflict;
        }
    }
}
