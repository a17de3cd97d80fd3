/*
 * Loads product and feature selections from a settings file into API Feature and
 * ProductInformation lists, checks them against license files, and writes them back out as
 * settings, key-id or system files through OptionManager. The constructor fills the internal
 * features and products lists. SaveToFile and SaveKeyIdFile turn those lists back into
 * OptionManager types and emit products in the order GetProductsSequence computes. Verify,
 * SaveKeyIdFile and the feature lookups read OptionMngrObject, which neither constructor sets, so
 * it must be assigned before they run. The constructor and every save method rewrap any exception
 * as a ProductSettingsException that carries only the message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Wrapper class for storing Product Settings
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// List of Features which has been either selected for installation
        /// or has been part of input file given through 
        /// </summary>
        public IEnumerable<Feature> Features => this.features;

        
        /// <summary>
        /// List of products 
        /// </summary>
        public IEnumerable<ProductInformation> Products => this.products;

        /// <summary>
        /// Filled by the settings-file constructor. The Products property hands out this same list,
        /// so later changes to it show through Products.
        /// </summary>
        internal List<ProductInformation> products = new List<ProductInformation>();

        /// <summary>
        /// Answers whether a feature needs a license and supplies the RobotWare license serial
        /// number and product info. It is also handed unchecked to the settings-file generator.
        /// </summary>
        internal OptionManager.RoboticsOption OptionMngrObject;        

        /// <summary>
        /// Each entry carries a FeatureId and a robot number. GetProductFeatures assigns features
        /// to products by searching each FeatureId for a product Id.
        /// </summary>
        internal List<Feature> features = new List<Feature>();

        internal bool isSettingsGeneratedBySettingsManager = false;

        /// <summary>
        /// Setting class empty constructor
        /// </summary>        
        public Settings()
        {
        }

        /// <summary>
        /// Settings class parameterized constructor
        /// </summary>
        /// <param name="settingsFilePath">User Input settings File Path</param> 
        public Settings(string settingsFilePath)
        {
            // Any failure below, including a null path or a path whose parent cannot be resolved,
            // leaves the constructor as a ProductSettingsException.
            try
            {                
                // Only the containing folder is checked here; whether the file itself exists and
                // parses is left to ProductSettingsFileReader.
                if (!Directory.GetParent(settingsFilePath).Exists)
                {
                    throw new ArgumentException("Given Setting File Path is wrong");
                }

                // A path that ends in a directory separator has an empty file name and is rejected
                // here.
                if (string.IsNullOrEmpty(Path.GetFileName(settingsFilePath)))
                {
                    throw new ArgumentException("Given Setting File name is wrong");
                }

                OptionManager.ProductSettingsReader productSettingInfo = OptionManager.ProductSettingsReader.ProductSettingsFileReader(settingsFilePath);

                foreach (OptionManager.Feature settingFeature in productSettingInfo.SettingsFeatures)
                {
                    // Each setting feature is copied into the API Feature type together with its
                    // robot number; robot 0 (same as system) becomes robot 1.
                    Feature feature = new Feature(settingFeature.FeatureId, settingFeature.FeatureDisplayName, settingFeature.RobotNumber == 0 ? 1 : settingFeature.RobotNumber);
                    this.features.Add(feature);
                }

                foreach (OptionManager.ProductId settingsProduct in productSettingInfo.SettingsProducts)
                {
                    ProductId productId = new ProductId(settingsProduct.Name, settingsProduct.Version);

                    ProductInformation productInfo = new ProductInformation()
                    {
                        ProductIdentity = productId,
                        Id = settingsProduct.Id                        
                    };

                    // Ids are matched exactly and case-sensitively. Both robotcontrol and
                    // robotware map to RobotWare, and any Id not listed becomes an AddIn.
                    // GetProductsSequence, by contrast, recognises robotware case-insensitively
                    // but the boot server only in this exact case.
                    switch (settingsProduct.Id)
                    {
                        case "dravevio.robotics.robotcontrol":
                        case "dravevio.robotics.robotware":
                            productInfo.ProductType = ProductType.RobotWare;
                            break;

                        case "dravevio.robotics.robotware.bootserver":
                            productInfo.ProductType = ProductType.BootServer;
                            break;

                        case "dravevio.robotics.robotwareinstaller":
                            productInfo.ProductType = ProductType.RobotWareInstaller;
                            break;

                        case "dravevio.robotics.robotos":
                            productInfo.ProductType = ProductType.RobotOS;
                            break;

                        default:
                            productInfo.ProductType = ProductType.AddIn;
                            break;
                    }

                    this.products.Add(productInfo);
                }
            }
            catch (Exception exception)
            {
                // Only the message survives the rewrap; the inner exception is not attached, so
                // its type and stack trace are not available to callers.
                throw new ProductSettingsException(exception.Message);
            }
        }

        /// <summary>
        /// Save Feature selection to settings file as per Option Manager Product Schema.
        /// </summary>
        /// <param name="settingsFilePath">Settings File Path</param>        
        public void SaveToFile(string settingsFilePath)
        {
            try
            {
                // Same path checks as the constructor, so a bad path fails before anything is
                // converted.
                if (!Directory.GetParent(settingsFilePath).Exists)
                {
                    throw new ArgumentException("Given Setting File Path is wrong");
                }

                if (string.IsNullOrEmpty(Path.GetFileName(settingsFilePath)))
                {
                    throw new ArgumentException("Given Setting File name is wrong");
                }

                List<OptionManager.Feature> featuresList = new List<OptionManager.Feature>();
                // Only FeatureId and RobotNumber are written out; the display name read in by the
                // constructor is not passed on.
                foreach (Feature feature in this.features)
                {
                    OptionManager.Feature optionManagerFeature = new OptionManager.Feature()
                    {
                        FeatureId = feature.FeatureId,
                        RobotNumber = feature.RobotNumber
                    };

                    featuresList.Add(optionManagerFeature);
                }

                List<OptionManager.ProductId> productsList = new List<OptionManager.ProductId>();
                // Products are written in installation order, not in the order they were read.
                foreach (ProductInformation product in this.GetProductsSequence())
                {
                    OptionManager.ProductId productId = new OptionManager.ProductId(product.ProductIdentity.Name, product.ProductIdentity.Version)
                    {
                        Id = product.Id
                    };

                    productsList.Add(productId);
                }

                OptionManager.SettingsFileInputData settingsFileInputData = new OptionManager.SettingsFileInputData(settingsFilePath, featuresList, productsList, this.OptionMngrObject);
                OptionManager.FileGenerator.GenerateSettingsFile(settingsFileInputData);
            }
            catch (Exception exception)
            {
                throw new ProductSettingsException(exception.Message);
            }
        }

        /// <summary>
        /// Checks whether the settings can be configured for robot with available licenses
        /// </summary>
        /// <param name="licenseFiles">Available licenses</param>
        /// <returns>True if the settings can be installed for system with available licenses</returns>
        public bool Verify(IEnumerable<LicenseInformation> licenseFiles)
        {
            // An empty collection throws instead of returning false. A null collection fails
            // inside Any with ArgumentNullException, which is not rewrapped here.
            if (!licenseFiles.Any())
            {
                throw new ProductSettingsException("No license or list of licenses is found");
            }

            // Both sides keep only features that need a license, so features needing no license
            // never affect the result.
            List<string> licenseFilesLicenseFeatures = this.GetLicenseFilesLicenseFeatures(licenseFiles);
            List<string> settingsLicenseFeatures = this.GetSettingsLicenseFeatures();
                       
            // Matching is by FeatureId alone, and the robot number of a selected feature is
            // ignored. If no selected feature needs a license, the method returns true. Example:
            // settings needing A and B checked against licenses granting only A return false when
            // B is reached.
            foreach (var feature in settingsLicenseFeatures)
            {
                if (!licenseFilesLicenseFeatures.Contains(feature))
                {
                    return false;
                }
            }

            return true;
        }
                        
        /// <summary>
        /// Flattens every feature of every product in every license into one list of Ids.
        /// Duplicates are kept, which does not change the Contains checks in Verify.
        /// </summary>
        private List<string> GetLicenseFilesLicenseFeatures(IEnumerable<LicenseInformation> licenseFiles)
        {
            List<string> licenseFilesLicenseFeatures = new List<string>();
            
            foreach (var licenseFile in licenseFiles)
            {
                foreach (var product in licenseFile.Products)
                {
                    foreach (var feature in product.Features)
                    {
                        if (this.OptionMngrObject.GetFeatureInformation(feature.Id).IsRequiresLicense)
                        {
                            licenseFilesLicenseFeatures.Add(feature.Id);
                        }
                    }
                }
            }

            return licenseFilesLicenseFeatures;
        }
               
        /// <summary>
        /// The same FeatureId selected for several robots appears once per selection, and each copy
        /// is checked in Verify.
        /// </summary>
        private List<string> GetSettingsLicenseFeatures()
        {
            List<string> settingsLicenseFeatures = new List<string>();

            foreach (Feature feature in this.features)
            {
                if (this.OptionMngrObject.GetFeatureInformation(feature.FeatureId).IsRequiresLicense)
                {
                    settingsLicenseFeatures.Add(feature.FeatureId);
                }
            }

            return settingsLicenseFeatures;
        }

        /// <summary>
        /// Writes a key-id file listing each product, in installation order, with the features
        /// assigned to it. It also writes the RobotWare license serial number and the RobotWare
        /// version, both taken from OptionMngrObject.
        /// </summary>
        internal void SaveKeyIdFile(string keyIdFilePath)
        {
            try
            {
                if (!Directory.GetParent(keyIdFilePath).Exists)
                {
                    throw new ArgumentException("Given keyId File Path is wrong");
                }

                if (string.IsNullOrEmpty(Path.GetFileName(keyIdFilePath)))
                {
                    throw new ArgumentException("Given keyId File name is wrong");
                }

                List<OptionManager.Feature> featuresList = new List<OptionManager.Feature>();
                foreach (Feature feature in this.features)
                {
                    OptionManager.Feature optionManagerFeature = new OptionManager.Feature()
                    {
                        FeatureId = feature.FeatureId,
                        RobotNumber = feature.RobotNumber
                    };

                    featuresList.Add(optionManagerFeature);
                }

                List<OptionManager.ProductSelectedOptionsInfo> productsList = new List<OptionManager.ProductSelectedOptionsInfo>();
                foreach (ProductInformation product in this.GetProductsSequence())
                {
                    // Unlike SaveToFile, the product Id is passed through the ProductId
                    // constructor here.
                    OptionManager.ProductId productId = new OptionManager.ProductId(product.ProductIdentity.Name, product.ProductIdentity.Version, product.Id);

                    // Features are grouped per product by GetProductFeatures. A feature whose Id
                    // contains no product Id is in no group and so does not reach the key-id file.
                    OptionManager.ProductSelectedOptionsInfo productSelectedOptionsInfo = new OptionManager.ProductSelectedOptionsInfo(this.GetProductFeatures(product.Id), productId, product.ProductDescription);

                    productsList.Add(productSelectedOptionsInfo);
                }

                OptionManager.KeyIdFileInputData keyIdFileInputData = new OptionManager.KeyIdFileInputData(productsList)
                {
                    LicenseSerialNumber = this.OptionMngrObject.RobotWareLicenseSerialNumber,
                    KeyIdFilePath = keyIdFilePath,
                    RobotWareVersion = OptionManager.Utility.GetRobotWareVersion(this.OptionMngrObject.ProductInfo),
                    RoboticsOptionObject = this.OptionMngrObject
                };

                OptionManager.FileGenerator.GenerateKeyIdFile(keyIdFileInputData);
            }
            catch (Exception exception)
            {
                throw new ProductSettingsException(exception.Message);
            }
        }

        /// <summary>
        /// Builds fresh OptionManager copies, with FeatureId and RobotNumber, of the selected
        /// features attributed to the given product Id; the match is a case-sensitive substring
        /// test.
        /// </summary>
        private ICollection<OptionManager.Feature> GetProductFeatures(string id)
        {
            List<OptionManager.Feature> listProductFeature = new List<OptionManager.Feature>();

            foreach (Feature feature in this.features)
            {
                // A feature belongs to the product with the longest Id found in its FeatureId, so
                // the features of "x.bootserver" don't also go to "x".
                if (feature.FeatureId.Contains(id) && !RobInstallManagerUtility.HoldsLongerProductId(feature.FeatureId, id, this.products.Select(p => p.Id)))
                {
                    OptionManager.Feature productFeature = new OptionManager.Feature()
                    {
                        FeatureId = feature.FeatureId,
                        RobotNumber = feature.RobotNumber
                    };

                    listProductFeature.Add(productFeature);
                }
            }

            return listProductFeature;
        }

        /// <summary>
        /// Exact, case-sensitive Id match; the first product with that Id wins.
        /// </summary>
        private ProductInformation GetProductInformation(string id)
        {
            foreach (ProductInformation product in this.products)
            {
                if (product.Id == id)
                {
                    return product;
                }
            }

            // Returns null for an unknown Id; GetProductsSequence leaves such dependencies out.
            return null;
        }

        /// <summary>
        /// Gets the Products sequenced based on Installation Sequence.
        /// </summary>
        public IEnumerable<ProductInformation> GetProductsSequence()
        {
            // productsSequenceList is the result. dependentProductsList gathers every other
            // product, with each dependency placed just before the product that first names it.
            // sequenceList holds their InstallationSequence values for sorting.
            List<ProductInformation> productsSequenceList = new List<ProductInformation>();
            List<ProductInformation> dependentProductsList = new List<ProductInformation>();
            List<int> sequenceList = new List<int>();

            foreach (ProductInformation productInfo in this.products)
            {
                // RobotWare and the boot server lead the result, in the order they appear in
                // products.
                if (productInfo.Id.ToLower(CultureInfo.InvariantCulture) == "dravevio.robotics.robotware")
                {
                    productsSequenceList.Add(productInfo);
                }
                else if (productInfo.Id == "dravevio.robotics.robotware.bootserver")
                {
                    productsSequenceList.Add(productInfo);
                }
                else
                {
                    List<ProductDependencyInformation> dependentProductsInfo = new List<ProductDependencyInformation>(productInfo.ProductDependencyInfo);

                    // Dependencies are expanded only for a product not already pulled in as
                    // another product's dependency. A shared dependency can be added more than
                    // once, but later steps check productsSequenceList before adding, so no
                    // product is output twice.
                    if (!dependentProductsList.Contains(productInfo) && dependentProductsInfo.Count > 0)
                    {
                        foreach (var dependentProductInfo in dependentProductsInfo)
                        {
                            ProductInformation dependentProduct = this.GetProductInformation(dependentProductInfo.Id);
                            if (dependentProduct != null)
                            {
                                dependentProductsList.Add(dependentProduct);
                            }
                        }
                    }

                    if (!dependentProductsList.Contains(productInfo))
                    {
                        dependentProductsList.Add(productInfo);
                    }
                }
            }

            // Products without an InstallationSequence are placed at once, in list order.
            // Sequenced products wait for the sort below, so they always come after the
            // unsequenced ones.
            foreach (ProductInformation dependentProduct in dependentProductsList)
            {
                if (productsSequenceList.Contains(dependentProduct))
                {
                    continue;
                }

                if (dependentProduct.InstallationSequence == null)
                {
                    productsSequenceList.Add(dependentProduct);
                }
                else
                {
                    sequenceList.Add((int)dependentProduct.InstallationSequence);
                }
            }

            sequenceList.Sort();

            // For each sorted number, the first not-yet-placed product with that number is taken,
            // so ties keep list order. Example: products robotware, A (seq 20, depends on B), B
            // (seq 10) and C (no seq) give the dependent list B, A, C and the result robotware, C,
            // B, A.
            foreach (int sequenceNumber in sequenceList)
            {
                foreach (ProductInformation productinfo in dependentProductsList)
                {
                    if (productinfo.InstallationSequence == sequenceNumber && !productsSequenceList.Contains(productinfo))
                    {
                        productsSequenceList.Add(productinfo);
                        break;
                    }
                }
            }

            return productsSequenceList;
        }

        /// <summary>
        /// Saves System file to Path taken from Robotware options file.
        /// </summary>
        /// <param name="sysProductsInfo">Collection of product details for generating system file.</param>        
        internal void SaveSystemFile(ICollection<OptionManager.SystemFileProductInfo> sysProductsInfo)
        {
            try
            {
                // Uses none of this instance's features or products; it only forwards the given
                // product details and rewraps failures like the other save methods.
                OptionManager.FileGenerator.GenerateSystemFile(sysProductsInfo);
            }
            catch (Exception exception)
            {
                throw new ProductSettingsException(exception.Message);
            }
        }
    }
}
