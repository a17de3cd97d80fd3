using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Wrapper class for storing Product Settings as Option Manager options; the twin of Settings,
    /// which holds features. Reads and writes controller.rsf, also in the "2.0" form that adds each
    /// product's installation sequence and distribution identity.
    /// </summary>
    public class Settings2
    {
        /// <summary>
        /// The "2.0" form has this version on the settings element and three more attributes on
        /// each product element.
        /// </summary>
        private const string Version2 = "2.0", SequenceAttribute = "InstallationSequence",
            DistributionNameAttribute = "DistributionName", DistributionVersionAttribute = "DistributionVersion";

        /// <summary>
        /// List of options which have been either selected for installation or read from a settings file.
        /// </summary>
        [CLSCompliant(false)]
        public IEnumerable<OptionManager.Option> Options => this.options;

        /// <summary>
        /// List of products
        /// </summary>
        public IEnumerable<ProductInformation> Products => this.products;

        internal List<ProductInformation> products = new List<ProductInformation>();

        internal List<OptionManager.Option> options = new List<OptionManager.Option>();

        /// <summary>
        /// Must be set before SaveToFile or SaveKeyIdFile runs, as in Settings.
        /// </summary>
        internal OptionManager.RoboticsOption OptionMngrObject;

        internal bool isSettingsGeneratedBySettingsManager = false;

        /// <summary>
        /// Controller serial number given to the SettingsManager, for simulator variant creation;
        /// empty when none was given.
        /// </summary>
        private string serialNumber = "";

        /// <summary>
        /// Settings2 class empty constructor
        /// </summary>
        public Settings2()
        {
        }

        /// <summary>
        /// Reads a settings file, in the first or the "2.0" form.
        /// </summary>
        /// <param name="settingsFilePath">User Input settings File Path</param>
        public Settings2(string settingsFilePath)
        {
            // Products and their types are read as Settings reads them; its errors are already
            // ProductSettingsException.
            this.products.AddRange(new Settings(settingsFilePath).products);
            try
            {
                OptionManager.ProductSettingsReader productSettingInfo = OptionManager.ProductSettingsReader.ProductSettingsFileReader(settingsFilePath);
                foreach (OptionManager.Feature settingFeature in productSettingInfo.SettingsFeatures)
                {
                    // Robot 0 (same as system) is a system option, any other number a robot option.
                    OptionManager.Option option = settingFeature.RobotNumber == 0
                        ? new OptionManager.SystemOption()
                        : new OptionManager.RobotOption { RobotIndex = settingFeature.RobotNumber };
                    option.OptionID = settingFeature.FeatureId;
                    option.OptionDisplayName = settingFeature.FeatureDisplayName;
                    this.options.Add(option);
                }

                XDocument document = XDocument.Load(settingsFilePath);
                if ((string)document.Root.Attribute(OptionManager.Resources.VersionAttribute) == Version2)
                {
                    // Product elements come in the order Settings read them.
                    int index = 0;
                    foreach (XPathNavigator productNode in document.CreateNavigator().Select(OptionManager.Constants.ALLPRODUCTSINFOXPATH))
                    {
                        ProductInformation product = this.products[index++];
                        string sequence = productNode.GetAttribute(SequenceAttribute, string.Empty);
                        if (sequence.Length > 0)
                        {
                            product.InstallationSequence = int.Parse(sequence, CultureInfo.InvariantCulture);
                        }

                        string distributionName = productNode.GetAttribute(DistributionNameAttribute, string.Empty);
                        if (distributionName.Length > 0)
                        {
                            product.DistributionIdentity = new DistributionId(distributionName, productNode.GetAttribute(DistributionVersionAttribute, string.Empty));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new ProductSettingsException(exception.Message);
            }
        }

        /// <summary>
        /// Save option selection to settings file as per Option Manager Product Schema.
        /// </summary>
        /// <param name="settingsFilePath">Settings File Path</param>
        public void SaveToFile(string settingsFilePath)
        {
            this.ToSettings().SaveToFile(settingsFilePath);
        }

        /// <summary>
        /// Saves the settings file in the "2.0" form: products in installation order, each with
        /// its installation sequence, distribution identity and options.
        /// </summary>
        /// <param name="settingsFilePath">Settings File Path</param>
        public void SaveToFile_v2(string settingsFilePath)
        {
            try
            {
                if (!Directory.GetParent(settingsFilePath).Exists)
                {
                    throw new ArgumentException("Given Setting File Path is wrong");
                }

                if (string.IsNullOrEmpty(Path.GetFileName(settingsFilePath)))
                {
                    throw new ArgumentException("Given Setting File name is wrong");
                }

                XElement productsElement = new XElement(OptionManager.Resources.ProductsStr);
                int sequence = 0;
                foreach (ProductInformation product in this.GetProductsSequence())
                {
                    XElement productElement = new XElement(OptionManager.Resources.ProductStr,
                        new XAttribute(OptionManager.Resources.Name, product.ProductIdentity.Name),
                        new XAttribute(OptionManager.Resources.Version, product.ProductIdentity.Version),
                        new XAttribute(OptionManager.Resources.Id, product.Id),
                        new XAttribute(SequenceAttribute, sequence++));
                    if (product.DistributionIdentity != null)
                    {
                        productElement.Add(new XAttribute(DistributionNameAttribute, product.DistributionIdentity.Name ?? ""),
                            new XAttribute(DistributionVersionAttribute, product.DistributionIdentity.Version ?? ""));
                    }

                    XElement featuresElement = new XElement(OptionManager.Resources.FeatureStr);
                    // As in Settings, an option belongs to the product with the longest Id its OptionID contains.
                    foreach (OptionManager.Option option in this.options.Where(o => o.OptionID.Contains(product.Id) && !RobInstallManagerUtility.HoldsLongerProductId(o.OptionID, product.Id, this.products.Select(p => p.Id))))
                    {
                        OptionManager.RobotOption robotOption = option as OptionManager.RobotOption;
                        featuresElement.Add(new XElement(OptionManager.Resources.FeatureElementStr,
                            new XAttribute(OptionManager.Resources.FeatureIdStr, option.OptionID),
                            new XAttribute(OptionManager.Resources.OptionNameStr, option.OptionDisplayName ?? ""),
                            new XAttribute(OptionManager.Resources.Robot, robotOption == null ? OptionManager.Resources.SameAsSystem : robotOption.RobotIndex.ToString(CultureInfo.InvariantCulture))));
                    }

                    productElement.Add(featuresElement);
                    productsElement.Add(productElement);
                }

                new XDocument(new XElement(OptionManager.Resources.SettingsStr,
                    new XAttribute(OptionManager.Resources.VersionAttribute, Version2), productsElement)).Save(settingsFilePath);
            }
            catch (Exception exception)
            {
                throw new ProductSettingsException(exception.Message);
            }
        }

        /// <summary>
        /// Gets the Products sequenced based on Installation Sequence, as Settings does.
        /// </summary>
        public IEnumerable<ProductInformation> GetProductsSequence()
        {
            return this.ToSettings().GetProductsSequence();
        }

        internal void SaveKeyIdFile(string keyIdFilePath)
        {
            this.ToSettings().SaveKeyIdFile(keyIdFilePath);
        }

        internal void SaveSystemFile(ICollection<OptionManager.SystemFileProductInfo> sysProductsInfo)
        {
            this.ToSettings().SaveSystemFile(sysProductsInfo);
        }

        internal void SetSerialNumber(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        /// <summary>
        /// The same selection as features: a system option on robot 1, a robot option on its robot.
        /// </summary>
        private Settings ToSettings()
        {
            Settings settings = new Settings()
            {
                products = this.products,
                OptionMngrObject = this.OptionMngrObject,
                isSettingsGeneratedBySettingsManager = this.isSettingsGeneratedBySettingsManager
            };
            foreach (OptionManager.Option option in this.options)
            {
                OptionManager.RobotOption robotOption = option as OptionManager.RobotOption;
                settings.features.Add(new Feature(option.OptionID, option.OptionDisplayName, robotOption == null ? 1 : robotOption.RobotIndex));
            }

            return settings;
        }
    }
}
