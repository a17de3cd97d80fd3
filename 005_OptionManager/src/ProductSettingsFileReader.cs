namespace OptionManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;

    /// <summary>
    /// This class represents a product id.
    /// </summary>
    public class ProductId
    {
        /// <summary>
        /// The product id value
        /// </summary>
        private string productIdValue;

        /// <summary>
        /// The product name value
        /// </summary>
        private string productNameValue;

        /// <summary>
        /// The product version value
        /// </summary>
        private string productVersionValue;

        /// <summary>
        /// Initializes a new instance of the ProductId class.
        /// </summary>
        /// <param name="productName">name of the product</param>
        public ProductId(string productName)
            : this(productName, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProductId class.
        /// </summary>
        /// <param name="productName">name of the product</param>
        /// <param name="productVersion">version of the product, support
        /// version format is m.m.n.n, e.g. 1.0.1.0.</param>
        public ProductId(
            string productName, string productVersion)
            : this(productName, productVersion, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProductId class.
        /// </summary>
        /// <param name="productName">name of the product</param>
        /// <param name="productVersion">version of the product, support
        /// version format is m.m.n.n, e.g. 1.0.1.0.</param>
        /// <param name="productId">product id</param>
        public ProductId(
            string productName, string productVersion, string productId)
        {
            this.Name = productName;
            this.Version = productVersion;
            this.Id = productId;
        }

        /// <summary>
        /// Gets or sets the product id value
        /// </summary>
        public string Id
        {
            get
            {
                return this.productIdValue;
            }

            set
            {
                this.productIdValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the product name value
        /// </summary>
        public string Name
        {
            get
            {
                return this.productNameValue;
            }

            set
            {
                this.productNameValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the product version value
        /// </summary>
        public string Version
        {
            get
            {
                return this.productVersionValue;
            }

            set
            {
                this.productVersionValue = value;
            }
        }
    }

    /// <summary>
    /// This class returns a product settings reader
    /// </summary>
    public class ProductSettingsReader
    {
        /// <summary>
        /// Products settings value
        /// </summary>
        private readonly List<ProductId> productSettingsValue = new List<ProductId>();

        /// <summary>
        /// Features settings value
        /// </summary>
        private readonly List<Feature> featureSettingsValue = new List<Feature>();

        /// <summary>
        /// Initializes a new instance of the ProductSettingsReader class.
        /// </summary>
        private ProductSettingsReader()
        {
        }

        /// <summary>
        /// Gets products
        /// </summary>
        public IEnumerable<ProductId> SettingsProducts
        {
            get
            {
                return this.productSettingsValue;
            }
        }

        /// <summary>
        /// Gets features
        /// </summary>
        public IEnumerable<Feature> SettingsFeatures
        {
            get
            {
                return this.featureSettingsValue;
            }
        }

        /// <summary>
        ///  Gets the product settings file reader
        /// </summary>
        /// <param name="settingsFilePath">product settings file path</param>
        /// <returns>product settings file reader object</returns>
        public static ProductSettingsReader ProductSettingsFileReader(string settingsFilePath)
        {
            try
            {
                ProductSettingsReader productSettingsFileReader =
                    new ProductSettingsReader();

                XDocument settingsFileNodeContent = null;

                // The stream is decoded with the fixed Constants.ENCODINGTYPE encoding, not one
                // taken from the document itself.
                using (StreamReader streamReader =
                    new StreamReader(settingsFilePath, Encoding.GetEncoding(Constants.ENCODINGTYPE)))
                {
                    // DTDs are parsed, so internal entities are expanded, but with no resolver no
                    // external DTD or entity is fetched.
                    XmlReaderSettings readerSettings = new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Parse,
                        XmlResolver = null
                    };

                    using (XmlReader xmlReader = XmlReader.Create(streamReader, readerSettings))
                    {
                        settingsFileNodeContent = XDocument.Load(xmlReader);
                    }
                }

                ProductId productId;
                XPathNodeIterator productFeatures;
                // The expression is compiled once and then run against a new navigator over the
                // same document.
                XPathExpression productExpression =
                    settingsFileNodeContent.CreateNavigator()
                    .Compile(Constants.ALLPRODUCTSINFOXPATH);
                
                foreach (XPathNavigator productNode in
                    settingsFileNodeContent.CreateNavigator().Select(productExpression))
                {
                    // An attribute that is missing comes back as an empty string, so a ProductId
                    // built here has empty strings rather than nulls.
                    productId = new ProductId(
                        productNode.GetAttribute(Constants.NAME, string.Empty),
                        productNode.GetAttribute(Constants.VERSION, string.Empty),
                        productNode.GetAttribute(Constants.ID, string.Empty));
                    productSettingsFileReader.productSettingsValue.Add(productId);

                    // The first feature path takes precedence; the second is queried only when the
                    // first matches nothing under this product, so the two sets are never merged.
                    productFeatures = productNode.Select(Constants.ALLFEATURESPROPERTY);
                    if (productFeatures.Count == 0)
                    {
                        productFeatures = productNode.Select(Constants.FEATURESPROPERTY);
                    }

                    foreach (XPathNavigator featureNode in productFeatures)
                    {
                        // A missing or empty robot value counts as 0 rather than an error.
                        if (string.IsNullOrEmpty(
                            featureNode.GetAttribute(Constants.ROBOTATTRIBUTE, string.Empty)))
                        {
                            Feature f = new Feature(featureNode.GetAttribute(Constants.ID, string.Empty), 0)
                            {
                                FeatureDisplayName =
                                    featureNode.GetAttribute(Constants.DISPLAYNAMEATTRIBUTE, string.Empty)
                            };

                            productSettingsFileReader.featureSettingsValue.Add(f);
                        }
                        else
                        {
                            // The current culture is used for parsing, so the accepted number
                            // format depends on the machine's settings. A non-numeric or
                            // out-of-range value throws and aborts the whole read, and products
                            // already collected are discarded.
                            Feature f = new Feature(featureNode.GetAttribute(Constants.ID, string.Empty),
                                int.Parse(
                                featureNode.GetAttribute(Constants.ROBOTATTRIBUTE, string.Empty),
                                CultureInfo.CurrentCulture))
                                {
                                    FeatureDisplayName =
                                        featureNode.GetAttribute(Constants.DISPLAYNAMEATTRIBUTE, string.Empty)
                                };

                            productSettingsFileReader.featureSettingsValue.Add(f);
                        }
                    }
                }

                return productSettingsFileReader;
            }
            catch (Exception e)
            {
                throw new OptionManagerException(Constants.SETTINGSERROR + e.Message);
            }
        }

        /// <summary>
        /// Gets settings reader
        /// </summary>
        /// <param name="settings">settings</param>
        /// <returns>settings reader object</returns>
        public static ProductSettingsReader ProductSettingsFileReader(MemoryStream settings)
        {
            try
            {
                ProductSettingsReader productSettingsFileReader = new ProductSettingsReader();
                // This overload loads through Utility.ReadXmlFile rather than the reader settings
                // used by the path overload, so entity handling follows that helper.
                IXPathNavigable productSettingsContent =
                    Utility.ReadXmlFile(settings);
                
                ProductId productId;
                XPathNodeIterator productFeatures;
                
                // The path string is evaluated directly, with no compiled expression; the results
                // are the same as the path overload.
                foreach (XPathNavigator productNode in
                    productSettingsContent.CreateNavigator().Select(Constants.ALLPRODUCTSINFOXPATH))
                {
                    productId = new ProductId(
                        productNode.GetAttribute(Constants.NAME, string.Empty),
                        productNode.GetAttribute(Constants.VERSION, string.Empty),
                        productNode.GetAttribute(Constants.ID, string.Empty));
                    productSettingsFileReader.productSettingsValue.Add(productId);

                    // As in the path overload, the second feature path is a fallback used only
                    // when the first returns no nodes.
                    productFeatures = productNode.Select(Constants.ALLFEATURESPROPERTY);
                    if (productFeatures.Count == 0)
                    {
                        productFeatures = productNode.Select(Constants.FEATURESPROPERTY);
                    }

                    foreach (XPathNavigator featureNode in productFeatures)
                    {
                        // An empty robot value defaults to 0.
                        if (string.IsNullOrEmpty(
                            featureNode.GetAttribute(Constants.ROBOTATTRIBUTE, string.Empty)))
                        {
                            Feature f =
                                new Feature(featureNode.GetAttribute(Constants.ID, string.Empty), 0)
                                {
                                    FeatureDisplayName = featureNode.GetAttribute(Constants.DISPLAYNAMEATTRIBUTE, string.Empty)
                                };

                            productSettingsFileReader.featureSettingsValue.Add(f);
                        }
                        else
                        {
                            // A malformed number fails the whole read here.
                            Feature f = new Feature(featureNode.GetAttribute(Constants.ID, string.Empty),
                                int.Parse(
                                featureNode.GetAttribute(Constants.ROBOTATTRIBUTE, string.Empty),
                                CultureInfo.CurrentCulture))
                                {
                                    FeatureDisplayName = featureNode.GetAttribute(Constants.DISPLAYNAMEATTRIBUTE, string.Empty)
                                };

                            productSettingsFileReader.featureSettingsValue.Add(f);
                        }
                    }
                }

                return productSettingsFileReader;
            }
            catch (Exception e)
            {
                throw new OptionManagerException(Constants.SETTINGSERROR + e.Message);
            }
        }
    }
}
