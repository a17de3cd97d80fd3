using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace OptionManager
{
    /// <summary>
    /// The RoboticsOption class contains all the functionalities of the Option Manager.
    /// </summary>
    public partial class RoboticsOption
    {
        /// <summary>
        /// Lists of produce manifest objects. This is an internal member and accessible for testing purpose.
        /// </summary>
        internal List<ProductManifestReader> ManifestReaders = null;

        /// <summary>
        /// List of list contains all selected features. Feature.cs contains more details.
        /// </summary>
        private List<Feature>[] FeatureLists = null;

        /// <summary>
        /// The license manager object loads/read the option license.
        /// </summary>
        public LicenseManager.License licenseManagerObject = null;

        /// <summary>
        /// List of all the products information. This is used to validate the dependency information.
        /// </summary>
        private List<ProductInformation> products = null;

        /// <summary>
        /// List holds all the products dependency information.
        /// </summary>
        private List<ProductDependencyInformation> productDependencies = null;

        /// <summary>
        /// Constant string for general error message format.
        /// </summary>
        private const string missingFeatureMessage = "is not part of the added product manifest files features, check the feature name or dependency products";

        /// <summary>
        /// Stores all the user selected feature dependency info(both Single and Multiple type dependency)
        /// </summary>
        private Cache<string, IEnumerable<Token>> tokenCache = Cache<string, IEnumerable<Token>>.DepCache;

        private List<string> featureBuffer = new List<string>();

        /// <summary>
        /// Selected options.
        /// </summary>
        private SelectedOption selectedOption = SelectedOption.Selections;    
            

        /// <summary>
        /// The default constructor
        /// </summary>
        public RoboticsOption()
        {
            licenseManagerObject = new LicenseManager.License();
            ManifestReaders = new List<ProductManifestReader>();
            // The cache comes from the static DepCache member rather than a new instance, so it is
            // disposed here before this object records any dependency tokens of its own.
            tokenCache.Dispose();
            // One feature list per robot number, indexed 0 to 5 as the robot loops expect. Features
            // that are not robot features always go into slot 0, and a robot number outside 0 to 5
            // throws when the feature is added.
            FeatureLists = new List<Feature>[6];
            for (int loop = 0; loop < FeatureLists.Length; loop++)
            {
                FeatureLists[loop] = new List<Feature>();
            }
            products = new List<ProductInformation>();
            productDependencies = new List<ProductDependencyInformation>();
            // Runs after the field initializer has taken SelectedOption.Selections, so the
            // selected options start out disposed for every new instance.
            ClearSelectedOptions();
        }

        /// <summary>
        /// The function loads the option manager license file.
        /// </summary>
        /// <param name="licenseFilePath"></param>
        public void LoadLicense(string licenseFilePath)
        {
            if (string.IsNullOrEmpty(licenseFilePath)) { throw new ArgumentException(Common.errorLicenseFilePath); }

            if(!File.Exists(licenseFilePath)) { throw new OptionManagerException(Common.errorFileNotExists); }

            licenseManagerObject.AddLicense(licenseFilePath);
        }

        /// <summary>
        /// Add license bytes into license manager
        /// </summary>
        /// <param name="license"></param>
        public void LoadLicense(System.IO.MemoryStream license)
        {
            if (license == null)
            {
                throw new ArgumentException(Common.ExceptionInvalidInput);
            }
            licenseManagerObject.AddLicense(license);
        }

        /// <summary>
        /// Get the added license information.
        /// </summary>
        public IEnumerable<LicenseManager.LicenseInformation> GetAddedLicenses()
        {
            return licenseManagerObject.LicensesInformation;
        }


        /// <summary>
        /// The Robotware license serial number linked with the option license.
        /// </summary>
        public string RobotWareLicenseSerialNumber { get { return licenseManagerObject.SerialNumber; } }
        

        /// <summary>
        /// Add the product manifest file.
        /// </summary>
        /// <param name="productManifestFilePath"></param>
        public void AddProduct(string productManifestFilePath)
        {
            if (string.IsNullOrEmpty(productManifestFilePath)) { throw new ArgumentException(Common.ExceptionFilePath); }
            if (!File.Exists(productManifestFilePath)) { throw new OptionManagerException(Common.errorFileNotExists); }

            // loads product dependency information into object and check for duplicates
            ProductInformation productInfo = ProductInformation.GetProductInformation(productManifestFilePath);
            // A true result rejects the manifest as a duplicate before any list is touched, so
            // products, productDependencies and ManifestReaders only ever grow together.
            if (IsProductAdded(productInfo)) { throw new OptionManagerException(Common.errorDuplicateFound); }

            products.Add(productInfo);
            if (productInfo.ProductDependencyInfo.Count != 0)
            {
                // Dependencies from every added product are collected into one flat list, which
                // GetProductDependency scans later.
                productDependencies.AddRange(productInfo.ProductDependencyInfo.ToList<ProductDependencyInformation>());
            }
            // The reader is added last, so a failing manifest read leaves the product and its
            // dependencies already recorded.
            ManifestReaders.Add(ProductManifestReader.ProductManifestFileReader(productManifestFilePath));
        }

        /// <summary>
        /// Add the product manifest file.
        /// </summary>
        /// <param name="productManifest"></param>
        public void AddProduct(MemoryStream productManifest)
        {
            if (productManifest == null) { throw new ArgumentException(Common.ExceptionInvalidInput); }

            ProductInformation productInfo = ProductInformation.GetProductInformation(productManifest);
            if (IsProductAdded(productInfo)) { throw new OptionManagerException(Common.errorDuplicateFound); }

            products.Add(productInfo);
            if (productInfo.ProductDependencyInfo.Count != 0)
            {
                productDependencies.AddRange(productInfo.ProductDependencyInfo.ToList<ProductDependencyInformation>());
            }
            // The reader is built from the same stream that GetProductInformation has already
            // read.
            ManifestReaders.Add(ProductManifestReader.ProductManifestFileReader(productManifest));
        }


        /// <summary>
        /// Checks if the options has dependency on any other product. 
        /// </summary>
        /// <returns></returns>
        public bool HasProductDependency(Platform platformType)
        {
            // True when at least one dependency for this platform is unmet by the added products.
            return GetProductDependency(platformType).Count() != 0;
        }

        /// <summary>
        /// The function returns the particular product dependency.
        /// </summary>
        /// <param name="productId">product Id</param>
        /// <returns>Returns the list of ProductDependencyInformation </returns>
        public IEnumerable<ProductDependencyInformation> GetProductDependencies(string productId)
        {
            IList<ProductDependencyInformation> dependencies = new List<ProductDependencyInformation>();

            foreach (ProductInformation prodInfo in products)
            {
                // Only the first product with this Id that has dependencies is used. An unknown Id
                // or one with no dependencies gives an empty list, not null.
                if (prodInfo.Id == productId && prodInfo.ProductDependencyInfo.Count > 0)
                {
                    dependencies = prodInfo.ProductDependencyInfo.ToList<ProductDependencyInformation>();
                    break;
                }
            }
            return dependencies;
        }
        /// <summary>
        /// The function returns product name, min version and max version of the products that has product dependency.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ProductDependencyInformation> GetProductDependency(Platform platformType)
        {
            List<ProductDependencyInformation> dependencyProducts = new List<ProductDependencyInformation>();

            foreach (ProductDependencyInformation dependent in productDependencies)
            {
                // Dependencies declared for other platforms are never reported.
                if (dependent.PlatformTypes.Contains(platformType))
                {
                    // The flag becomes false after each product whose name does not match, and
                    // true again on a match. A dependency is therefore reported as missing when no
                    // added product has its name. The products list cannot be empty here, because
                    // every dependency came from an added product.
                    bool handled = true;
                    foreach (ProductInformation prodInfo in products)
                    {
                        // Names are compared without regard to case, using the invariant culture
                        // so the result does not depend on the machine's locale.
                        if (prodInfo.Name.ToLower(CultureInfo.InvariantCulture) == dependent.Name.ToLower(CultureInfo.InvariantCulture))
                        {
                            // The accepted range includes both ends, min <= version <= max. For
                            // example, with min 1.0 and max 2.0, versions 1.0 and 2.0 pass, but
                            // 2.1 is reported as an unmet dependency.
                            VersionMatch minComparer = new VersionMatch(prodInfo.Version, dependent.MinVersion);
                            VersionMatch maxComparer = new VersionMatch(dependent.MaxVersion, prodInfo.Version);

                            if (!((minComparer.IsGreaterEqual) && (maxComparer.IsGreaterEqual)))
                            {
                                dependencyProducts.Add(dependent);
                            }
                            // Only the first product with a matching name is checked.
                            handled = true;
                            break;
                        }
                        handled = false;
                    }
                    if (!handled)
                    {
                        dependencyProducts.Add(dependent);
                    }
                }
            }
            return dependencyProducts;
        }

        /// <summary>
        /// The function returns the added features by user.
        /// </summary>
        /// <returns>return the selected features</returns>
        public IEnumerable<Feature> SelectedFeatures
        {
            get
            {
                List<Feature> featuresList = new List<Feature>();  

                // Features are returned in robot-number order, slot 0 first. A new list is built
                // on each call, so callers cannot change the selection through it.
                for (int i = 0; i < FeatureLists.Length; i++)
                {
                    featuresList.AddRange(FeatureLists[i]);
                }
                return featuresList;
            }
        }

        /// <summary>
        /// The function return the list of Selected SystemOptions.
        /// </summary>
        /// <returns>returns the option list</returns>
        public IEnumerable<SystemOption> SelectedSystemOptions
        {
            get { return selectedOption.GetSysOptions(); }
        }

        /// <summary>
        /// The function returns the list of selected Robot options.
        /// </summary>
        /// <returns>returns the option list</returns>
        public IEnumerable<RobotOption> SelectedRobotOptions
        {
            get { return selectedOption.GetRobotOptions(); }
        }

        /// <summary>
        /// The function returns the count of both Robot and System Options.
        /// </summary>
        public int SelectedOptionsCount
        {
            // Both option lists are fetched again on every call.
            get { return (selectedOption.GetRobotOptions().Count() + selectedOption.GetSysOptions().Count()); }
        }

        public void ClearSelectedOptions()
        {
           // Disposing clears the shared selection object. It is not set to null here, so the same
           // object is used afterwards.
           if(selectedOption != null) selectedOption.Dispose();
        }
        /// <summary>
        /// The function returns the list of category name and it's options.
        /// </summary>
        /// <returns>Returns the list of CategoryInformation object</returns>
        public IEnumerable<CategoryInformation> CategoryInfo
        {
            get
            {
                List<CategoryInformation> categoriesInfo = new List<CategoryInformation>();
                foreach (ProductManifestReader manifest in ManifestReaders)
                {
                    // Categories from all manifests are joined in the order the manifests were
                    // added. Names that appear in more than one manifest are not merged.
                    categoriesInfo.AddRange(manifest.CategoriesInfo);
                }
                return categoriesInfo;
            }
        }

        /// <summary>
        /// Get all category names
        /// </summary>
        public IEnumerable<string> CategoryNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (var startupManifest in ManifestReaders)
                {
                    foreach (CategoryInformation info in startupManifest.CategoriesInfo)
                    {
                        names.Add(info.Name);
                    }
                }
                return names;
            }
        }


        /// <summary>
        /// The function returns the list of product manifest information.
        /// </summary>
        public IEnumerable<ProductInformation> ProductInfo
        {
            get
            {
                List<ProductInformation> prodInfo = new List<ProductInformation>();
                foreach (ProductManifestReader manifest in ManifestReaders)
                {
                    prodInfo.Add(manifest.ProductInfo);
                }
                return prodInfo;
            }
        }

        /// <summary>
        /// The function clears all the user selection.
        /// </summary>
        public void ClearSelection()
        {
            // Clears only the feature lists. Selected options are cleared separately by
            // ClearSelectedOptions.
            for (int loop = 0; loop < FeatureLists.Length; loop++)
            {
                FeatureLists[loop].Clear();
            }
        }

        /// <summary>
        /// The function returns the feature information
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns>returns the feature information</returns>
        public FeatureInformation GetFeatureInformation(string featureId)
        {
            // Validate for the input
            if (string.IsNullOrEmpty(featureId)) { throw new ArgumentException(Common.errorFeatureId); }

            // Validate some product manifest is loaded
            if (ManifestReaders.Count == 0) { throw new OptionManagerException(Common.errorNoProductManifest); }

            // check the feature
            foreach (ProductManifestReader manifestReader in ManifestReaders)
            {
                // This first filter on the product Id prefix is case-sensitive, but the comparison
                // of the full Id below ignores case. A feature Id whose prefix differs only in
                // case is therefore never found.
                if (featureId.StartsWith(manifestReader.ProductInfo.Id))
                {
                    foreach (FeatureInformation featureInfo in manifestReader.FeaturesInfo)
                    {
                        if (featureId.ToLower(CultureInfo.InvariantCulture) == featureInfo.Id.
                            ToLower(CultureInfo.InvariantCulture))
                        {
                            return featureInfo;
                        }
                    }
                }
            }
            throw new OptionManagerException(Common.errorFeatureId + featureId + missingFeatureMessage);
        }

        /// <summary>
        /// The function returns the category name to which the feature belongs.
        /// </summary>
        /// <param name="featureId">feature Id</param>
        /// <returns>Category name</returns>
        public string GetCategoryName(string featureId)
        {
            // Validate for the input
            if (string.IsNullOrEmpty(featureId)) { throw new ArgumentException("Input null or empty"); }

            // Validate product manifest is added
            if (ManifestReaders.Count == 0) { throw new OptionManagerException(Common.errorNoProductManifest); }

            foreach (var startupManifest in ManifestReaders)
            {
                foreach (CategoryInformation info in startupManifest.CategoriesInfo)
                {
                    // Category membership is matched exactly and with case, unlike
                    // GetFeatureInformation. The first manifest and category that list the feature
                    // win.
                    if (info.CategoryFeatures.Contains(featureId))
                    {
                        return info.Name;
                    }
                }
            }
            throw new OptionManagerException(Common.errorFeatureId + featureId + missingFeatureMessage + ": Incorrect feature name");
        }

        /// <summary>
        /// The function selects the given feature and verifies any rule(s) applicable.
        /// </summary>
        /// <param name="feature">user selected feature</param>
        /// <returns>Returns a OptionSelectionResult object</returns>
        public OptionSelectionResult SelectFeature(Feature feature)
        {
            OptionSelectionResult status = new OptionSelectionResult();
            int robotNumber = 0;
            FeatureInformation fInfo = null ;

            // validate the feature ID
            try
            {
                fInfo = GetFeatureInformation(feature.FeatureId);
            }
            catch (OptionManagerException e)
            {
                // This text is part of missingFeatureMessage, so rewording that constant changes
                // which errors lead to SelectionFail here.
                if (e.Message.Contains("is not part"))
                {
                    status.Status = SelectionStatus.SelectionFail;
                    return status;
                }
                throw;
            }

            // Only robot features take the caller's robot number. Every other feature is checked
            // and stored under robot 0.
            if (fInfo.Classification == FeatureType.Robot)
            {
                robotNumber = feature.RobotNumber;

                // For a single-use robot feature, the outcome is decided by IsFeatureSelected
                // alone. It skips the usage, conflict and dependency checks, and the feature is
                // not added to any list.
                if (IsSingleFeature(feature.FeatureId))
                {
                    if (IsFeatureSelected(feature.FeatureId, robotNumber))
                    {
                        status.Status = SelectionStatus.SelectionFail;
                        return status;
                    }
                    status.Status = SelectionStatus.SelectionOk;
                    return status;
                }
                // MaximumUsage is read with .Value, which throws if the manifest gives no limit
                // for this feature.
                if (IsFeatureCountAtLeast(feature.FeatureId, fInfo.MaximumUsage.Value))
                {
                    status.Status = SelectionStatus.ExceedUsageLimit;
                    return status;
                }
            }
            // Checked in a fixed order: invalid selection, then conflicts, then dependencies. The
            // first failure returns, and only the dependency stage stores the feature.
            if (IsFeatureSelected(feature.FeatureId, robotNumber))
            {
                status.Status = SelectionStatus.SelectionFail;
                return status;
            }

            // check the availability of conflict features in the selection.
            // validate the conflict rule.
            IEnumerable<string> conflictFeatures = GetConflictFeatures(feature.FeatureId, robotNumber);
            // Conflicts are checked against the robot slot chosen above, so the same feature on
            // another robot does not count.
            if (conflictFeatures.Count() != 0)
            {
                status.Status = SelectionStatus.FoundConflicts;
                status.conflictFeatureList.AddRange(conflictFeatures.ToList<string>());
                return status;
            }
            // Null means no manifest has a dependency rule for this feature. The feature is stored
            // whether or not a rule exists.
            Dependency dependencyRule = GetDependencyList(feature.FeatureId);
            if(dependencyRule == null)
            {
                FeatureLists[robotNumber].Add(feature);
                status.Status = SelectionStatus.SelectionOk;
            }
            else
            {
                status.Status = SelectionStatus.FoundDependencies;
                // The AND list and the OR list are copied separately, so callers can tell which
                // dependencies are all required and which are alternatives.
                status.andFeatureList.AddRange(dependencyRule.DependencyAndFeatures);
                status.orFeatureList.AddRange(dependencyRule.DependencyORFeatures);
                FeatureLists[robotNumber].Add(feature);
            }
            return status;
        }
        
        /// <summary>
        /// The function returns the list ofDependencyAndFeatures and ORFeatures for the given feature.
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns>DependencyInformation </returns>
        public Dependency GetDependencyList(string featureId)
        {
            Dependency featureDependencyInfo = null;
            foreach (ProductManifestReader manifestReader in ManifestReaders)
            {
                // Manifests are searched in the order they were added, and the first manifest with
                // a rule for the feature is used. Later manifests never override it.
                Dependency outResult = manifestReader.RulesInfo.GetDependency(featureId);
                if (outResult != null)
                {
                    featureDependencyInfo = outResult;
                    break;
                }
            }
            return featureDependencyInfo;
        }

        /// <summary>
        /// True for a robot feature that may be used once only (maximum usage 1).
        /// </summary>
        private bool IsSingleFeature(string featureId)
        {
            int? maximumUsage = GetFeatureInformation(featureId).MaximumUsage;
            return maximumUsage.HasValue && maximumUsage.Value == 1;
        }

        /// <summary>
        /// True for a feature that is only a price item; the manifests of this version mark none.
        /// </summary>
        private bool isPriceItem(string featureId)
        {
            return false;
        }

        /// <summary>
        /// The key under which the rules of an option on a robot are found. Rules are keyed by the
        /// option code alone, so the robot index does not change the key.
        /// </summary>
        private string ProposeOptionCodeCombinedWithRobotID(string optionId, int robotIndex)
        {
            return optionId;
        }

       /// <summary>
       /// Sets the given option and returns the response of the validation.
       /// </summary>
       /// <param name="option">The option to be selected</param>
       /// <returns>DPResponse</returns>
        public DPResponse SetOption(Option option)
        {
            // Runs before any response is built, so whatever it raises stops the call before
            // tokens are cached.
            CheckLicenseAndUsage(option);
            DPResponse status = new DPResponse(option);
            DPResponse res = GetAlreadySelectedResponse(status.GetInputOption());
            if(res != null)
            {
                return res;
            }
            // When ResolveConflicts gives a response it is returned at once, and CacheTokens is
            // skipped for this option.
            if (HasMatchingRobotOption(option))
            {
                status = ResolveConflicts(option);
                if(status != null)
                {
                    return status;                    
                }
            }
            // Tokens must be cached before FindConflictResponse, and ProcessTokens runs only when
            // FindConflictResponse finds no response.
            CacheTokens(option);
            status = FindConflictResponse(option);
            if (status == null)
            {
                status = ProcessTokens(option);
            }
            return status;
        }
    }
}
