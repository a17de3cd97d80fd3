using LicenseManager;
using OptionManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// A helper/utility class for rim 
    /// </summary>
    public class RobInstallManagerUtility
    {
        /// <summary>
        /// Marker serial number used by ValidateLicenseNumber and ValidateLicense; a license whose
        /// serial number equals this text is treated as virtual use.
        /// </summary>
        private const string LicenseTypeVirtual = "VIRTUAL_USE";

        /// <summary>
        /// Marker serial number for internal use; ValidateLicenseNumber lets it differ from another
        /// serial number unless the other side is VIRTUAL_USE.
        /// </summary>
        private const string LicenseTypeInternal = "INTERNAL_USE";

        /// <summary>
        /// Validates the controller settings by comparing with settings of products which are added to the Product list
        /// This method is used in Combined Model of RIM to check the compatibility of controller settings 
        /// with the compatible products and licenses.
        /// </summary>
        /// <param name="ctrl">The controller</param>
        /// <param name="productsHasToBeInstalled">product list that need to be validated</param>
        /// <param name="additionalLicenses">addditional license list that have to be installed</param>
        /// <param name="systemName">name of the system on the controller</param>
        /// <exception cref="IncompatibleSettingsException">thrown when the settings are not supported by the passed products</exception>
        /// <exception cref="System.Exception">thrown when there is any invalid parameter passed to the method</exception>
        [Obsolete]
        public static void ValidateControllerSettings(IController ctrl, IEnumerable<ProductInformation> productsHasToBeInstalled, IEnumerable<LicenseInformation> additionalLicenses, string systemName)
        {
            // Collects the controller's licenses, then the merged product list, and finally
            // replays the controller's saved features against them; each step needs the earlier
            // ones loaded.
            var fmservice = new SettingsManager(string.Empty);

            IEnumerable<LicenseInformation> licensesList = null;
            IEnumerable<ProductInformation> productsList = null;
            // The cast depends on the platform type: virtual controllers are read through
            // VCController, all others through RobotController for the named system.
            if (ctrl.ControllerPlatformType == PlatformType.VC)
            {
                VCController ctrlVC = (VCController)ctrl;
                licensesList = ctrlVC.GetLicenses();
                productsList = ctrlVC.GetUsedProducts();
            }
            else
            {
                RobotController ctrlRS = (RobotController)ctrl;
                licensesList = ctrlRS.GetLicenses(systemName);
                productsList = ctrlRS.ctrlProvider.GetSystemProductList(systemName);
            }

            // Licenses are added before any product so that feature selection later can be checked
            // against license limits.
            if (licensesList.Any())
            {
                fmservice.AddLicense(licensesList);
            }

            if (additionalLicenses != null)
            {
                fmservice.AddLicense(additionalLicenses);
            }

            // When nothing new is requested, the controller's current products are validated as
            // they are.
            if (productsHasToBeInstalled.Any())
            {
                if (productsList.Any())
                {
                    List<ProductInformation> keptProducts = new List<ProductInformation>();
                    List<ProductInformation> replacingProducts = new List<ProductInformation>();
                    // Builds the merged list: an installed product is kept only when no requested
                    // product has the same ProductType and name (ignoring case); otherwise the
                    // requested one replaces it. For example, installed {RobotWare 7.1, AddIn B}
                    // plus requested {RobotWare 7.2} gives kept {B} and replacements {RobotWare 7.2}.
                    foreach (ProductInformation installedProduct in productsList)
                    {
                        bool addProduct = true;
                        foreach (ProductInformation product in productsHasToBeInstalled)
                        {
                            if (installedProduct.ProductType == product.ProductType && installedProduct.ProductIdentity.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) == product.ProductIdentity.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                            {
                                // Only the first requested product with a matching type and name
                                // is taken as the replacement, so a second one falls through to
                                // the loop below.
                                replacingProducts.Add(product);
                                addProduct = false;
                                break;
                            }
                        }

                        if (addProduct)
                        {
                            keptProducts.Add(installedProduct);
                        }
                    }

                    if (keptProducts.Count() != 0)
                    {
                        fmservice.AddProduct(keptProducts);
                    }

                    if (replacingProducts.Count() != 0)
                    {
                        fmservice.AddProduct(replacingProducts);
                    }

                    // Requested products whose type is not installed yet are added one by one
                    // after the kept and replacement products.
                    foreach (ProductInformation productHasToBeInstalled in productsHasToBeInstalled)
                    {
                        if (!replacingProducts.Contains(productHasToBeInstalled))
                        {
                            fmservice.AddProduct(productHasToBeInstalled);
                        }
                    }
                }
                else
                {
                    fmservice.AddProduct(productsHasToBeInstalled);
                }
            }
            else
            {
                fmservice.AddProduct(productsList);
            }

            // The saved feature selection has to be read after the products are loaded, because
            // SetFeature checks each feature against those products and licenses.
            Settings controllerSettings;
            try
            {
                if (ctrl.ControllerPlatformType == PlatformType.VC)
                {
                    controllerSettings = ((VCController)ctrl).GetSettings();
                }
                else
                {
                    controllerSettings = ((RobotController)ctrl).GetSystemSettings(systemName);
                    // Only the robot-controller path checks for null; a null from the virtual path
                    // would fail at controllerSettings.Features below.
                    if (controllerSettings == null)
                    {
                        throw new IncompatibleSettingsException(systemName + " system does not has settings on controller");
                    }
                }
            }
            catch (InternalSystemException ex)
            {
                // If the controller does not have settings, the validation is skipped
                if (ex.Message != "Settings not FoundError with code: 1000 and msg: Product information not found")
                {
                    throw ex;
                }

                // Validation is skipped only for this exact message text, so a change in the
                // message wording turns the skip into a thrown exception.
                return;
            }

            // Copies the features into a list so the dependency check below can use Contains on
            // the controller's own selection.
            List<Feature> controllerFeatures = new List<Feature>();
            foreach (Feature feature in controllerSettings.Features)
            {
                controllerFeatures.Add(feature);
            }

            try
            {
                foreach (Feature feature in controllerFeatures)
                {
                    // Features are set in the controller's saved order; a failing status either
                    // finds a dependency option fully present in that selection or stops
                    // validation.
                    SetFeatureResult result = fmservice.SetFeature(feature);
                    if (result.Status != SelectionStatus.SelectionOk)
                    {
                        if (result.Status == SelectionStatus.FoundDependencies)
                        {
                            bool anyRequiredFeatureIsMissing = false;
                            DependencySelection requiredDependency = null;
                            // Picks the first dependency alternative whose features are all in the
                            // controller's selection; if none is fully present, the settings are
                            // rejected.
                            foreach (DependencySelection dependencySelection in result.DependencySelections)
                            {
                                anyRequiredFeatureIsMissing = false;
                                foreach (Feature dependencyFeature in dependencySelection.Selection)
                                {
                                    if (!controllerFeatures.Contains(dependencyFeature))
                                    {
                                        anyRequiredFeatureIsMissing = true;
                                        break;
                                    }
                                }

                                if (!anyRequiredFeatureIsMissing)
                                {
                                    requiredDependency = dependencySelection;
                                    anyRequiredFeatureIsMissing = false;
                                    break;
                                }
                            }

                            if (requiredDependency == null)
                            {
                                throw new IncompatibleSettingsException("Dependency Features are Missing: Check Controller settings");
                            }

                            // Only the chosen dependency is applied; the SetFeature result for
                            // that call is not checked.
                            fmservice.SetFeature(requiredDependency);
                        }
                        else
                        {
                            if (result.Status == SelectionStatus.FoundConflicts)
                            {
                                throw new IncompatibleSettingsException("Feaure " + feature.DisplayName + "is conflict with  already selected features: Check Controller settings");
                            }

                            if (result.Status == SelectionStatus.ExceedLicenseLimit)
                            {
                                throw new IncompatibleSettingsException("Feaure " + feature.DisplayName + "is ExceedLicenseLimit");
                            }

                            if (result.Status == SelectionStatus.ExceedUsageLimit)
                            {
                                throw new IncompatibleSettingsException("Feaure " + feature.DisplayName + "is ExceedUsageLimit");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in the loop, including the IncompatibleSettingsException thrown
                // inside it, is wrapped again so callers see one exception type; only the message
                // is kept.
                throw new IncompatibleSettingsException(ex.Message);
            }
        }

        /// <summary>
        /// Resolves the product dependencies to give proper installation sequence.
        /// using dependency information, find the products that need to be installed or uninstalled.
        /// Dependent product version are checked.
        /// If RobotWare is one of the products and BootServer is also one the dependent products
        /// minimum version given in the dependency information of RobotWare is successfully resolved.
        /// </summary>
        /// <param name="ctrl">The controller</param>
        /// <param name="chosenProduct">The root product whose dependency needs to be found.</param>
        /// <param name="distributionSearchPaths">The dependency product distribution search paths.</param>
        /// <returns>list of products that are dependents of the root product in the dependency product distribution</returns>
        /// <exception cref="InvalidProductDistributionException">thrown when a valid product distribution is not provided</exception>
        /// <exception cref="ProductNotFoundException">thrown when a dependency product is not found in the product distributions</exception>
        public static IEnumerable<ProductInformation> ResolveProductDependencies(IController ctrl, ProductInformation chosenProduct, IEnumerable<string> distributionSearchPaths, string systemName)
        {
            // Every folder in distributionSearchPaths has to hold at least one .rmf manifest, and
            // all of them are merged into one distribution list before the lookup.
            List<ProductInformation> productsHasToBeInstalled = new List<ProductInformation>();
            List<ProductInformation> distributionProducts = new List<ProductInformation>();

            // Get the distribution as a list of products
            foreach (string searchpath in distributionSearchPaths)
            {
                DirectoryInfo dir = new DirectoryInfo(searchpath);
                FileInfo[] files = dir.GetFiles("*.rmf");

                if (files.Count() == 0)
                {
                    // One empty search folder fails the whole call, even if other folders hold the
                    // needed manifests.
                    throw new InvalidProductDistributionException("Given productDistribution does not have any product manifest files");
                }

                foreach (FileInfo file in files)
                {
                    distributionProducts.Add(new ProductInformation(file.FullName));
                }
            }

            IEnumerable<ProductInformation> requestedInstalledProductList = null;
            if (ctrl.ControllerPlatformType == PlatformType.VC)
            {
                requestedInstalledProductList = ((VCController)ctrl).GetInstalledProducts();
            }
            else
            {
                requestedInstalledProductList = ((RobotController)ctrl).ctrlProvider.GetInstalledProducts(systemName);
            }

            // Copied into a list so that Contains below runs on a fixed collection.
            List<ProductInformation> installedProducts = new List<ProductInformation>();
            foreach (ProductInformation prod in requestedInstalledProductList)
            {
                installedProducts.Add(prod);
            }

            // A chosen product with no dependency entries yields an empty result, even when it is
            // not installed.
            if (chosenProduct.ProductDependencyInfo.Count() != 0)
            {
                // The root product is listed first, so it comes before its dependencies in the
                // result.
                if (!installedProducts.Contains(chosenProduct))
                {
                    productsHasToBeInstalled.Add(chosenProduct);
                }

                // Getting Target products list
                foreach (ProductDependencyInformation prodDependencyInfo in chosenProduct.ProductDependencyInfo)
                {
                    ResolveProductDependencies(prodDependencyInfo, distributionProducts, installedProducts, productsHasToBeInstalled);
                }
            }

            // On real controllers the payload folders of the installed products are deleted after
            // resolving, whatever the outcome, and this runs only when no exception came before
            // it.
            if (ctrl.ControllerPlatformType != PlatformType.VC)
            {
                foreach (ProductInformation installedprod in requestedInstalledProductList)
                {
                    if (Directory.Exists(installedprod.ProductPayloadPath))
                    {
                        Directory.Delete(installedprod.ProductPayloadPath, true);
                    }
                }
            }

            return productsHasToBeInstalled;
        }

        /// <summary>
        /// Resolves dependencies for several products against one another: the products list itself
        /// is used as the distribution for the lookup.
        /// </summary>
        internal static IEnumerable<ProductInformation> ResolveProductDependencies(IEnumerable<ProductInformation> products, IEnumerable<ProductInformation> installedProducts)
        {
            List<ProductInformation> productsHasToBeInstalled = new List<ProductInformation>();
            foreach (var p in products)
            {
                // Products with no dependency entries are left out of the result, even when they
                // are not installed.
                if (p.ProductDependencyInfo.Count() != 0)
                {
                    if (!installedProducts.Contains(p) && !productsHasToBeInstalled.Contains(p))
                    {
                        productsHasToBeInstalled.Add(p);
                    }

                    // Getting Target products list
                    foreach (ProductDependencyInformation prodDependencyInfo in p.ProductDependencyInfo)
                    {
                        ResolveProductDependencies(prodDependencyInfo, products, installedProducts, productsHasToBeInstalled);
                    }
                }
            }

            return productsHasToBeInstalled;
        }

        /// <summary>
        /// Resolves the product dependencies.
        /// This is a recursive method that updates the <paramref name="productsHasToBeInstalled"/> list that contains the required dependent 
        /// products that have to be installed in the controller.
        /// </summary>
        /// <param name="dependencyProductInfo">The dependency product information that specifies the dependent product details.</param>
        /// <param name="distributionProducts">The product distribution list</param>
        /// <param name="installedProducts">installed products list in the controller, this information is taken from the controller in which products have to be installed</param>
        /// <param name="productsHasToBeInstalled">updated list of products that have to be installed. IMPORTANT: updated results are put into this list </param>
        /// <exception cref="ProductNotFoundException">thrown when no required dependency product as asked by the base product information is present in the distribution</exception>
        public static void ResolveProductDependencies(ProductDependencyInformation dependencyProductInfo, IEnumerable<ProductInformation> distributionProducts, IEnumerable<ProductInformation> installedProducts, List<ProductInformation> productsHasToBeInstalled)
        {
            // Throws ProductNotFoundException when the dependency is missing from the distribution
            // or its version is out of range.
            ProductInformation product = LookUpProductFromDistribution(distributionProducts, dependencyProductInfo);

            // Installed dependencies are not walked further, so their own dependencies are taken
            // as satisfied. A product already in the list is not added or walked again, so a
            // shared dependency is added once and a dependency cycle ends.
            if (!installedProducts.Contains(product) && !productsHasToBeInstalled.Contains(product))
            {
                productsHasToBeInstalled.Add(product);
                foreach (ProductDependencyInformation pdi in product.ProductDependencyInfo)
                {
                    ResolveProductDependencies(pdi, distributionProducts, installedProducts, productsHasToBeInstalled);
                }
            }
        }

        /// <summary>
        /// Used to find the desired product mentioned by the <paramref name="dependencyProductInfo"/> in the <paramref name="distributionProducts"/>
        /// </summary>
        /// <param name="distributionProducts">The product distribution list</param>
        /// <param name="dependencyProductInfo">The dependency product information that as to be looked up in the product distribution</param>
        /// <returns>Product information that is found in the product distribution</returns>
        /// <exception cref="ProductNotFoundException">thrown when no required dependency product as asked by the base product information is present in the distribution</exception>
        private static ProductInformation LookUpProductFromDistribution(IEnumerable<ProductInformation> distributionProducts, ProductDependencyInformation dependencyProductInfo)
        {
            ProductInformation product = null;
            // Ids are compared case-insensitively; when several products share an id the last one
            // in the distribution wins.
            foreach (ProductInformation prod in distributionProducts)
            {
                if (prod.Id.ToLower(System.Globalization.CultureInfo.InvariantCulture) == dependencyProductInfo.Id.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    product = prod;
                }
            }

            if (product == null)
            {
                throw new ProductNotFoundException("Dependency product " + dependencyProductInfo.Name + " manifest is not found in the product location");
            }

            // Compares the minimum version with the product version, so VersionGreaterThan here
            // means the product is below the minimum. For example, min 6.10 and product 6.08
            // fails.
            VersionComparer minVersionComparer = new VersionComparer(dependencyProductInfo.MinVersion, product.ProductIdentity.Version);

            if (!string.IsNullOrEmpty(dependencyProductInfo.MaxVersion))
            {
                // Compares the product version with the maximum, so VersionGreaterThan here means
                // the product is above the maximum.
                VersionComparer maxVersionComparer = new VersionComparer(product.ProductIdentity.Version, dependencyProductInfo.MaxVersion);

                // A BootServer at or above its maximum version is accepted without the minimum
                // check.
                if (product.ProductIdentity.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "bootserver" && maxVersionComparer.VersionGreaterThanOrEqual)
                {
                    return product;
                }

                // Both bounds are inclusive: a product equal to the minimum or the maximum passes.
                if (minVersionComparer.VersionGreaterThan || maxVersionComparer.VersionGreaterThan)
                {
                    throw new ProductNotFoundException("Dependency product " + dependencyProductInfo.Name + " version is not in the range as per the root product dependency information");
                }
            }
            else
            {
                if (minVersionComparer.VersionGreaterThan)
                {
                    throw new ProductNotFoundException("Dependency product " + dependencyProductInfo.Name + " minimum version is not as per the root product dependency information");
                }
            }

            return product;
        }

        /// <summary>
        /// Gets the un installation sequence of products.
        /// </summary>
        /// <param name="products">The products.</param>
        /// <returns>The uninstallation sequence of products where RobotWare is uninstalled the last</returns>
        public static IEnumerable<ProductInformation> GetUnInstallationSequence(IEnumerable<ProductInformation> products)
        {
            List<ProductInformation> installationSequence = new List<ProductInformation>();
            List<ProductInformation> actualproducts = new List<ProductInformation>();

            ProductInformation robotwareProd = null;

            foreach (ProductInformation product in products)
            {
                // BootServer products are never part of the sequence.
                if (product.ProductType != ProductType.BootServer)
                {
                    if (product.ProductType == ProductType.RobotWare)
                    {
                        // If several RobotWare products are given, all but the last one are
                        // dropped.
                        robotwareProd = product;
                    }
                    else
                    {
                        actualproducts.Add(product);
                    }
                }
            }

            installationSequence.AddRange(actualproducts);

            if (robotwareProd != null)
            {
                installationSequence.Add(robotwareProd);
            }

            return installationSequence;
        }

        /// <summary>
        /// used to check if the system name passed to RIM is valid or not
        /// </summary>
        /// <param name="systemName">name of the system</param>
        /// <returns>true if valid otherwise false.</returns>
        /// <exception cref="InvalidSystemNameException"></exception>
        public static bool IsValidSystemName(string systemName)
        {
            if (string.IsNullOrEmpty(systemName))
            {
                throw new InvalidSystemNameException("system name has no value");
            }

            // First character is a letter, digit or Latin-1 letter; after that, '-', '.' and '_'
            // are also allowed, up to 56 characters in all.
            Regex rgx = new Regex("^[0-9A-Za-z\xC0-\xD6\xD8-\xDF\xE0-\xF6\xF8-\xFF][0-9A-Za-z\x2D.\x5F\xC0-\xD6\xD8-\xDF\xE0-\xF6\xF8-\xFF]{0,55}$");

            // The match result is only returned after the checks below, so an illegal name can
            // still throw instead of returning false.
            bool res = rgx.IsMatch(systemName);

            // Can only throw for names over 260 characters; the empty case has already thrown
            // above.
            if (systemName.Length < 1 || systemName.Length > 260)
            {
                throw new InvalidSystemNameException("system name length is too short or long");
            }

            // The regex already rejects a leading '.', so this throw gives a clearer error in
            // place of a plain false result.
            if (systemName.StartsWith("."))
            {
                throw new InvalidSystemNameException("system name has illegal start character");
            }

            if (systemName.EndsWith("."))
            {
                throw new InvalidSystemNameException("system name has illegal end character");
            }

            return res;
        }


        /// <summary>
        /// Creates the content of the programId file with the absolute paths of products that are in the selected payload
        /// This is for internal use for RIM. To be called only after loading the payload through
        /// </summary>
        /// <param name="program_id">absolute path of program_id</param>
        /// <param name="pIdList">list of products in the selected payload</param>
        /// <param name="ProductPath">absolute path of the product in the payload</param>
        /// <param name="IsCreateSystem">flag to check if create system action is to be performed</param>
        internal static void CreateProgramId(string program_id, IEnumerable<ProductId> pIdList, string ProductPath, Boolean IsCreateSystem)
        {
            Boolean payloadLoadedOnNetworkDrive = false;
            // The file is overwritten. Each line is either "Name_Version" or the product path
            // joined with "Name_Version".
            using (StreamWriter sw = new StreamWriter(program_id, false))
            {
                // With no ProductPath, only the bare "Name_Version" entries are written.
                if (ProductPath == null)
                {
                    foreach (ProductId productId in pIdList)
                    {
                        sw.WriteLine(productId.Name + "_" + productId.Version);
                    }
                }
                else
                {
                    if (IsCreateSystem)
                    {
                        DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();
                        foreach (ProductId productId in pIdList)
                        {
                            // Only the drive letter before ':' is compared. For example,
                            // "Z:\\payload" matches a mapped network drive "Z:\\".
                            string modifiedPathinProfile = System.IO.Path.GetPathRoot(ProductPath);
                            string actualPath = productId.Name + "_" + productId.Version;

                            foreach (System.IO.DriveInfo d in allDrives)
                            {
                                string curName = d.Name;
                                if (d.DriveType.ToString() == "Network")
                                {
                                    if (curName.Split(':')[0] == modifiedPathinProfile.Split(':')[0])
                                    {
                                        string networkProductPath = Path.Combine(ProductPath, actualPath);
                                        sw.WriteLine(networkProductPath);
                                        payloadLoadedOnNetworkDrive = true;
                                        // Once a network drive has matched, the flag stays set,
                                        // and later products are still written on this path.
                                        break;
                                    }
                                }
                            }
                        }
                    }


                    // Both halves reduce to "no network drive matched", so local paths are written
                    // for create-system and normal loads alike.
                    if ((!payloadLoadedOnNetworkDrive && !IsCreateSystem) || (IsCreateSystem && !payloadLoadedOnNetworkDrive))
                    {
                        foreach (ProductId productId in pIdList)
                        {
                            string path = productId.Name + "_" + productId.Version;
                            if (!payloadLoadedOnNetworkDrive)
                                sw.WriteLine(Path.Combine(ProductPath, path));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the installation sequence of products.
        /// </summary>
        /// <param name="products">The products.</param>
        /// <returns>The installation sequence of products where RobotWare is installed the first</returns>
        internal static IEnumerable<ProductInformation> GetInstallationSequence(IEnumerable<ProductInformation> products)
        {
            List<ProductInformation> installationSequence = new List<ProductInformation>();
            List<ProductInformation> actualproducts = new List<ProductInformation>();

            ProductInformation robotwareProd = null;
            foreach (ProductInformation product in products)
            {
                if (product.ProductType != ProductType.BootServer)
                {
                    if (product.ProductType == ProductType.RobotWare)
                    {
                        robotwareProd = product;
                    }
                    else
                    {
                        actualproducts.Add(product);
                    }
                }
            }

            if (robotwareProd != null)
            {
                installationSequence.Add(robotwareProd);
            }

            installationSequence.AddRange(actualproducts);

            return installationSequence;
        }

        /// <summary>
        /// Gets the selected features for a product that are to be selected in controller.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="OptionMngrObject">The option MNGR object.</param>
        /// <returns>The selected options</returns>
        internal static ICollection<OptionManager.Feature> GetProductSelectedFeatures(string productId, OptionManager.RoboticsOption OptionMngrObject)
        {
            List<OptionManager.Feature> features = new List<OptionManager.Feature>();

            foreach (OptionManager.Feature feature in OptionMngrObject.SelectedFeatures)
            {
                // Matches by substring, so "productId." found anywhere in the feature id counts,
                // not only as a prefix.
                if (IsProductFeature(feature.FeatureId, productId, OptionMngrObject))
                {
                    features.Add(feature);
                }
            }

            return features;
        }

        /// <summary>
        /// Builds Feature objects from the selected system options (count 1) and robot options
        /// (robot index). It keeps those of the product (IsProductFeature).
        /// </summary>
        internal static ICollection<OptionManager.Feature> GetProductSelectedOptions(string productId, OptionManager.RoboticsOption OptionMngrObject)
        {
            List<OptionManager.Feature> features = new List<OptionManager.Feature>();

            foreach (var systemOption in OptionMngrObject.SelectedSystemOptions)
            {
                OptionManager.Feature feature = new OptionManager.Feature(systemOption.OptionID, 1);
                if (systemOption.OptionDisplayName != null)
                {
                    feature.FeatureDisplayName = systemOption.OptionDisplayName;
                }

                if (IsProductFeature(feature.FeatureId, productId, OptionMngrObject))
                {
                    features.Add(feature);
                }
            }

            foreach (var robotOption in OptionMngrObject.SelectedRobotOptions)
            {
                OptionManager.Feature feature = new OptionManager.Feature(robotOption.OptionID, robotOption.RobotIndex);
                if (robotOption.OptionDisplayName != null)
                {
                    feature.FeatureDisplayName = robotOption.OptionDisplayName;
                }

                if (IsProductFeature(feature.FeatureId, productId, OptionMngrObject))
                {
                    features.Add(feature);
                }
            }

            return features;
        }

        /// <summary>
        /// Whether the feature id holds "productId." and no longer product id that holds productId, so
        /// the features of "x.bootserver" don't also go to "x".
        /// </summary>
        private static bool IsProductFeature(string featureId, string productId, OptionManager.RoboticsOption OptionMngrObject)
        {
            return featureId.Contains(productId + ".") && !HoldsLongerProductId(featureId, productId + ".", OptionMngrObject.ProductInfo.Select(p => p.Id + "."));
        }

        /// <summary>
        /// Whether the feature id also holds one of the product ids that is longer than id and holds it;
        /// the feature then belongs to that product and not to the product of id.
        /// </summary>
        internal static bool HoldsLongerProductId(string featureId, string id, IEnumerable<string> productIds)
        {
            return productIds.Any(p => p.Length > id.Length && p.Contains(id) && featureId.Contains(p));
        }

        /// <summary>
        /// Checks if non-DRAVEVIO addin is installable to the system.
        /// </summary>
        /// <param name="cSys">The controller system.</param>
        /// <param name="errorInfo">The error information ("okay" if no error).</param>
        /// <returns>true if non DRAVEVIO addin is installable else false</returns>
        internal static bool IsNonDravevioAddinInstallable(ControllerSystem cSys, out string errorInfo)
        {
            // Only the first product whose id lacks the "dravevio.robotics." prefix is checked;
            // the match is case-sensitive.
            bool isnonabbproduct = false;
            ProductInformation addinProd = null;
            foreach (ProductInformation prod in cSys.GetProducts())
            {
                if (!prod.Id.StartsWith("dravevio.robotics."))
                {
                    addinProd = prod;
                    isnonabbproduct = true;
                    break;
                }
            }

            if (!isnonabbproduct)
            {
                errorInfo = "okay";
                return true;
            }

            bool addInfeatureWithlicense = false;

            // An add-in whose manifest marks no feature as needing a license can be installed
            // without the Add-In Prepared option.
            foreach (OptionManager.FeatureInformation opInfo in OptionManager.FeatureInformation.GetFeatureInformation(addinProd.ProductManifestStream))
            {
                if (opInfo.IsRequiresLicense)
                {
                    addInfeatureWithlicense = true;
                    break;
                }
            }

            if (!addInfeatureWithlicense)
            {
                errorInfo = "okay";
                return true;
            }

            foreach (Feature f in cSys.SelectedSettings.Features)
            {
                // A licensed add-in needs the Add-In Prepared RobotWare option in the selected
                // settings; the id is compared case-insensitively.
                if (f.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "dravevio.robotics.robotware.options.addinprepared")
                {
                    errorInfo = "okay";
                    return true;
                }
            }

            errorInfo = addinProd.ProductIdentity.Name + " is missing RW option xxx-x RW Add-In Prepared";
            return false;
        }

        /// <summary>
        /// Checks if non-DRAVEVIO addin is installable to the system.
        /// </summary>
        /// <param name="cSys">The controller system.</param>
        /// <param name="errorInfo">The error information ("okay" if no error).</param>
        /// <returns>true if non DRAVEVIO addin is installable else false</returns>
        internal static bool IsNonDravevioAddinInstallable2(ControllerSystem2 cSys, out string errorInfo)
        {
            bool isnonabbproduct = false;
            ProductInformation addinProd = null;
            foreach (ProductInformation prod in cSys.GetProducts())
            {
                if (!prod.Id.StartsWith("dravevio.robotics."))
                {
                    addinProd = prod;
                    isnonabbproduct = true;
                    break;
                }
            }

            if (!isnonabbproduct)
            {
                errorInfo = "okay";
                return true;
            }

            bool addInfeatureWithlicense = false;

            foreach (OptionManager.FeatureInformation opInfo in OptionManager.FeatureInformation.GetFeatureInformation(addinProd.ProductManifestStream))
            {
                if (opInfo.IsRequiresLicense)
                {
                    addInfeatureWithlicense = true;
                    break;
                }
            }

            if (!addInfeatureWithlicense)
            {
                errorInfo = "okay";
                return true;
            }

            foreach (OptionManager.Option op in cSys.SelectedSettings2.options)
            {
                if (op.OptionID.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "dravevio.robotics.robotware.options.addinprepared")
                {
                    errorInfo = "okay";
                    return true;
                }
            }

            errorInfo = addinProd.ProductIdentity.Name + " is missing RW option xxx-x RW Add-In Prepared";
            return false;
        }

        /// <summary>
        /// Checks the new license's type against each added license: Unlimited and Binding compare
        /// serial numbers, while Volume compares site ids. A Volume license also needs a Binding
        /// license already added. Any failure is rethrown as LicenseNotCompatibleException.
        /// </summary>
        public static void ValidateLicenseFileTypes(LicenseInformation newLicense, IEnumerable<LicenseInformation> AddedLicensesList)
        {
            bool bindinglicenseExist = false;

            try
            {
                switch (newLicense.LicenseFileType)
                {
                    case (int)LicenseManager.LicenseInformation.LicenseType.ControllerLicense:
                        foreach (LicenseInformation l in AddedLicensesList)
                        {
                            switch (l.LicenseFileType)
                            {
                                case (int)LicenseManager.LicenseInformation.LicenseType.ControllerLicense:
                                    ValidateLicenseNumber(l.SerialNumber, newLicense.SerialNumber, null, null);
                                    break;

                                case (int)LicenseManager.LicenseInformation.LicenseType.BindingLicense:
                                    // Inside the Unlimited case this test is always true, so the
                                    // Volume branch below is never reached.
                                    if (newLicense.LicenseFileType == (int)LicenseManager.LicenseInformation.LicenseType.ControllerLicense)
                                    {
                                        ValidateLicenseNumber(l.SerialNumber, newLicense.SerialNumber, null, null);
                                    }
                                    else if (newLicense.LicenseFileType == (int)LicenseManager.LicenseInformation.LicenseType.VolumeLicense)
                                    {
                                        ValidateLicenseSiteId(l.SiteId, newLicense.SiteId);
                                    }

                                    break;

                                case (int)LicenseManager.LicenseInformation.LicenseType.VolumeLicense:
                                    ValidateLicenseSiteId(l.SiteId, newLicense.SiteId);
                                    break;
                            }
                        }

                        break;
                    case (int)LicenseManager.LicenseInformation.LicenseType.BindingLicense:

                        foreach (LicenseInformation l in AddedLicensesList)
                        {
                            switch (l.LicenseFileType)
                            {
                                case (int)LicenseManager.LicenseInformation.LicenseType.ControllerLicense:
                                case (int)LicenseManager.LicenseInformation.LicenseType.BindingLicense:
                                    ValidateLicenseNumber(l.SerialNumber, newLicense.SerialNumber, null, null);
                                    break;
                                case (int)LicenseManager.LicenseInformation.LicenseType.VolumeLicense:
                                    {
                                        // The type test is always true inside the Binding case;
                                        // the site id is compared only when the new license has
                                        // one.
                                        if (newLicense.LicenseFileType == (int)LicenseManager.LicenseInformation.LicenseType.BindingLicense
                                            && newLicense.SiteId != null)
                                        {
                                            ValidateLicenseSiteId(l.SiteId, newLicense.SiteId);
                                        }
                                    }

                                    break;
                            }
                        }

                        break;
                    case (int)LicenseManager.LicenseInformation.LicenseType.VolumeLicense:
                        foreach (LicenseInformation l in AddedLicensesList)
                        {
                            if (l.LicenseFileType == (int)LicenseManager.LicenseInformation.LicenseType.BindingLicense)
                            {
                                bindinglicenseExist = true;
                            }

                            switch (l.LicenseFileType)
                            {
                                case (int)LicenseManager.LicenseInformation.LicenseType.BindingLicense:
                                case (int)LicenseManager.LicenseInformation.LicenseType.VolumeLicense:
                                    ValidateLicenseSiteId(l.SiteId, newLicense.SiteId);
                                    break;
                            }
                        }

                        // For example, a Volume license added when only Unlimited licenses exist
                        // is rejected.
                        if (!bindinglicenseExist)
                        {
                            throw new LicenseNotCompatibleException("Before adding volume license a binding license with matching serial number and siteid has to be added");
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                // Wraps any exception, including the LicenseNotCompatibleException thrown above,
                // and adds its message to this prefix.
                throw new LicenseNotCompatibleException("Exception while valdiating license files." + e.Message);
            }
        }

        /// <summary>
        /// Different serial numbers pass only when one side is INTERNAL_USE and neither is
        /// VIRTUAL_USE. For example, "123" and INTERNAL_USE pass; "123" and "456" fail;
        /// INTERNAL_USE and VIRTUAL_USE fail. A null new serial number always passes.
        /// </summary>
        private static void ValidateLicenseNumber(string oldSerialNumber, string newSerialNumber, string oldLicenseType = null, string newLicenseType = null)
        {
            if (newSerialNumber != null && oldSerialNumber != newSerialNumber)
            {
                var oldAsInternal = oldSerialNumber == LicenseTypeInternal;
                var oldAsVirtual = oldSerialNumber == LicenseTypeVirtual;
                var newAsInternal = newSerialNumber == LicenseTypeInternal;
                var newAsVirtual = newSerialNumber == LicenseTypeVirtual;

                if ((!oldAsInternal && !newAsInternal) || oldAsVirtual || newAsVirtual)
                {
                    throw new LicenseNotCompatibleException("Already added " + oldSerialNumber + " " + oldLicenseType + " license is not compatible with " + newSerialNumber + " " + newLicenseType + " license");
                }
            }
        }

        /// <summary>
        /// A null new site id always passes; otherwise the site ids must match exactly, case
        /// included.
        /// </summary>
        private static void ValidateLicenseSiteId(string oldSiteId, string newSiteId)
        {
            if (newSiteId != null && oldSiteId != newSiteId)
            {
                throw new LicenseNotCompatibleException("Already added SiteId " + oldSiteId + " is not compatible with " + newSiteId);
            }
        }

        private static bool IsRobotWare(ProductLicense prodLic)
        {
            var prodid = prodLic.ProductId.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            // Both RobotWare and RobotControl ids count as RobotWare for the license rules below.
            return prodid == "dravevio.robotics.robotware" || prodid == "dravevio.robotics.robotcontrol";
        }

        /// <summary>
        /// validates if the new license is compatible with the already added license list
        /// </summary>
        /// <param name="newLicense">The license that is to be added</param>
        /// <param name="alreadyAddedLicenses">The already added license list</param>
        /// <exception cref="LicenseNotCompatibleException">thrown when the license is not compatible with the already added license list</exception>
        /// <exception cref="SameNameLicensealreadyAdded">thrown when the license is already added</exception>
        public static void ValidateLicense(LicenseInformation newLicense, IEnumerable<LicenseInformation> alreadyAddedLicenses)
        {
            // The first license is always accepted, with no type or serial checks.
            if (alreadyAddedLicenses.Count() == 0)
            {
                return;
            }

            foreach (var license in alreadyAddedLicenses)
            {
                // Licenses with the same Guid count as duplicates.
                if (license.Guid == newLicense.Guid)
                {
                    throw new SameNameLicensealreadyAdded();
                }
            }

            ValidateLicenseFileTypes(newLicense, alreadyAddedLicenses);

            // Check the serial number and siteID compatibility only for unlimited license
            if (string.IsNullOrEmpty(newLicense.SiteId))
            {
                var addedRwLicenses = new List<string>();
                var addedNonRwLicenses = new List<string>();

                foreach (LicenseInformation l in alreadyAddedLicenses)
                {
                    // A license is added once per product it covers, so it can appear in both
                    // lists. RobotWare products with an empty serial number are counted as
                    // non-RobotWare.
                    foreach (ProductLicense pl in l.Products)
                    {
                        if (IsRobotWare(pl) && !string.IsNullOrEmpty(l.SerialNumber))
                        {
                            addedRwLicenses.Add(l.SerialNumber);
                        }
                        else
                        {
                            addedNonRwLicenses.Add(l.SerialNumber);
                        }
                    }
                }

                var isRwLic = false;
                var isNonRwAddInLic = false;

                // A license can cover RobotWare and add-ins together, and then both rule sets
                // below apply.
                foreach (ProductLicense l in newLicense.Products)
                {
                    if (IsRobotWare(l))
                    {
                        isRwLic = true;
                    }
                    else
                    {
                        isNonRwAddInLic = true;
                    }
                }

                if (isRwLic)
                {
                    // An INTERNAL_USE RobotWare license cannot join a VIRTUAL_USE add-in license.
                    if (newLicense.SerialNumber == LicenseTypeInternal)
                    {
                        // New = RW, Serial_no = Internal_use ==> check for Addin with virtual_use license
                        if (addedNonRwLicenses.Count > 0 && addedNonRwLicenses.Contains(LicenseTypeVirtual))
                        {
                            throw new LicenseNotCompatibleException("Already added VIRTUAL_USE Addin license is not compatible with INTERNAL_USE RW License");
                        }
                    }
                    else if (newLicense.SerialNumber == LicenseTypeVirtual)
                    {
                        // New = RW, Serial_no = Virtual_use ==> check for 'any RW' in addedLicenses
                        if (addedRwLicenses.Count > 0)
                        {
                            foreach (string rwSerialNum in addedRwLicenses)
                            {
                                ValidateLicenseNumber(rwSerialNum, newLicense.SerialNumber, "RobotWare", "RobotWare");
                            }
                        }
                    }
                    else
                    {
                        // New = RW, Serial_no = any other
                        // Condition 1: New RW and previously added Addin with Virtual_use
                        if (addedNonRwLicenses.Count > 0 && addedNonRwLicenses.Contains(LicenseTypeVirtual))
                        {
                            throw new LicenseNotCompatibleException("Already added VIRTUAL_USE Addin license is not compatible with " + newLicense.SerialNumber + " RW License");
                        }

                        // Condition 2: RW Serial number is different from previously added RW
                        if (addedRwLicenses.Count > 0)
                        {
                            foreach (string rwSerialNum in addedRwLicenses)
                            {
                                ValidateLicenseNumber(rwSerialNum, newLicense.SerialNumber, "RobotWare", "RobotWare");
                            }
                        }
                    }
                }

                // For add-ins, only INTERNAL_USE and VIRTUAL_USE serials are checked against added
                // RobotWare serials; any other add-in serial is not checked.
                if (isNonRwAddInLic)
                {
                    if (newLicense.SerialNumber == LicenseTypeInternal)
                    {
                        if (addedRwLicenses.Count > 0)
                        {
                            // New = Addin, Serial_no = Internal_use ==> check for any "RW" with virtual_use license
                            foreach (string rwSerialNum in addedRwLicenses)
                            {
                                ValidateLicenseNumber(rwSerialNum, newLicense.SerialNumber, "RobotWare", "Addin");
                            }
                        }
                    }
                    else if (newLicense.SerialNumber == LicenseTypeVirtual)
                    {
                        if (addedRwLicenses.Count > 0)
                        {
                            // New = Addin, Serial_no = Virtual_use ==> check for "RW" with serial number license
                            foreach (string rwSerialNum in addedRwLicenses)
                            {
                                ValidateLicenseNumber(rwSerialNum, newLicense.SerialNumber, "RobotWare", "Addin");
                            }
                        }
                    }
                }
            }
        }
    }
}
