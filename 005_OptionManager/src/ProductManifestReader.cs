namespace OptionManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.XPath;

    /// <summary>
    /// This class returns a product manifest reader
    /// </summary>
    public class ProductManifestReader
    {
        /// <summary>
        /// The product categories
        /// </summary>
        private List<CategoryInformation> categories = 
            new List<CategoryInformation>();

        /// <summary>
        /// The product features. 
        /// </summary>
        private List<FeatureInformation> productFeatures = 
            new List<FeatureInformation>();

        /// <summary>
        /// The product element
        /// </summary>
        private ProductInformation productElement;

        /// <summary>
        /// product rules information 
        /// </summary>
        private RulesInformation productRules;

        /// <summary>
        /// Media rules information
        /// </summary>
        private MediaInformation mediaInformation;

        /// <summary>
        /// Manifest version
        /// </summary>
        private Version manifestVersion;

        /// <summary>
        /// Initializes a new instance of the ProductManifestReader class.
        ///  This class returns a product manifest reader
        /// </summary>
        private ProductManifestReader()
        {
            // Manifests with no compatibility entry, or one that does not parse as a version, keep
            // this 1.1 default.
            this.ManifestVersion = new Version(1, 1);
        }

        /// <summary>
        /// Gets information about the product
        /// </summary>
        public ProductInformation ProductInfo
        {
            get
            {
                return this.productElement;
            }
        }

        /// <summary>
        /// Gets information about the categories defined in the product manifest
        /// </summary>
        public IEnumerable<CategoryInformation> CategoriesInfo
        {
            get
            {
                return this.categories;
            }
        }

        /// <summary>
        /// Gets the available features in the product.
        /// </summary>
        public IEnumerable<FeatureInformation> FeaturesInfo
        {
            get
            {
                return this.productFeatures;
            }
        }

        /// <summary>
        /// Gets rules of the product. 
        /// </summary>
        public RulesInformation RulesInfo
        {
            get
            {
                return this.productRules;
            }
        }

        /// <summary>
        /// Gets rules of the media
        /// </summary>
        public MediaInformation MediaInfo
        {
            get
            {
                return this.mediaInformation;
            }
        }

        /// <summary>
        /// Gets manifest version
        /// </summary>
        public Version ManifestVersion
        {
            get
            {
                return this.manifestVersion;
            }

            private set
            {
                this.manifestVersion = value;
            }
        }

        /// <summary>
        /// get the product manifest file reader
        /// </summary>
        /// <param name="productManifestFilePath">product manifest file path</param>
        /// <returns>product manifest file reader object</returns>
        public static ProductManifestReader ProductManifestFileReader(string productManifestFilePath)
        {
            try
            {
                // Built through the private constructor so that callers only ever get a reader
                // from these factory methods, already filled from one manifest.
                ProductManifestReader productReader = new ProductManifestReader();
                IXPathNavigable productNodeContent = Utility.ReadXmlFile(productManifestFilePath);

                // A missing node or an unparsable value such as "abc" is not an error; the 1.1
                // default set in the constructor stays in place.
                XPathNavigator compatibilityValue = productNodeContent.CreateNavigator().SelectSingleNode(Constants.PRODUCTCOMPATIBILITYPATH);
                if (compatibilityValue != null && compatibilityValue.Value != null)
                {
                    Version compatibility;
                    if (Version.TryParse(compatibilityValue.Value, out compatibility))
                    {
                        productReader.ManifestVersion = compatibility;
                    }
                }

                // Each section is queried with a fresh navigator from the same loaded document, so
                // one query's position never affects another.
                productReader.productElement = ProductInformation.ParseProductInformation(productNodeContent.CreateNavigator().SelectSingleNode(Constants.PRODUCTINFOPATH));

                foreach (var category in CategoryInformation.GetCategoryInformation(productNodeContent.CreateNavigator().Select(Constants.PRODUCTCATEGORIESINFOPATH)))
                {
                    productReader.categories.Add(category);
                }

                // gets list of all the features for product
                foreach (var feature in FeatureInformation.GetFeatureInformation(productNodeContent.CreateNavigator().Select(Constants.ALLFEATURESPATH)))
                {
                    productReader.productFeatures.Add(feature);
                }

                // Rules and media are read again from the path rather than from the loaded
                // document, so the file must still exist and be readable at this point.
                productReader.productRules = RulesInformation.GetConstraintsInformation(productManifestFilePath);
                productReader.mediaInformation = MediaInformation.GetMediaInformation(productManifestFilePath);

                return productReader;
            }
            catch (Exception e)
            {
                throw new OptionManagerException(e.Message);
            }
        }

        /// <summary>
        /// Gets product manifest file reader
        /// </summary>
        /// <param name="productManifest">Product Manifest</param>
        /// <returns>product manifest file reader object</returns>
        public static ProductManifestReader ProductManifestFileReader(MemoryStream productManifest)
        {
            try
            {
                ProductManifestReader productReader = new ProductManifestReader();
                // The same stream is later handed to the rules and media readers, so those reads
                // depend on how each reader handles the stream position after this one.
                IXPathNavigable productNodeContent = Utility.ReadXmlFile(productManifest);

                XPathNavigator compatibilityValue = productNodeContent.CreateNavigator().SelectSingleNode(Constants.PRODUCTCOMPATIBILITYPATH);
                if (compatibilityValue != null && compatibilityValue.Value != null)
                {
                    Version compatibility;
                    if (Version.TryParse(compatibilityValue.Value, out compatibility))
                    {
                        productReader.ManifestVersion = compatibility;
                    }
                }

                productReader.productElement = ProductInformation.ParseProductInformation(productNodeContent.CreateNavigator().SelectSingleNode(Constants.PRODUCTINFOPATH));

                foreach (var category in CategoryInformation.GetCategoryInformation(productNodeContent.CreateNavigator().Select(Constants.PRODUCTCATEGORIESINFOPATH)))
                {
                    productReader.categories.Add(category);
                }

                // gets list of all the features for product
                foreach (var feature in FeatureInformation.GetFeatureInformation(productNodeContent.CreateNavigator().Select(Constants.ALLFEATURESPATH)))
                {
                    productReader.productFeatures.Add(feature);
                }

                // Both calls receive the stream this method already read; they see the whole
                // document only if the position is reset before or during each read.
                productReader.productRules = RulesInformation.GetConstraintsInformation(productManifest);
                productReader.mediaInformation = MediaInformation.GetMediaInformation(productManifest);

                return productReader;
            }
            catch (Exception e)
            {
                throw new OptionManagerException(e.Message);
            }
        }

        /// <summary>
        /// Get the base product manifest file from the collection of Xmls
        /// </summary>
        /// <param name="productManifestFiles">Collection of Xmls</param>
        /// <returns>containing base product manifest file</returns>
        public static string GetBaseProductManifestFile(ICollection<string> productManifestFiles)
        {
            foreach (var productManifestFile in productManifestFiles)
            {
                // The product type is lowered with the invariant culture, so the match against
                // Constants.BASE does not depend on the machine's culture. The first base manifest
                // in enumeration order wins.
                if (ProductInformation.GetProductInformation(productManifestFile).ProductType.ToLower(System.Globalization.CultureInfo.InvariantCulture) == Constants.BASE)
                {
                    return productManifestFile;
                }
            }

            // Null means no manifest is of base type, including when the collection is empty; a
            // null collection throws instead.
            return null;
        }
    }
}
