/*
 * Resolves selected robot features against the loaded product manifests: it finds robot package
 * names, filters features by product, tests product membership and finds conflict rules. All of it
 * reads ManifestReaders, and the feature-removal step also edits the per-robot FeatureLists.
 * Package lookups walk each reader's media contexts in order, keeping those whose feature id
 * matches and whose platform list holds the requested platform, Platform.All or Platform.Common.
 * Product lookups treat a reader as matching when its product name equals the given one ignoring
 * case and VersionMatch reports a match. GetConflicts merges the conflict rules of every reader
 * and reports only the first rule that applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OptionManager
{
    public partial class RoboticsOption
    {
        /// <summary>
        /// Removes the features this dependency lists, but only when the dependency's own feature
        /// is already set for that robot, and then removes the dependency's own feature. Every
        /// Feature taken out is put in removedFeatures, so the caller can see what went.
        /// </summary>
        private void RemoveDependentFeatures(Dependency dependency, int robotIndex, out System.Collections.Generic.HashSet<Feature> removedFeatures)
        {
            string id = dependency.FeatureId;
            // Assigned before the try, so the out parameter holds an empty set before any removal
            // starts.
            removedFeatures = new System.Collections.Generic.HashSet<Feature>();
            try
            {
                // When the dependency's own feature is not set, none of its listed features are
                // touched; only the loop further down runs.
                if (IsFeatureAlreadySet(id, robotIndex))
                {
                    foreach (string dependencyFeatureId in dependency.DependencyAndFeatures)
                    {
                        // Loops over a ToList copy, because matching entries are removed from
                        // FeatureLists[robotIndex] inside the loop.
                        foreach (Feature feature in FeatureLists[robotIndex].ToList())
                        {
                            // Ids are compared after invariant lower-casing, so "ABC" and "abc"
                            // match, and every entry with that id is removed, not just the first.
                            if (feature.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == dependencyFeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                            {
                                if (FeatureLists[robotIndex].Contains(feature))
                                {
                                    FeatureLists[robotIndex].Remove(feature);
                                    removedFeatures.Add(feature);
                                }
                            }
                        }
                    }
                }
                // Runs whether or not the check above passed, so the dependency's own feature is
                // removed whenever it is in the list.
                foreach (Feature selectedFeature in FeatureLists[robotIndex].ToList())
                {
                    if (selectedFeature.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == id.ToLower(
                        System.Globalization.CultureInfo.InvariantCulture))
                    {
                        if (FeatureLists[robotIndex].Contains(selectedFeature))
                        {
                            FeatureLists[robotIndex].Remove(selectedFeature);
                            removedFeatures.Add(selectedFeature);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure inside, such as a robotIndex outside FeatureLists or a null id,
                // surfaces as an OptionManagerException carrying the original message.
                throw new OptionManagerException("\r\nSome thing wrong in manifest:\n" + ex.Message + "\n");
            }
        }
        /// <summary>
        /// Returns the package of the first media context, in reader order and then context order,
        /// whose feature id and platforms both fit the request.
        /// </summary>
        public string GetRobotPackage(string id, Platform platformType)
        {
            // Slots 1 to 3 are set explicitly; slot 0 keeps default(Platform), so that value also
            // passes the Contains check. Platform.Common is not among the slots set here.
            Platform[] validPlatforms = new Platform[4];
            validPlatforms[1] = Platform.WINDOWS;
            validPlatforms[2] = Platform.X64;
            validPlatforms[3] = Platform.All;
            bool isValidPlatform = validPlatforms.Contains(platformType);
            if (!isValidPlatform || string.IsNullOrEmpty(id))
            {
                throw new System.ArgumentException("Feature name is null or invalid platform type.");
            }
            // An empty reader list is treated as an error rather than as "not found".
            if (ManifestReaders.Count == 0)
            {
                throw new OptionManagerException(
                    "Product information is not available.");
            }
            foreach (ProductManifestReader reader in ManifestReaders)
            {
                foreach (MediaInformationContext context in reader.MediaInfo.MediaContextInfo)
                {
                    // The id must match the context's FeatureId exactly; manifest and context
                    // order decide which package wins.
                    if (context.FeatureId == id)
                    {
                        // A context tagged Platform.All or Platform.Common applies to any
                        // requested platform, including one the caller names explicitly.
                        if (context.PlatformTypes.ToList().Contains(platformType) || context.PlatformTypes.Contains(Platform.All) || context.PlatformTypes.Contains(Platform.Common))
                        {
                            return context.RobotPackageName;
                        }
                    }
                }
            }
            // Reached when no context in any reader matches both the id and the platform.
            throw new OptionManagerException("\r\nRobot is not installed with desired-feature\n");
        }
        /// <summary>
        /// Collects the package names of every media context whose feature is currently selected
        /// and whose platforms fit, across all readers. Names are kept in order of first appearance
        /// without repeats; if contexts for features A and B both name package P, P is added once.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetRobotPackages(Platform platformType)
        {
            Platform[] validPlatforms = new Platform[4];
            validPlatforms[1] = Platform.WINDOWS;
            validPlatforms[2] = Platform.X64;
            validPlatforms[3] = Platform.All;
            bool isValidPlatform = validPlatforms.Contains(platformType);
            if (!isValidPlatform)
            {
                throw new System.ArgumentException("Invalid platform type.");
            }
            if (ManifestReaders.Count == 0)
            {
                throw new OptionManagerException("Product information is not available.");
            }
            // Ids here are compared with the list's own Contains, which is case-sensitive, unlike
            // the lower-cased comparisons elsewhere in this class.
            List<string> selectedFeatureIds = GetDistinctFeatureIds();
            List<string> packages = new List<string>();
            foreach (ProductManifestReader reader in ManifestReaders)
            {
                foreach (MediaInformationContext context in reader.MediaInfo.MediaContextInfo)
                {
                    if (selectedFeatureIds.Contains(context.FeatureId))
                    {
                        // The context is skipped unless its platform list holds the requested
                        // platform, Platform.All or Platform.Common.
                        if (!context.PlatformTypes.ToList().Contains(platformType) &&
                            !context.PlatformTypes.ToList().Contains(Platform.All) && !context.PlatformTypes.Contains(Platform.Common))
                        {
                            continue;
                        }
                        if (packages.Contains(context.RobotPackageName))
                        {
                            continue;
                        }
                        packages.Add(context.RobotPackageName);
                    }
                }
            }
            return packages;
        }
        /// <summary>
        /// Works like the overload above, but only readers whose product matches productId
        /// contribute. Every matching reader is scanned, so packages from several matching
        /// manifests are merged without repeats.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetRobotPackages(Platform platformType, ProductId productId)
        {
            Platform[] validPlatforms = new Platform[4];
            validPlatforms[1] = Platform.WINDOWS;
            validPlatforms[2] = Platform.X64;
            validPlatforms[3] = Platform.All;
            bool isValidPlatform = System.Linq.Enumerable.Contains<Platform>(validPlatforms, platformType);
            // A null productId is rejected here, before productId.Name or productId.Version is
            // read.
            if (!isValidPlatform || productId == null)
            {
                throw new System.ArgumentException("Feature name is null or invalid platform type.");
            }
            if (ManifestReaders.Count == 0)
            {
                throw new OptionManagerException(
                    "Product information is not available.");
            }
            System.Collections.Generic.List<string> selectedFeatureIds = GetDistinctFeatureIds();
            System.Collections.Generic.List<string> packages = new System.Collections.Generic.List<string>();
            foreach (ProductManifestReader reader in ManifestReaders)
            {
                // Built for every reader, including those whose name does not match.
                VersionMatch versionMatch = new VersionMatch(reader.ProductInfo.Version, productId.Version);
                // The product name must match in full, ignoring case, and the version must also
                // match.
                if (reader.ProductInfo.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                    productId.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    if (versionMatch.IsMatch)
                    {
                        foreach (MediaInformationContext context in reader.MediaInfo.MediaContextInfo)
                        {
                            if (selectedFeatureIds.Contains(context.FeatureId))
                            {
                                if (!context.PlatformTypes.ToList().Contains(platformType) &&
                                    !context.PlatformTypes.ToList().Contains(Platform.All) && !context.PlatformTypes.Contains(Platform.Common))
                                {
                                    continue;
                                }
                                if (!packages.Contains(context.RobotPackageName))
                                {
                                    packages.Add(context.RobotPackageName);
                                }
                            }
                        }
                    }
                }
            }
            return packages;
        }
        /// <summary>
        /// Keeps those given features that the first matching product's manifest lists, in input
        /// order. A feature is added once per manifest entry whose id it matches, so two entries
        /// with the same id give two copies.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<Feature> GetProductFeatures(ProductId pId, System.Collections.Generic.IEnumerable<Feature> allProductSelectedfeatures)
        {
            if (pId == null || allProductSelectedfeatures == null)
            {
                throw new
                       System.ArgumentException("Feature name is null or invalid platform type.");
            }
            // Stays null when no reader matches by name and version, which leads to the exception
            // below.
            ProductManifestReader matchedReader = null;
            foreach (ProductManifestReader reader in ManifestReaders)
            {
                VersionMatch versionMatch = new VersionMatch(reader.ProductInfo.Version, pId.Version);
                if (reader.ProductInfo.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                    pId.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    if (versionMatch.IsMatch)
                    {
                        matchedReader = reader;
                        // The first reader matching name and version wins; later readers of the
                        // same product are not searched.
                        break;
                    }
                }
            }
            if (matchedReader == null)
            {
                // Throws when no loaded reader matches both the product's name and its version.
                throw new OptionManagerException("Feature: " + pId.Name + " version: " + pId.Version.ToString() + " is not supported in current version of OptionManager library or DSProductManifest.xml could not be located.");
            }
            System.Collections.Generic.List<Feature> productFeatures = new System.Collections.Generic.List<Feature>();
            foreach (Feature feature in allProductSelectedfeatures)
            {
                foreach (FeatureInformation featureInfo in matchedReader.FeaturesInfo)
                {
                    // Case-insensitive comparison between the manifest's feature id and the
                    // selected feature's id.
                    if (featureInfo.Id.ToLower(System.Globalization.CultureInfo.InvariantCulture) == feature.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        productFeatures.Add(feature);
                    }
                }
            }
            return productFeatures;
        }
        /// <summary>
        /// Returns true when some reader holds the same product name and a matching version, or
        /// when the given product and some reader's product are both of type "runtime", or both of
        /// type "propcontrollib". For those two types, a product counts as added even under another
        /// name or version.
        /// </summary>
        private bool IsProductAdded(ProductInformation productInfo)
        {
            if (productInfo == null)
            {
                throw new System.ArgumentException("Invalid platform type.");
            }
            foreach (ProductManifestReader reader in ManifestReaders)
            {
                VersionMatch versionMatch = new VersionMatch(reader.ProductInfo.Version, productInfo.Version);
                if (reader.ProductInfo.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                    productInfo.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    if (versionMatch.IsMatch)
                    {
                        return true;
                    }
                }
                // The type tests run per reader, so the result is true at the first reader that
                // passes any of the three tests.
                if (productInfo.ProductType.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "runtime")
                {
                    if (reader.ProductInfo.ProductType.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                        "runtime")
                    {
                        return true;
                    }
                }
                if (productInfo.ProductType.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                    "propcontrollib")
                {
                    if (reader.ProductInfo.ProductType.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                        "propcontrollib")
                    {
                        return true;
                    }
                }
            }
            // Also returned when ManifestReaders is empty.
            return false;
        }
        /// <summary>
        /// Builds a Feature with second argument 1 for each manifest feature flagged both internal
        /// and default-selected, across all readers in order. Nothing is deduplicated, so an id in
        /// two manifests yields two entries.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<Feature> GetInternalFeatures()
        {
            Feature languageFeature = default(Feature);
            System.Collections.Generic.List<Feature> internalFeatures = new System.Collections.Generic.List<Feature>();
            foreach (ProductManifestReader reader in ManifestReaders)
            {
                foreach (FeatureInformation featureInfo in reader.FeaturesInfo)
                {
                    if (featureInfo.IsInternal && featureInfo.isDefaultSelected)
                    {
                        FeatureType classification = featureInfo.Classification;
                        // Language features and all other classifications are added to the list in
                        // the same way.
                        switch (classification)
                        {
                            case FeatureType.Language:
                                languageFeature = new Feature(featureInfo.Id, 1);
                                internalFeatures.Add(languageFeature);
                                break;
                            default:
                                Feature feature = new Feature(featureInfo.Id, 1);
                                internalFeatures.Add(feature);
                                break;
                        }
                    }
                }
            }
            return internalFeatures;
        }
        /// <summary>
        /// Uses the version check by default.
        /// </summary>
        public bool IsOptionFromProduct(ProductId product, string optionid)
        {
            return IsOptionFromProduct(product, optionid, true);
        }
        /// <summary>
        /// Tests, ignoring case, whether optionid is among the features of the product's first
        /// matching reader. It throws when no reader matches; with checkProductVersions false, any
        /// reader with the same name qualifies.
        /// </summary>
        public bool IsOptionFromProduct(ProductId product, string optionid, bool checkProductVersions)
        {
            // The product is found by name, ignoring case, and with checkProductVersions also by
            // version. Find returns the first such reader.
            ProductManifestReader manifestReader =
                ManifestReaders.Find(prod => prod.ProductInfo.Name.ToLower(
                    System.Globalization.CultureInfo.InvariantCulture) == product.Name.ToLower(
                    System.Globalization.CultureInfo.InvariantCulture)
                    && (!checkProductVersions || new VersionMatch(prod.ProductInfo.Version, product.Version).IsMatch));
            if (manifestReader == null)
            {
                throw new OptionManagerException("Feature: " + product.Name + " version: " + product.Version.ToString() + " is not supported in current version of OptionManager library or DSProductManifest.xml could not be located.");
            }
            // Exists is a List method, so the feature information is first copied with ToList.
            if (manifestReader.FeaturesInfo.ToList().Exists(feature => feature.Id.ToLower(
                System.Globalization.CultureInfo.InvariantCulture) == optionid.ToLower(
                System.Globalization.CultureInfo.InvariantCulture)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Merges the conflict rules of all readers in reader order and takes the first rule for
        /// which HasConflict holds. It returns null when no rule applies; otherwise it returns a
        /// new Conflict listing those of the rule's expanded features that are currently selected.
        /// </summary>
        private Conflict GetConflicts(Option option)
        {
            Conflict result = new Conflict();
            Conflict matchedConflict = null;
            System.Collections.Generic.List<Conflict> allConflicts = new System.Collections.Generic.List<Conflict>();
            foreach (ProductManifestReader reader in ManifestReaders)
            {
                // A reader's rules are appended in their own order, so earlier readers' rules are
                // tested first.
                allConflicts.AddRange(reader.RulesInfo.conflictsDB);
            }
            foreach (Conflict conflict in allConflicts)
            {
                if (HasConflict(conflict, option))
                {
                    matchedConflict = conflict;
                    break;
                }
            }
            if (matchedConflict == null)
            {
                return null;
            }
            foreach (string featureId in ExpandConflictFeatures(matchedConflict))
            {
                // For a SystemOption its own id is left out, so it is never listed as conflicting
                // with itself; for other option types every selected id is kept.
                if (option.GetType() != typeof(SystemOption) || (!featureId.Equals(option.OptionID)))
                {
                    if (IsOptionSelected(featureId, option))
                    {
                        result.ConflictFeatures.Add(featureId);
                    }
                }
            }
            return result;
        }
    }
}
