using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using OptionManager;
using LicenseManager;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Main API for generating settings. It’s expected that all APIs are called in the following order:
    ///     1. Constructor 
    ///     2. AddProduct
    /// Any calls to the feature based APIs, such as: AddLicense, GetGategoryNames, GetCategories, GetCategoryInfo, GetFeatureInformation, 
    /// SetFeature, UnSetFeature, SelectedFeatures, ClearSelection, GetSettings and GetSettings2 must be called after setting the product 
    /// information.
    /// </summary>
    public sealed class SettingsManager
    {
        #region Private Fields

        private readonly string serialNumber;
        private readonly OptionManager.RoboticsOption optionMngrObject;
        /// <summary>
        /// Static, so it is shared by every SettingsManager instance. Each read of GetSettings2
        /// overwrites it, and RobotSettings returns whichever instance was read last.
        /// </summary>
        private static Settings2 settings2;
        /// <summary>
        /// Holds every non-BootServer product passed to a constructor or AddProduct, in the order
        /// given. Most APIs treat an empty list as "no product added" and throw.
        /// </summary>
        internal List<ProductInformation> productsInfoList = new List<ProductInformation>();
        /// <summary>
        /// Holds only licences added through AddLicense. Licences loaded by the list constructor
        /// are not recorded here, so the duplicate-name check in AddLicense cannot see them.
        /// </summary>
        internal List<LicenseInformation> addedLicensedInfoList = new List<LicenseInformation>();
        /// <summary>
        /// The order here sets the order of products in GetSettings and GetSettings2. BootServer is
        /// listed, but BootServer products are never stored, so that group is always empty.
        /// </summary>
        private readonly ProductType[] supportedProducts = {
                                                              ProductType.BootServer,
                                                              ProductType.RobotWare,
                                                              ProductType.RobotWareInstaller,
                                                              ProductType.RobotOS,
                                                              ProductType.AddIn
                                                          };
        #endregion
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serialNumber">Optional parameter. Controller serial number. If provided, this parameter will be used in simulator variant 
        /// creation.</param>
        public SettingsManager(string serialNumber="")
        {
            // An empty serial number is kept as given and passed to Settings2 unchanged.
            this.serialNumber = serialNumber;
            optionMngrObject = new RoboticsOption();                      
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="productsInfo">Products information like product id, name, version and .manifest files.</param>
        /// <param name="licensesInfo">License information like info like license id,name and .license files.</param>
        /// <param name="serialNumber">Optional parameter. Controller serial number. If provided, this parameter will be used in simulator variant 
        /// creation.</param>
        public SettingsManager(IEnumerable<ProductInformation> productsInfo, IEnumerable<LicenseInformation> licensesInfo, string serialNumber = "")
        {
            this.serialNumber = serialNumber;

            // Every failure in this constructor, including the emptiness checks below, leaves as a
            // ProductSettingsException. Its message is the whole exception chain.
            try
            {
                // Both collections must be non-empty. Unlike the parameterless constructor, this
                // one rejects a call with no licences.
                if (productsInfo == null || !productsInfo.Any())
                {
                    throw new ProductSettingsException("No product found. Please add product");
                }

                if (licensesInfo == null || !licensesInfo.Any())
                {
                    throw new ProductSettingsException("No license found. Please add license");
                }

                // Created only after both checks pass. When they fail, the object is never built,
                // so no half-initialised option manager is left behind.
                optionMngrObject = new RoboticsOption();

                foreach (ProductInformation info in productsInfo)
                {
                    // BootServer products are skipped silently. They are neither recorded nor
                    // given to the option manager.
                    if (info.ProductType != ProductType.BootServer)
                    {
                        // The product is recorded before its manifest is parsed. If AddProduct
                        // throws, the constructor fails, so a stale entry cannot survive.
                        productsInfoList.Add(info);
                        optionMngrObject.AddProduct(info.ProductManifestStream);
                    }
                }

                // Licences are loaded straight into the option manager, skipping the name, GUID
                // and compatibility checks that AddLicense applies.
                foreach (LicenseInformation licenFile in licensesInfo)
                {
                    optionMngrObject.LoadLicense(licenFile.LicenseMemoryStream);
                }
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        #endregion

        #region Public API
        
        /// <summary>
        /// This method adds the provided product(s) to the settings.
        /// Exception - ProductSettingsException - This exception is thrown when the productsInfo  has invalid or Corrupt product information or when the manifest file in ProductInformation object is invalid or Corrupt.
        /// </summary>
        /// <param name="productsInfo">Products information like product id, name, version and .manifest files.</param>        
        public void AddProduct(IEnumerable<ProductInformation> productsInfo)
        {
            // The ProductSettingsException thrown for an empty input is also caught below and
            // wrapped again. The caller sees a message holding the full chain.
            try
            {
                if (productsInfo == null || !productsInfo.Any())
                {
                    throw new ProductSettingsException("No product found. Please add the product");
                }

                foreach (ProductInformation info in productsInfo)
                {
                    // BootServer products are dropped silently, as in the constructor.
                    if (info.ProductType != ProductType.BootServer)
                    {
                        // The product is recorded before its manifest is parsed. If parsing
                        // throws, productsInfoList keeps the entry, and the products before it in
                        // this call stay added.
                        productsInfoList.Add(info);
                        optionMngrObject.AddProduct(info.ProductManifestStream);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This method adds the provided product to the settings.
        /// Exception - ProductSettingsException - This exception is thrown when the productInfo has invalid or Corrupt information.
        /// </summary>
        /// <param name="productInfo">Product information like product id, name, version and .manifest file.</param>        
        public void AddProduct(ProductInformation productInfo)
        {
            try
            {
                if (productInfo == null)
                {
                    throw new ProductSettingsException("No product found. Please add the product");
                }

                // A BootServer product returns without error and without being added.
                if (productInfo.ProductType == ProductType.BootServer)
                {
                    return;
                }
                // Added before the manifest is parsed, so a manifest that fails to parse still
                // leaves the product counted in productsInfoList.
                productsInfoList.Add(productInfo);
                optionMngrObject.AddProduct(productInfo.ProductManifestStream);
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API returns information of products which have dependency on some other product based on the specified platform type.
        /// Exception - ProductSettingsException - This exception is thrown when Product is not added to settings.
        /// </summary>
        /// <param name="platformType"> </param>
        /// <returns>Returns true if product have product dependency.</returns>   
        public bool HasProductDependency(PlatformType platformType)
        {
            // Enumerates the full dependency list only to test whether it is empty. Its
            // precondition (at least one product) is inherited, so this also throws when no
            // product is added.
            if (GetProductDependency(platformType).Count() != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This API returns information of product dependency for the passed product id based on the specified platform type.
        /// Exception - ProductSettingsException - This exception is thrown when Product is not added to settings.
        /// </summary>
        /// <param name="productId">Product ID.</param>
        /// <param name="platformType">Platform type.</param>
        /// <returns>Returns list of ProductDependencyInformation(product dependency information)</returns>
        public IEnumerable<ProductDependencyInformation> GetProductDependency(string productId, PlatformType platformType)
        {
            if (productsInfoList.Count == 0)
            {
                throw new ProductSettingsException("No product found. Please add the product");
            }
            List<ProductDependencyInformation> listProductDependencyInfo = new List<ProductDependencyInformation>();

            foreach (OptionManager.ProductDependencyInformation prodDepInfo in optionMngrObject.GetProductDependencies(productId))
            {
                ProductDependencyInformation productDependencyInfo = new ProductDependencyInformation()
                {
                    Id = prodDepInfo.Id,
                    Name = prodDepInfo.Name,
                };

                // An empty maximum leaves the dependency open-ended.
                if (!string.IsNullOrEmpty(prodDepInfo.MaxVersion))
                {
                    productDependencyInfo.MaxVersion = prodDepInfo.MaxVersion;
                }

                productDependencyInfo.MinVersion = prodDepInfo.MinVersion;

                // The order of these checks matters. "RobotWareInstaller" contains "RobotWare", so
                // testing RobotWare first would misclassify installers. Any type string matching
                // none of the four becomes AddIn.
                if (prodDepInfo.ProductType.Contains("RobotWareInstaller"))
                {
                    productDependencyInfo.ProductType = ProductType.RobotWareInstaller;
                }
                else if (prodDepInfo.ProductType.Contains("RobotWare"))
                {
                    productDependencyInfo.ProductType = ProductType.RobotWare;
                }
                else if (prodDepInfo.ProductType.Contains("BootServer"))
                {
                    productDependencyInfo.ProductType = ProductType.BootServer;
                }
                else if (prodDepInfo.ProductType.Contains("RobotOS"))
                {
                    productDependencyInfo.ProductType = ProductType.RobotOS;
                }
                else
                {
                    productDependencyInfo.ProductType = ProductType.AddIn;
                }

                productDependencyInfo.Publisher = prodDepInfo.Publisher;

                // Each platform adds its own entry, and All expands to VC, RC and RCSimulation. A
                // dependency listing both All and VC therefore holds VC twice.
                foreach (OptionManager.Platform platform in prodDepInfo.PlatformTypes.ToArray())
                {
                    if (platform == OptionManager.Platform.VC)
                    {
                        productDependencyInfo.PlatformTypes.Add(PlatformType.VC);
                    }
                    if (platform == OptionManager.Platform.RC)
                    {
                        productDependencyInfo.PlatformTypes.Add(PlatformType.RC);
                    }
                    if (platform == OptionManager.Platform.RCSimulation)
                    {
                        productDependencyInfo.PlatformTypes.Add(PlatformType.RCSimulation);
                    }
                    if (platform == OptionManager.Platform.All)
                    {
                        productDependencyInfo.PlatformTypes.Add(PlatformType.VC);
                        productDependencyInfo.PlatformTypes.Add(PlatformType.RC);
                        productDependencyInfo.PlatformTypes.Add(PlatformType.RCSimulation);
                    }
                }
                listProductDependencyInfo.Add(productDependencyInfo);
            }

            // The filter is lazy over a list that is already built. Dependencies whose platforms
            // do not include platformType are dropped.
            return listProductDependencyInfo.Where(p => p.PlatformTypes.Contains(platformType));
        }

        /// <summary>
        /// This API returns information of products which have dependency on some other product based on the specified platform type.       
        /// Exception - ProductSettingsException - This exception is thrown when Product is not added to settings.
        /// </summary>
        /// <returns>Returns list of ProductDependencyInformation(product dependency information)</returns>
        public IEnumerable<ProductDependencyInformation> GetProductDependency(PlatformType platformType)
        {
            // Throws before anything is queried when no product has been added.
            if (productsInfoList.Count == 0)
            {
                throw new ProductSettingsException("No product found. Please add the product");
            }
            List<ProductDependencyInformation> listProductDependencyInfo = new List<ProductDependencyInformation>();

            Platform searchForThisPlatformType;

            // Any platform type other than RC, VC or RCSimulation is searched as Platform.All.
            switch (platformType)
            {
                case PlatformType.RC:
                    searchForThisPlatformType = Platform.RC;
                    break;
                case PlatformType.VC:
                    searchForThisPlatformType = Platform.VC;
                    break;
                case PlatformType.RCSimulation:
                    searchForThisPlatformType = Platform.RCSimulation;
                    break;
                default:
                    searchForThisPlatformType = Platform.All;
                    break;
            }

            foreach (OptionManager.ProductDependencyInformation prodDepInfo in optionMngrObject.GetProductDependency(searchForThisPlatformType))
            {
                // Unlike the productId overload, this one copies MaxVersion as given, without
                // falling back to MinVersion. It also leaves Id unset.
                ProductDependencyInformation productDependencyInfo = new ProductDependencyInformation()
                {
                    Name = prodDepInfo.Name,
                    MaxVersion = prodDepInfo.MaxVersion,
                    MinVersion = prodDepInfo.MinVersion,
                };
               
                // Installer is tested before RobotWare for the same substring reason as in the
                // productId overload.
                if (prodDepInfo.ProductType.Contains("RobotWareInstaller"))
                {
                    productDependencyInfo.ProductType = ProductType.RobotWareInstaller;
                }
                else if (prodDepInfo.ProductType.Contains("RobotWare"))
                {
                    productDependencyInfo.ProductType = ProductType.RobotWare;
                }
                else if (prodDepInfo.ProductType.Contains("BootServer"))
                {
                    productDependencyInfo.ProductType = ProductType.BootServer;
                }
                else if (prodDepInfo.ProductType.Contains("RobotOS"))
                {
                    productDependencyInfo.ProductType = ProductType.RobotOS;
                }
                else
                {
                    productDependencyInfo.ProductType = ProductType.AddIn;
                }

                productDependencyInfo.Publisher = prodDepInfo.Publisher;

                foreach (OptionManager.Platform platform in prodDepInfo.PlatformTypes.ToArray())
                {
                    if (platform == OptionManager.Platform.VC)
                    {
                        productDependencyInfo.PlatformTypes.Add(PlatformType.VC);
                    }

                    if (platform == OptionManager.Platform.RC)
                    {
                        productDependencyInfo.PlatformTypes.Add(PlatformType.RC);
                    }

                    if (platform == OptionManager.Platform.RCSimulation)
                    {
                        productDependencyInfo.PlatformTypes.Add(PlatformType.RCSimulation);
                    }

                    if (platform == OptionManager.Platform.All)
                    {
                        productDependencyInfo.PlatformTypes.Add(PlatformType.VC);
                        productDependencyInfo.PlatformTypes.Add(PlatformType.RC);
                        productDependencyInfo.PlatformTypes.Add(PlatformType.RCSimulation);
                    }
                }
                listProductDependencyInfo.Add(productDependencyInfo);
            }
            // Not filtered by platformType again here. The option manager was already asked for
            // the matching platform.
            return listProductDependencyInfo;
        }

        /// <summary>
        /// This method adds the license present in the added products , which are added by AddProduct API.
        /// Exception - ProductSettingsException - This exception is thrown when licensesInfo has invalid or corrupt license  information.
        /// </summary>
        /// <param name="licensesInfo">License information like license id,name and license file.</param>
        public void AddLicense(IEnumerable<LicenseInformation> licensesInfo)
        {
            // An empty collection throws. Each licence is then added one at a time, so an
            // exception part-way through leaves the earlier licences added.
            if (licensesInfo == null || !licensesInfo.Any())
            {
                throw new ProductSettingsException("No license found. Please add the license.");
            }

            foreach (LicenseInformation licenFile in licensesInfo)
            {
                AddLicense(licenFile);
            }
        }

        /// <summary>
        /// This method adds the license present in the added products , which are added by AddProduct API.
        /// Exception - ProductSettingsException - This exception thrown when licenseInfo has invalid or corrupt information.
        /// </summary>
        /// <param name="licenseInfo">License information like license id,name and license file.</param>
        public void AddLicense(LicenseInformation licenseInfo)
        {
            try
            {
                // Thrown inside the try so that the catch below can rethrow it with its own type
                // instead of wrapping it.
                if (licenseInfo == null)
                {
                    throw new LicenseNotFoundException("No license is found");
                }
                // A licence equal to one already added is ignored without error. Equality is
                // whatever LicenseInformation defines.
                if (addedLicensedInfoList.Contains(licenseInfo))
                {
                    return;
                }

                foreach (LicenseInformation li in addedLicensedInfoList)
                {
                    // File names are compared case-insensitively with the invariant culture. A
                    // null file name, new or already added, skips this check.
                    if (licenseInfo.LicenseFileName != null && li.LicenseFileName != null && li.LicenseFileName.ToLower(CultureInfo.InvariantCulture) == licenseInfo.LicenseFileName.ToLower(CultureInfo.InvariantCulture))
                    {
                        throw new SameNameLicensealreadyAdded("Rename the license file " + licenseInfo.LicenseFileName + " name which is already added, and then try to add the renamed license file");
                    }
                }

                // A licence without a GUID is rejected as the older format.
                if (licenseInfo.Guid == null)
                {
                    throw new LicenseNotCompatibleException("Old license format not supported.");
                }

                // Checked against every licence the option manager holds, including those loaded
                // by the constructor, not only the ones in addedLicensedInfoList.
                IEnumerable<LicenseManager.LicenseInformation> existedLicenses = this.optionMngrObject.GetAddedLicenses();
                List<LicenseInformation> existedLicensesInformation = new List<LicenseInformation>();
                foreach (LicenseManager.LicenseInformation license in existedLicenses)
                {
                    LicenseInformation li = new LicenseInformation(license);
                    existedLicensesInformation.Add(li);
                }
                

                // RIM's ValidateLicense
                RobInstallManagerUtility.ValidateLicense(licenseInfo, existedLicensesInformation);

                // Loaded before it is recorded. If loading throws, the licence is not added to
                // addedLicensedInfoList and can be retried.
                optionMngrObject.LoadLicense(licenseInfo.LicenseMemoryStream);
                addedLicensedInfoList.Add(licenseInfo);
            }
            catch (LicenseNotFoundException)
            {
                throw;
            }
            catch (SameNameLicensealreadyAdded)
            {
                throw;
            }
            catch (LicenseNotCompatibleException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API returns a list of categories available in the added products for selection. Before calling this API product(s) must be added
        /// using API AddProduct in same instance of SettingsManager.
        /// Exception - ProductSettingsException - This exception is thrown when Product is not added to settings.
        /// </summary>
        /// <returns>List of category names.</returns>
        public IEnumerable<string> CategoryNames()
        {
            // Returns the option manager's collection directly, not a copy.
            if (productsInfoList.Count == 0)
            {
                throw new ProductSettingsException("No product found. Please add the product");
            }

            return optionMngrObject.CategoryNames;
        }

        /// <summary>
        /// This API returns all the category information of added product(s).
        /// </summary>
        /// <returns>List of CategoryInformation for all the available categories.</returns>
        public IEnumerable<CategoryInformation> GetCategories()
        {
            // Each category is resolved again by name through GetCategoryInfo. A failure on any
            // one category aborts the whole call.
            if (productsInfoList.Count == 0)
            {
                throw new ProductSettingsException("No product found. Please add the product");
            }

            List<CategoryInformation> catInfoList = new List<CategoryInformation>();
            foreach (string categoryName in optionMngrObject.CategoryNames)
            {
                // Categories whose names differ only in case are looked up by the same
                // case-insensitive rule, so each such name gives the same merged result.
                catInfoList.Add(GetCategoryInfo(categoryName));
            }
            return catInfoList;
        }

        /// <summary>
        /// This API returns category information for a specific category. Before calling this API product(s) must be added
        /// using API AddProduct in same instance of SettingsManager.        
        /// Exception - ProductSettingsException - This exception is thrown when this API is called before selecting a product or 
        /// provided category name is wrong or given category is not found in the added products categories.
        /// </summary>
        /// <param name="categoryName">Category name should pass here to get the detailed information about this category along with groups and features information.</param>
        /// <returns>Category information like category id, categorized features(ChangeoverQualificationRequired and NoChangeoverQualificationRequired) 
        /// and list of groups to which given category has relations. Each group further has features.</returns>
        public CategoryInformation GetCategoryInfo(string categoryName)
        {
            try
            {
                // Every exception in this method, including the ArgumentException below, reaches
                // the caller as ProductSettingsException.
                if (productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("Product not added yet");
                }

                bool validCategoryName = false;
                foreach (string name in optionMngrObject.CategoryNames)
                {
                    // Names match case-insensitively with the invariant culture. A null
                    // categoryName throws here and is then wrapped.
                    if (name.ToLower(CultureInfo.InvariantCulture) == categoryName.ToLower(CultureInfo.InvariantCulture))
                    {
                        validCategoryName = true;
                        break;
                    }
                }
                if (!validCategoryName)
                {
                    throw new ArgumentException("Invalid category name");
                }

                CategoryInformation target = new CategoryInformation();
                bool categoryFound = false;
                // No break here. Every category with a matching name, for example the same
                // category from several products, is merged into the one target, and groups are
                // joined by name.
                foreach (OptionManager.CategoryInformation catInfo in optionMngrObject.CategoryInfo)
                {
                    if (catInfo.Name.ToLower(CultureInfo.InvariantCulture) == categoryName.ToLower(CultureInfo.InvariantCulture))
                    {
                        ConvertCategoryInformationToCategoryInfo(catInfo, target);
                        categoryFound = true;
                    }
                }

                if (categoryFound)
                {
                    return target;
                }
                // Reached only when a name is listed in CategoryNames but missing from
                // CategoryInfo.
                throw new ProductSettingsException("Given category is not found in the added products categories");
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API returns the category name with its given feature id.
        /// Exception - ProductSettingsException - This exception is thrown when this API is called before selecting a product or
        /// provided feature id is wrong.
        /// </summary>
        /// <param name="featureId">Feature/option id.</param>
        /// <returns>Category name to which feature id present.</returns>
        public string GetCategoryNameById(string featureId)
        {
            try
            {
                if (productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("Product not added yet");
                }

                // Null and empty ids are rejected. A whitespace-only id is passed on to the option
                // manager.
                if (string.IsNullOrEmpty(featureId))
                {
                    throw new ArgumentException("Invalid/Null option id");
                }

                return optionMngrObject.GetCategoryName(featureId);
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API returns FeatureInformation like feature id, feature name and classification whthe is 
        /// System/Robot/UINode for a valid option/feature id.
        /// Exception - ProductSettingsException - This exception is thrown when this API is called before selecting a product or
        /// provided feature id is wrong.
        /// </summary>
        /// <param name="featureId">Feature/option id.</param>
        /// <returns>Feature info.</returns>
        public FeatureInformation GetFeatureInformation(string featureId)
        {
            try
            {
                if (productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("Product not added yet");
                }

                // Null and empty ids are rejected here. Unknown ids fail inside the option
                // manager, and that failure is wrapped too.
                if (string.IsNullOrEmpty(featureId))
                {
                    throw new ArgumentException("Invalid/Null option id");
                }

                OptionManager.FeatureInformation featureInfo = optionMngrObject.GetFeatureInformation(featureId);

                // The source name becomes DisplayName.
                return new FeatureInformation()
                {
                    Id = featureInfo.Id,
                    DisplayName = featureInfo.Name,
                    IsInternal = featureInfo.IsInternal,
                    IsSelectionLocked = featureInfo.IsSelectionLocked,
                    IsRequiresLicense = featureInfo.IsRequiresLicense,
                    IsDefaultSelected = featureInfo.isDefaultSelected,
                    MinimumUsage = featureInfo.MinimumUsage.Value,
                    MaximumUsage = featureInfo.MaximumUsage.Value,
                    Classification = (FeatureType)featureInfo.Classification
                };
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API checks if the selection of given feature generates any conflicts or dependencies but doesn’t select the given feature after the check. 
        /// Before calling this API product(s) must be added using API AddProduct in same instance of SettingsManager.
        /// </summary>
        /// <param name="feature">Feature information like feature id, name and robot number.</param>
        /// <returns>
        /// SelectionResult object which tells the status and if SelectionResult.Status is set to SelectionStatus.FoundDependencies or SelectionStatus.FoundConflicts, 
        /// it returns either dependent features list (SelectionResult.andFeatures, SelectionResult.orFeatures) or conflicting features (SelectionResult.conflictFeatures).
        /// Status can have values from SelectionStatus enumeration like SelectionStatus.SelectionOk, SelectionStatus.FoundDependencies, SelectionStatus.FoundConflicts, SelectionStatus.ExceedLicenseLimit and SelectionStatus.ExceedUsageLimit.
        /// Exception - ProductSettingsException - This exception is thrown when Option is not added, feature information passed is invalid or exception occurred while generation selection result.
        /// </returns>
        public SelectionResult SelectFeature(Feature feature)
        {
            // All failures are wrapped as ProductSettingsException, including NoProductAdded,
            // ArgumentException and LicenseRequired.
            try
            {
                SelectionResult selRes = new SelectionResult();

                if (productsInfoList.Count == 0)
                {
                    throw new NoProductAdded("Product not add yet");
                }

                // Unlike the GetFeatureInformation check, whitespace-only ids are rejected here.
                if (feature == null || string.IsNullOrWhiteSpace(feature.FeatureId))
                {
                    throw new ArgumentException("Invalid/Null option id");
                }

                FeatureInformation featureInfo = GetFeatureInformation(feature.FeatureId);
                // The licence check blocks only features that require a licence. Unlicensed
                // features that do not need one pass through.
                if (!this.optionMngrObject.licenseManagerObject.HasLicense(feature.FeatureId) && featureInfo.IsRequiresLicense)
                {
                    throw new LicenseRequired("Option \"" + featureInfo.DisplayName + "\" not have the license");
                }

                // The robot number is passed as given, even for System features. The option
                // manager decides how to use it.
                OptionManager.OptionSelectionResult result =  optionMngrObject.SelectFeature(new OptionManager.Feature(feature.FeatureId, feature.RobotNumber));                

                if (result.Status == OptionManager.SelectionStatus.SelectionOk)
                {
                    selRes.status = SelectionStatus.SelectionOk;
                }
                else if (result.Status == OptionManager.SelectionStatus.ExceedLicenseLimit)
                {
                    selRes.status = SelectionStatus.ExceedLicenseLimit;
                }
                else if (result.Status == OptionManager.SelectionStatus.ExceedUsageLimit)
                {
                    selRes.status = SelectionStatus.ExceedUsageLimit;
                }
                else if (result.Status == OptionManager.SelectionStatus.FoundConflicts)
                {
                    selRes.status = SelectionStatus.FoundConflicts;

                    foreach (string id in result.ConflictFeatures)
                    {
                        FeatureInformation conflictInfo = GetFeatureInformation(id);
                        // Only Robot-classified features inherit the robot number of the requested
                        // feature. All other features are reported for robot 1.
                        int robotNumber = 1;
                        if (conflictInfo.Classification == FeatureType.Robot)
                        {
                            robotNumber = feature.RobotNumber;
                        }
                        selRes.conflictFeatures.Add(new Feature(conflictInfo.Id, conflictInfo.DisplayName, robotNumber));
                    }

                    // Only conflicts are filled in for this status, so andFeatures and orFeatures
                    // stay empty.
                    return selRes;
                }
                else if (result.Status == OptionManager.SelectionStatus.FoundDependencies)
                {
                    selRes.status = SelectionStatus.FoundDependencies;

                    foreach (string id in result.AndFeatures)
                    {
                        FeatureInformation dependencyInfo = GetFeatureInformation(id);
                        int robotNumber = 1;
                        if (dependencyInfo.Classification == FeatureType.Robot)
                        {
                            robotNumber = feature.RobotNumber;
                        }
                        selRes.andFeatures.Add(new Feature(dependencyInfo.Id, dependencyInfo.DisplayName, robotNumber));
                    }

                    foreach (string id in result.OrFeatures)
                    {
                        FeatureInformation dependencyInfo = GetFeatureInformation(id);
                        int robotNumber = 1;
                        if (dependencyInfo.Classification == FeatureType.Robot)
                        {
                            robotNumber = feature.RobotNumber;
                        }
                        selRes.orFeatures.Add(new Feature(dependencyInfo.Id, dependencyInfo.DisplayName, robotNumber));
                    }
                    return selRes;
                }
                // SelectionOk, ExceedLicenseLimit and ExceedUsageLimit all return with empty
                // feature lists. Any other status leaves the default status of SelectionResult.
                return selRes;
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API validates given settings file/selected features and provide detailed selection result information details about missing dependencies or if any feature conflict due to 
        /// some features is already present in given settings file/selected features. This API will check the missing dependency for all provided
        /// features if AddIn product(s) version are different which are not added in this ProductSettingsManager.
        /// </summary>
        /// <param name="settingsPath">Folder path of RobotApps.xml Settings.xml or .manifest file.</param>
        /// <returns>Status of validation like SelectionOk or FoundConflicts if no valid selection found.</returns>
        public SelectedOptionsValidationResult ValidateSelectedFeatureOrSettings(string settingsPath)
        {
            // Only existence is checked. A file that exists but cannot be read fails in the
            // reader.
            if (!File.Exists(settingsPath))
            {
                throw new ArgumentException("Input file path \"" + settingsPath + "\" not exist");
            }

            List<Feature> featuresSelected = new List<Feature>();
            // Unlike the list overload, an unknown feature id in the file throws here instead of
            // being listed as corrupted.
            OptionManager.ProductSettingsReader prodSetting = OptionManager.ProductSettingsReader.ProductSettingsFileReader(settingsPath);
            foreach (OptionManager.Feature feature in prodSetting.SettingsFeatures)
            {
                FeatureInformation featureInfo = GetFeatureInformation(feature.FeatureId);
                // The robot number from the file is kept only for Robot features. Every other
                // feature is normalised to robot 1.
                int robotNumber = 1;
                if (featureInfo.Classification == FeatureType.Robot)
                {
                    robotNumber = feature.RobotNumber;
                }
                featuresSelected.Add(new Feature(featureInfo.Id, featureInfo.DisplayName, robotNumber));
            }
            return ValidateSelectedFeatureOrSettings(featuresSelected);            
        }

        /// <summary>
        /// This API validates given settings file/selected features and provide detailed selection result information details about missing dependencies or if any feature conflict due to 
        /// some features is already present in given settings file/selected features. This API will check the missing dependency for all provided
        /// features if AddIn product(s) version are different which are not added in this ProductSettingsManager.
        /// </summary>
        /// <param name="selectedFeature">Feature class (FeaturedId, FeatureName and RobotNumber) which are selected.</param>
        /// <returns>SelectionResult(SelectionStatus) containing list of selected features which has some dependency and/or features which has some conflict.</returns>
        public SelectedOptionsValidationResult ValidateSelectedFeatureOrSettings(IEnumerable<Feature> selectedFeature)
        {
            SelectedOptionsValidationResult resultValidator = new SelectedOptionsValidationResult();

            List<Feature> selectedFeatureValid = new List<Feature>();
            List<string> featureIdForDep = new List<string>();

            // A null selectedFeature throws here. A null element throws too, because its FeatureId
            // is read before the try.
            foreach (Feature selectedFeat in selectedFeature)
            {
                try
                {
                    // Used only as a validity test. Any lookup failure marks the feature as
                    // corrupted with robot 1, and that feature is excluded from every check that
                    // follows.
                    GetFeatureInformation(selectedFeat.FeatureId);
                }
                catch (Exception)
                {                    
                    resultValidator.corruptedFeatures.Add(new Feature(selectedFeat.FeatureId, "Option name is invalid or corrupted", 1));
                    continue;
                }
                // Dependencies are matched by id only, across all robots. A dependency selected on
                // any robot counts as fulfilled for every robot.
                featureIdForDep.Add(selectedFeat.FeatureId);
                selectedFeatureValid.Add(new Feature(selectedFeat.FeatureId, selectedFeat.DisplayName, selectedFeat.RobotNumber));
            }
            // first validate dependency
            foreach (Feature feature in selectedFeatureValid)
            {
                OptionManager.Dependency dep = optionMngrObject.GetDependencyList(feature.FeatureId);
                if (dep != null)
                {                    
                    // check for AND features fulfill based on featureIdForDep
                    foreach (string depAndId in dep.DependencyAndFeatures)
                    {                        
                        // Each missing AND dependency is reported once per dependent feature. Two
                        // selected features needing the same missing id produce two entries.
                        if (!featureIdForDep.Contains(depAndId))
                        {
                            resultValidator.missingDependencyFeatures.Add(new Feature(depAndId, feature.RobotNumber));
                        }
                    }

                    // check for OR features fulfill based on featureIdForDep
                    if (dep.DependencyORFeatures.Count > 0)
                    {
                        bool isORFullfilled = false;
                        foreach (string depOrId in dep.DependencyORFeatures)
                        {                            
                            if (featureIdForDep.Contains(depOrId))
                            {
                                isORFullfilled = true;
                                break;  // 1 OR feature is enough
                            }
                        }
                        if (!isORFullfilled)
                        {                            
                            // When no OR alternative is selected, only the first alternative is
                            // reported as missing.
                            resultValidator.missingDependencyFeatures.Add(new Feature(dep.DependencyORFeatures.FirstOrDefault(), feature.RobotNumber));
                        }
                    }
                }
            }
            // now conflict check
            foreach (Feature feature in selectedFeatureValid)
            {
                // The classification is looked up again for each feature. Conflict ids that
                // GetFeatureInformation cannot resolve throw out of this method unwrapped.
                if (GetFeatureInformation(feature.FeatureId).Classification == FeatureType.System)
                {
                    // dirty hack to get the conflicts.
                    IEnumerable<string> systemConflicts = optionMngrObject.GetConflictFeatures(feature.FeatureId, 0);
                    foreach (string conflictFeature in systemConflicts)
                    {
                        FeatureInformation conflictFeatureInfo = GetFeatureInformation(conflictFeature);
                        int robotNumber = 1;
                        if (conflictFeatureInfo.Classification == FeatureType.Robot)
                        {
                            robotNumber = feature.RobotNumber;
                        }
                        resultValidator.conflictFeaturesSelected.Add(new Feature(conflictFeatureInfo.Id, conflictFeatureInfo.DisplayName, robotNumber));
                    }
                }
                else
                {
                    // Robot and UINode features are queried with the robot number supplied by the
                    // caller.
                    IEnumerable<string> conflicts = optionMngrObject.GetConflictFeatures(feature.FeatureId, feature.RobotNumber);                        
                    foreach (string conflictFeature in conflicts)
                    {
                        // sometime conflicts contains itself.
                        if (conflicts.Count() == 1 && conflicts.Contains(feature.FeatureId))
                        {
                            continue;
                        }
                        FeatureInformation conflictFeatureInfo = GetFeatureInformation(conflictFeature);
                        int robotNumber = 1;
                        if (conflictFeatureInfo.Classification == FeatureType.Robot)
                        {
                            robotNumber = feature.RobotNumber;
                        }
                        resultValidator.conflictFeaturesSelected.Add(new Feature(conflictFeatureInfo.Id, conflictFeatureInfo.DisplayName, robotNumber));
                    }
                }
            }
            return resultValidator;            
        }

        /// <summary>
        /// This API is for the test purpose only. Please use SetFeature API instead of this.
        /// </summary>
        /// <param name="option">Option object</param>
        /// <returns>result of the set option</returns>
        [System.CLSCompliant(false)]
        public object SetOption(OptionManager.Option option)
        {
            try
            {
                if (productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("Product not add yet");
                }

                if (option == null || string.IsNullOrWhiteSpace(option.OptionID))
                {
                    throw new ArgumentException("Invalid/Null option id");
                }

                return this.optionMngrObject.SetOption(option);
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        [CLSCompliant(false)]
        public void RawSetOption(OptionManager.Option option)
        {
            try
            {
                if (productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("Product not add yet");
                }

                if (option == null || string.IsNullOrWhiteSpace(option.OptionID))
                {
                    throw new ArgumentException("Invalid/Null option id");
                }

                this.optionMngrObject.RawSetOption(option);
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API is for the test purpose only. Please use SetFeature API instead of this.
        /// </summary>
        /// <param name="option">Option object</param>
        /// <returns>result of the Unset option</returns>
        [System.CLSCompliant(false)]
        public object UnSetOption(OptionManager.Option option)
        {
            try
            {
                if (productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("Product not add yet");
                }

                if (option == null || string.IsNullOrWhiteSpace(option.OptionID))
                {
                    throw new ArgumentException("Invalid/Null option id");
                }

                // Returns the option manager's result unchanged.
                return this.optionMngrObject.UnSetOption(option);
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        [CLSCompliant(false)]
        public void RawUnSetOption(OptionManager.Option option)
        {
            try
            {
                if (productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("Product not add yet");
                }

                if (option == null || string.IsNullOrWhiteSpace(option.OptionID))
                {
                    throw new ArgumentException("Invalid/Null option id");
                }

                this.optionMngrObject.RawUnSetOption(option);
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Joins ToString of each exception in the chain, each preceded by a newline. Example:
        /// outer A wrapping B gives "\n" + A + "\n" + B. Because Exception.ToString already
        /// includes inner exceptions, B's text appears twice.
        /// </summary>
        private string CollectInnerExceptionMessage(Exception ex)
        {
            string exceptionMessage = string.Empty;
            while (ex != null)
            {
                exceptionMessage += "\n" + ex.ToString();                
                ex = ex.InnerException;
            }
            return exceptionMessage;
        }

        /// <summary>
        /// This API is for the test purpose only. Please use UnSetFeature API instead of this. This API will be removed in production release.
        /// This API unselects the given feature and all other selected features which have dependency on the passed feature.
        /// </summary>
        /// <param name="feature">Feature information like feature id, name and robot number.</param>
        /// <returns>Returns UnSetFeatureResult object which contains information whether UnSetFeatureStatus.UnSetFeatureOk 
        /// or it has reverse dependency features which requires more attention.</returns>
        [Obsolete]
        public UnSetFeatureResult UnSetFeature(Feature feature)
        {
            try
            {
                if (this.productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("No product found. Please add the product");
                }

                if (feature == null || string.IsNullOrWhiteSpace(feature.FeatureId))
                {
                    throw new ArgumentException("Invalid feature id");
                }

                // Unlike the list overload, System features are not mapped to robot 0 here.
                IEnumerable<OptionManager.Feature> features = this.optionMngrObject.UnSetFeature(new OptionManager.Feature(feature.FeatureId, feature.RobotNumber));

                List<Feature> reverseDepFeatures = new List<Feature>();
                // When the feature is selected on two or more robots, System features are left out
                // of the reverse dependencies. They are still needed by the remaining robot.
                if (TwiceFeatureSelected(feature.FeatureId))
                {
                    foreach (OptionManager.Feature f in features)
                    {
                        if (GetFeatureInformation(f.FeatureId).Classification != FeatureType.System)
                        {
                            reverseDepFeatures.Add(new Feature(f.FeatureId, f.RobotNumber));
                        }
                    }
                }
                else
                {
                    foreach (OptionManager.Feature f in features)
                    {
                        if (GetFeatureInformation(f.FeatureId).Classification == FeatureType.System)
                        {
                            // System features are reported with robot 1, whatever robot number the
                            // option manager returned.
                            reverseDepFeatures.Add(new Feature(f.FeatureId, 1));
                        }
                        else
                        {
                            reverseDepFeatures.Add(new Feature(f.FeatureId, f.RobotNumber));
                        }
                    }
                }

                UnSetFeatureResult unSetFeatureResult = new UnSetFeatureResult()
                {
                    Status = UnSetFeatureStatus.UnSetFeatureOk
                };

                // Reverse dependencies are unset at once and reported in the result.
                if (reverseDepFeatures.Count() > 0)
                {
                    UnSetFeature(reverseDepFeatures);
                    unSetFeatureResult.Status = UnSetFeatureStatus.FoundReverseDependencies;
                }
                unSetFeatureResult.ReverseDependencyFeatures = reverseDepFeatures;

                return unSetFeatureResult;
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        [Obsolete]
        private bool TwiceFeatureSelected(string featureId)
        {
            int count = 0;
            // Relies on SelectedFeatures keeping one entry per robot for Robot features. System
            // features collapse to robot 1 and count once.
            foreach (Feature f in SelectedFeatures())
            {
                if (f.FeatureId == featureId)
                {
                    count++;
                }

            }
            if (count >= 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This API is for the test purpose only. Please use UnSetFeature API instead of this. This API will be removed in production release.
        /// This API unselects all the features passed in the input argument.
        /// </summary>
        /// <param name="features">List of features to be unselected.</param>
        [Obsolete]
        public void UnSetFeature(IEnumerable<Feature> features)
        {
            try
            {
                if (this.productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("No product found. Please add the product");
                }

                // Count() enumerates the sequence once here, and the foreach below enumerates it
                // again.
                if (features == null || features.Count() == 0)
                {
                    throw new ArgumentException("Empty feature list");
                }

                List<OptionManager.Feature> tmpFeatures = new List<OptionManager.Feature>();

                foreach (Feature feature in features)
                {
                    if (GetFeatureInformation(feature.FeatureId).Classification == FeatureType.System)
                    {
                        // System features go to the option manager with robot 0, while callers see
                        // them with robot 1.
                        tmpFeatures.Add(new OptionManager.Feature(feature.FeatureId, 0));
                    }
                    else
                    {
                        tmpFeatures.Add(new OptionManager.Feature(feature.FeatureId, feature.RobotNumber));
                    }
                }

                // All features are passed in one call, after the whole list has been converted. A
                // bad id aborts the call before anything is unset.
                this.optionMngrObject.UnSetFeature(tmpFeatures);
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API returns list of selected features.
        /// </summary>
        /// <returns>List of Features having feature id, name and robot number which are selected for the generation of settings.</returns>
        [Obsolete("SelectedFeatures API is deprecated. Please use SelectedOptions API instead.")]
        public IEnumerable<Feature> SelectedFeatures()
        {
            if (productsInfoList.Count == 0)
            {
                throw new ProductSettingsException("Product not added");
            }

            // The set removes duplicates according to Feature equality. System features are all
            // given robot 1, so selecting the same System feature on several robots reports it
            // once.
            HashSet<Feature> features = new HashSet<Feature>();
            foreach (OptionManager.Feature feature in optionMngrObject.SelectedFeatures)
            {
                FeatureInformation selFeature = GetFeatureInformation(feature.FeatureId);
                if (selFeature.Classification == FeatureType.System)
                {
                    features.Add(new Feature(feature.FeatureId, selFeature.DisplayName, 1));
                }
                else
                {
                    features.Add(new Feature(feature.FeatureId, selFeature.DisplayName, feature.RobotNumber));
                }
            }
            return features.ToList();
        }

        [Obsolete("ClearSelection API is deprecated. Please use ClearSelectedOptions API instead.")]
        public void ClearSelection()
        {
            // No product check here, unlike most other APIs.
            try
            {
                this.optionMngrObject.ClearSelection();
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API return Settings structure.
        /// DEPRECATED. MAYBE REMOVED IN THE FUTURE. USE GetSettings2 API INSTEAD.
        /// </summary>
        [Obsolete("GetSettings API is deprecated. Please use GetSettings2 API instead.")]
        public Settings GetSettings
        {
            get
            {
                Settings settings = new Settings();

                // Features come from SelectedFeatures, so this getter throws when no product has
                // been added.
                foreach (Feature ftr in SelectedFeatures())
                {
                    settings.features.Add(ftr);
                }                                

                // Products are grouped by type in the order of supportedProducts, not in the order
                // they were added.
                foreach (ProductType type in this.supportedProducts)
                {
                    // Get list of information of given product type
                    List<ProductInformation> products = GetProduct(type);

                    if (products.Count != 0)
                    {
                        settings.products.AddRange(products);
                    }
                }

                settings.isSettingsGeneratedBySettingsManager = true;
                // The settings object shares this manager's live option manager instead of holding
                // a snapshot.
                settings.OptionMngrObject = this.optionMngrObject;

                return settings;
            }
        }

        /// <summary>
        /// This API return Settings2 structure.
        /// </summary>
        public Settings2 GetSettings2
        {
            get
            {                
                Settings2 settings2 = new Settings2();

                // set serial number
                settings2.SetSerialNumber(this.serialNumber);

                // Options come from SelectedOptions, so this getter throws when no product has
                // been added. Every read builds a new Settings2.
                foreach (OptionManager.Option option in this.SelectedOptions())
                {
                    settings2.options.Add(option);
                }

                foreach (ProductType type in this.supportedProducts)
                {
                    // Get list of information of given product type
                    List<ProductInformation> products = GetProduct(type);

                    if (products.Count != 0)
                    {
                        settings2.products.AddRange(products);
                    }
                }

                settings2.isSettingsGeneratedBySettingsManager = true;
                // Shares the live option manager, so later selection changes are visible through
                // the returned settings.
                settings2.OptionMngrObject = this.optionMngrObject;

                // Every read replaces the value that RobotSettings returns for all instances.
                SettingsManager.settings2 = settings2;

                return settings2;
            }
        }
        /// <summary>
        /// Null until GetSettings2 has been read at least once by any instance.
        /// </summary>
        internal static Settings2 RobotSettings
        {
            get
            {
                return settings2;
            }
        }

        [CLSCompliant(false)]
        public IEnumerable<OptionManager.Option> SelectedOptions()
        {
            if (productsInfoList.Count == 0)
            {
                throw new ProductSettingsException("Product not added");
            }

            List<OptionManager.Option> features = new List<OptionManager.Option>();            
            features.AddRange(optionMngrObject.SelectedSystemOptions);            
            features.AddRange(optionMngrObject.SelectedRobotOptions);
            return features;
        }

        /// <summary>
        /// This API is for debug purpose. This should not be used. This API can be changed anytime.
        /// </summary>
        /// <param name="ftr"></param>
        /// <returns></returns>
        public string GetStoredPath(Feature ftr)
        {
            string strPaths = null;

            // For a System feature, the first matching option's path is returned without a
            // separator. When none matches, the robot options are searched instead.
            if (GetFeatureInformation(ftr.FeatureId).Classification == FeatureType.System)
            {
                foreach (OptionManager.Option option in optionMngrObject.SelectedSystemOptions)
                {
                    if (ftr.FeatureId == option.OptionID)
                    {
                        return option.Path;
                    }
                }
            }

            foreach (OptionManager.Option option in optionMngrObject.SelectedRobotOptions)
            {
                if (ftr.FeatureId == option.OptionID)
                {
                    // The paths of every robot that has the option are joined, each followed by
                    // ";". Example: two robots give "p1;p2;". With no match, the result is null.
                    strPaths += option.Path + ";";
                }
            }

            return strPaths;
        }

        /// <summary>
        /// Clear the selection. After clear of the option need to add again else it return empty collection upon GetSettings2()
        /// </summary>
        /// <exception cref="ProductSettingsException">If encounter any exception during setting the product information.</exception>
        public void ClearSelectedOptions()
        {
            // No product check. Failures are wrapped as ProductSettingsException.
            try
            {
                this.optionMngrObject.ClearSelectedOptions();
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }            
        }

        #endregion

        private List<ProductInformation> GetProduct(ProductType productType)
        {
            List<ProductInformation> prodInfoList = new List<ProductInformation>();
            foreach (ProductInformation prodInfo in productsInfoList)
            {
                if (prodInfo.ProductType == productType)
                {
                    prodInfoList.Add(prodInfo);
                }
            }
            return prodInfoList;
        }

        /// <summary>
        /// Merges into an existing target when one is given. Calling it again for a same-named
        /// category adds that category's groups to the target instead of replacing them.
        /// </summary>
        internal static CategoryInformation ConvertCategoryInformationToCategoryInfo(OptionManager.CategoryInformation catInfomation, CategoryInformation categoryInfo = null)
        {
            try
            {
                if (categoryInfo == null)
                {
                    categoryInfo = new CategoryInformation();
                }

                // Name and feature type are taken from the first category merged in. Later
                // categories keep them.
                if (string.IsNullOrEmpty(categoryInfo.CategoryName))
                {
                    categoryInfo.CategoryName = catInfomation.Name;
                    categoryInfo.CategoryFeaturesType = (FeatureType)catInfomation.CategoryFeaturesType;
                }

                if (categoryInfo.Groups == null)
                {
                    categoryInfo.Groups = new List<GroupInformation>();
                }

                foreach (OptionManager.GroupInformation group in catInfomation.Groups)
                {
                    // Groups are joined by exact, case-sensitive name. Groups with the same name
                    // from different sources are merged into one.
                    GroupInformation groupInfo = categoryInfo.Groups.FirstOrDefault(g => g.GroupName == group.Name);
                    if (groupInfo == null)
                    {
                        groupInfo = new GroupInformation() { GroupName = group.Name };
                        categoryInfo.Groups.Add(groupInfo);
                    }
                    ConvertCat(group, groupInfo);
                }

                return categoryInfo;
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Empty;
                for (Exception current = ex; current != null; current = current.InnerException)
                {
                    exceptionMessage += "\n" + current.ToString();
                }
                throw new ProductSettingsException(exceptionMessage);
            }
        }

        /// <summary>
        /// Recursively merges features and subgroups into groupInf, joining features by id and
        /// groups by name. Running it twice with the same input adds nothing new.
        /// </summary>
        private static void ConvertCat(OptionManager.GroupInformation group, GroupInformation groupInf)
        {
            try
            {
                if (groupInf.Features == null)
                {
                    groupInf.Features = new List<GroupFeatureInformation>();
                }

                foreach (OptionManager.GroupFeatureInformation featureInfo in group.Features)
                {
                    // Features are joined by id, so a feature listed twice in a group appears
                    // once, and its nested groups are merged.
                    GroupFeatureInformation groupFeature = groupInf.Features.FirstOrDefault(f => f.Feature == featureInfo.Id);
                    if (groupFeature == null)
                    {
                        groupFeature = new GroupFeatureInformation() { Feature = featureInfo.Id };
                        groupInf.Features.Add(groupFeature);
                    }

                    if (groupFeature.Groups == null)
                    {
                        groupFeature.Groups = new List<GroupInformation>();
                    }

                    if (featureInfo.Groups.Count > 0)
                    {
                        foreach (OptionManager.GroupInformation featureGroup in featureInfo.Groups)
                        {
                            GroupInformation featureGroupInfo = groupFeature.Groups.FirstOrDefault(g => g.GroupName == featureGroup.Name);
                            if (featureGroupInfo == null)
                            {
                                featureGroupInfo = new GroupInformation() { GroupName = featureGroup.Name };
                                groupFeature.Groups.Add(featureGroupInfo);
                            }
                            // Recurses into each nested group of the feature and merges it by
                            // name.
                            ConvertCat(featureGroup, featureGroupInfo);
                        }
                    }
                }

                if (groupInf.Groups == null)
                {
                    groupInf.Groups = new List<GroupInformation>();
                }

                foreach (OptionManager.GroupInformation subGroup in group.Groups)
                {
                    GroupInformation subGroupInfo = groupInf.Groups.FirstOrDefault(g => g.GroupName == subGroup.Name);
                    if (subGroupInfo == null)
                    {
                        subGroupInfo = new GroupInformation() { GroupName = subGroup.Name };
                        groupInf.Groups.Add(subGroupInfo);
                    }
                    // Subgroups are merged the same way, depth-first.
                    ConvertCat(subGroup, subGroupInfo);
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Empty;
                for (Exception current = ex; current != null; current = current.InnerException)
                {
                    exceptionMessage += "\n" + current.ToString();
                }
                throw new ProductSettingsException(exceptionMessage);
            }
        }

        #region Obsolete apis

        /// <summary>
        /// This API is for the test purpose only. Please use SetFeature(DependencySelection dep, SelectionStrategy.Default) instead
        /// </summary>
        /// <param name="dependencySelection"> This class has list of add features to select group of features in one go.</param>
        [Obsolete]
        public void SetFeature(DependencySelection dependencySelection)
        {
            try
            {
                if (productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("No product found. Please add the product");
                }

                // A null Selection throws here and is wrapped as ProductSettingsException.
                if (dependencySelection == null || !dependencySelection.Selection.Any())
                {
                    throw new ArgumentException("Invalid dependency selection");
                }

                Queue<OptionManager.Feature> tmpFeatureQueue = new Queue<OptionManager.Feature>();

                foreach (Feature feature in dependencySelection.Selection)
                {
                    if (GetFeatureInformation(feature.FeatureId).Classification == FeatureType.System)
                    {
                        // System features go to the option manager with robot 0.
                        tmpFeatureQueue.Enqueue(new OptionManager.Feature(feature.FeatureId, 0));
                    }
                    else
                    {
                        tmpFeatureQueue.Enqueue(new OptionManager.Feature(feature.FeatureId, feature.RobotNumber));
                    }
                }

                // Moving the items from the queue onto a stack reverses the order. Selection A, B,
                // C is handed over as C, B, A, with the last input on top.
                Stack<OptionManager.Feature> tmpFeatureStack = new Stack<OptionManager.Feature>();

                while (tmpFeatureQueue.Count != 0)
                {
                    tmpFeatureStack.Push(tmpFeatureQueue.Dequeue());
                }

                var dep = new OptionManager.DependencySelection(tmpFeatureStack);

                // Nothing is returned. The result of the option manager is discarded.
                this.optionMngrObject.SetFeature(dep);
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API is for the test purpose only. Please use SetFeature(DependencySelection dep, SelectionStrategy.Default) instead. This API will be removed in production release.
        /// </summary>
        [Obsolete]
        public IEnumerable<Feature> AdvanceSetFeature(DependencySelection dependencySelection)
        {
            try
            {
                if (productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("No product found. Please add the product");
                }

                if (dependencySelection == null || !dependencySelection.Selection.Any())
                {
                    throw new ArgumentException("Invalid dependency selection");
                }

                List<Feature> result = new List<Feature>();

                Queue<OptionManager.Feature> tmpFeatureQueue = new Queue<OptionManager.Feature>();

                foreach (Feature feature in dependencySelection.Selection)
                {
                    // System features are converted to robot 0 for the option manager, as in
                    // SetFeature.
                    if (GetFeatureInformation(feature.FeatureId).Classification == FeatureType.System)
                    {
                        tmpFeatureQueue.Enqueue(new OptionManager.Feature(feature.FeatureId, 0));
                    }
                    else
                    {
                        tmpFeatureQueue.Enqueue(new OptionManager.Feature(feature.FeatureId, feature.RobotNumber));
                    }
                }

                // Reverses the selection order, as in SetFeature(DependencySelection).
                Stack<OptionManager.Feature> tmpFeatureStack = new Stack<OptionManager.Feature>();

                while (tmpFeatureQueue.Count != 0)
                {
                    tmpFeatureStack.Push(tmpFeatureQueue.Dequeue());
                }

                OptionManager.DependencySelection dep = new OptionManager.DependencySelection(tmpFeatureStack);                

                IEnumerable<OptionManager.Feature> features = this.optionMngrObject.SetFeature(dep);

                foreach (OptionManager.Feature feature in features)
                {
                    if (GetFeatureInformation(feature.FeatureId).Classification == FeatureType.System)
                    {
                        // System features in the result are reported with robot 1, while robot 0
                        // was sent in.
                        result.Add(new Feature(feature.FeatureId, 1));
                    }
                    else
                    {
                        result.Add(new Feature(feature.FeatureId, feature.RobotNumber));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }

        /// <summary>
        /// This API is for the test purpose only. Please use SetFeature(DependencySelection dep, SelectionStrategy.Default) instead. This API will be removed in production release.
        /// </summary>
        /// <param name="feature">Feature information like feature id, name and robot number.</param>
        /// <returns>Result of the selection. If the selection of this feature requires selection of some other processes then it return
        /// SetFeatureResult(List of DependencySelection list which contains more features to be selected along with the given feature.). </returns>
        [Obsolete]
        public SetFeatureResult SetFeature(Feature feature)
        {
            try
            {
                if (this.productsInfoList.Count == 0)
                {
                    throw new ProductSettingsException("No product found. Please add the product");
                }

                if (feature == null || string.IsNullOrWhiteSpace(feature.FeatureId))
                {
                    throw new ArgumentException("Invalid feature id");
                }

                OptionManager.SelectionItems selectionItems = this.optionMngrObject.SetFeature(new OptionManager.Feature(feature.FeatureId, feature.RobotNumber));

                SetFeatureResult setFeatureResult = new SetFeatureResult();

                // Only conflicts and dependencies go on to build lists. The other statuses return
                // at once with empty lists.
                if (selectionItems.Status == OptionManager.SelectionStatus.FoundConflicts)
                {
                    setFeatureResult.Status = SelectionStatus.FoundConflicts;
                }
                else if (selectionItems.Status == OptionManager.SelectionStatus.FoundDependencies)
                {
                    setFeatureResult.Status = SelectionStatus.FoundDependencies;
                }
                else if (selectionItems.Status == OptionManager.SelectionStatus.ExceedLicenseLimit)
                {
                    setFeatureResult.Status = SelectionStatus.ExceedLicenseLimit;
                    return setFeatureResult;
                }
                else if (selectionItems.Status == OptionManager.SelectionStatus.ExceedUsageLimit)
                {
                    setFeatureResult.Status = SelectionStatus.ExceedUsageLimit;
                    return setFeatureResult;
                }
                else
                {
                    setFeatureResult.Status = SelectionStatus.SelectionOk;
                    return setFeatureResult;
                }

                // Conflicts are filled in for both FoundConflicts and FoundDependencies, whatever
                // the status.
                foreach (OptionManager.Feature feat in selectionItems.ConflictFeatures)
                {
                    if (GetFeatureInformation(feat.FeatureId).Classification == FeatureType.System)
                    {
                        setFeatureResult.ConflictFeatures.Add(new Feature(feat.FeatureId, 1));
                    }
                    else
                    {
                        setFeatureResult.ConflictFeatures.Add(new Feature(feat.FeatureId, feat.RobotNumber));
                    }
                }

                // Shared by all iterations, but drained completely into the stack at the end of
                // each one, so every selection starts empty.
                Queue<Feature> depFeatureQueue = new Queue<Feature>();

                foreach (OptionManager.DependencySelection dependencySelection in selectionItems.DependencySelections)
                {
                    foreach (OptionManager.Feature feat in dependencySelection.Selection)
                    {
                        // The requested feature is removed from each dependency set and then added
                        // last, so that after the stack reversal it is on top. Example:
                        // dependencies X, Y with request F become the stack F, Y, X.
                        if (string.Compare(feat.FeatureId, feature.FeatureId) != 0)
                        {
                            if (GetFeatureInformation(feat.FeatureId).Classification == FeatureType.System)
                            {
                                depFeatureQueue.Enqueue(new Feature(feat.FeatureId, 1));
                            }
                            else
                            {
                                depFeatureQueue.Enqueue(new Feature(feat.FeatureId, feat.RobotNumber));
                            }
                        }
                    }
                    // Appended with the caller's robot number, even for a System feature.
                    depFeatureQueue.Enqueue(new Feature(feature.FeatureId, feature.RobotNumber));

                    Stack<Feature> tmpDepFeatureStack = new Stack<Feature>();

                    while (depFeatureQueue.Count != 0)
                    {
                        tmpDepFeatureStack.Push(depFeatureQueue.Dequeue());
                    }
                    // Always true at this point, because the requested feature was just added.
                    if (tmpDepFeatureStack.Count > 0)
                    {
                        var dep = new DependencySelection(tmpDepFeatureStack);
                        setFeatureResult.DependencySelections.Add(dep);
                    }
                }

                return setFeatureResult;
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(CollectInnerExceptionMessage(ex));
            }
        }
        #endregion
    }
}
