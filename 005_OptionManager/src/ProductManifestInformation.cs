/*
 * Reads a product manifest XML, from a file path or a MemoryStream, into a ProductInformation
 * whose fields can only be set inside this class. Both GetProductInformation overloads load the
 * XML through Utility.ReadXmlFile, move to the root product node and pass that navigator to
 * ParseProductInformation. That method reads the root attributes, checks the name against a rule
 * pattern, derives the install path and a locale-formatted creation date, and builds one
 * ProductDependencyInformation per dependency node. Any failure on the way, including a missing
 * node, is rethrown as OptionManagerException. GetAllProductTypes runs the file-path overload over
 * many manifests and collects each product type.
 */
using System.Linq;
using System.Security;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System;
using System.Xml.XPath;
using System.Globalization;

namespace OptionManager
{
    #region ProductDependencyInformation class

    /// <summary>
    ///     ProductInformation class represents productdependency information.
    /// </summary>
    public sealed class ProductDependencyInformation
    {
        #region "Private Fields"

        /// <summary>
        /// Filled only through the internal setters while a manifest is parsed, where each string
        /// attribute gets string.Empty in place of null; a default-constructed instance keeps null
        /// in these until they are set.
        /// </summary>
        private string productId;
        private string productName;
        private string maxVersion;
        private string minVersion;
        private string publisher;
        private string productType;
        /// <summary>
        /// Set in the constructor and read back through PlatformTypes, which the parser appends to
        /// directly.
        /// </summary>
        private ICollection<Platform> platformType;

        #endregion

        #region "Constructor"

        /// <summary>
        ///     Initializes a new instance of the ProductDependencyInformation class
        /// </summary>
        public ProductDependencyInformation()
        {
            // Starts with an empty list so the parser can Add platforms without a null check; the
            // parser then adds at least one entry for each dependency it builds.
            PlatformTypes = new List<Platform>();
        }

        #endregion

        #region "Public Properties"

        /// <summary>
        ///   Gets ProductId.
        /// </summary>
        public string Id
        {
            get
            {
                return productId;
            }

            // Internal setters keep these values read-only to code outside this assembly.
            internal set
            {
                productId = value;
            }
        }

        /// <summary>
        ///   Gets ProductName.
        /// </summary>
        public string Name
        {
            get
            {
                return productName;
            }

            internal set
            {
                productName = value;
            }
        }

        /// <summary>
        ///   Gets MaxVersion of the product dependency.
        /// </summary>
        public string MaxVersion
        {
            get
            {
                return maxVersion;
            }

            internal set
            {
                maxVersion = value;
            }
        }

        /// <summary>
        ///   Gets MinVersion of the product dependency.
        /// </summary>
        public string MinVersion
        {
            get
            {
                return minVersion;
            }

            internal set
            {
                minVersion = value;
            }
        }

        /// <summary>
        ///   Gets Publisher of the product dependency.
        /// </summary>
        public string Publisher
        {
            get
            {
                return publisher;
            }

            internal set
            {
                publisher = value;
            }
        }

        /// <summary>
        ///   Gets ProductType of the product dependency.
        /// </summary>
        public string ProductType
        {
            get
            {
                return productType;
            }

            internal set
            {
                productType = value;
            }
        }

        /// <summary>
        ///   Gets List of platform types for this product dependency.
        /// </summary>
        public ICollection<Platform> PlatformTypes
        {
            get
            {
                return platformType;
            }

            internal set
            {
                platformType = value;
            }
        }
        #endregion
    }

    #endregion

    #region ProductInformation class

    /// <summary>
    ///     ProductInformation class represents basic information about a product.
    /// </summary>
    public class ProductInformation
    {
        #region
        /// <summary>
        /// Windows API call giving the user's default locale id; it is used only to choose the
        /// short date pattern for the creation date, and any failure of the call is swallowed by
        /// the date block in ParseProductInformation.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();
        #endregion

        #region "Private Fields"

        /// <summary>
        /// Fields with string.Empty defaults stay empty when the matching data is absent;
        /// productName, productInstallPath and productCreationDate start as null, and after parsing
        /// only productInstallPath can still be null, when the manifest version is below the
        /// threshold.
        /// </summary>
        private string productId = string.Empty;
        private string productName;
        private string productVersion = string.Empty;
        private string productVersionName = string.Empty;
        private string productInstallPath;
        private string productPublisher = string.Empty;
        private string productCreationDate;
        private string productCopyright = string.Empty;
        private string productCompanyUrl = string.Empty;
        private string productType = string.Empty;
        private string productDescription = string.Empty;
        /// <summary>
        /// Readonly reference created once in the constructor; dependencies are appended to it
        /// during parsing, and ProductDependencyInfo hands out this same list.
        /// </summary>
        private readonly List<ProductDependencyInformation> productDependencyInfo;
        private string productManifestVersion = string.Empty;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Private, so instances come only from ParseProductInformation and the public methods that
        /// call it.
        /// </summary>
        private ProductInformation()
        {
            productDependencyInfo = new List<ProductDependencyInformation>();
        }

        #endregion // Constructors

        #region "Public Properties"

        /// <summary>
        ///   Gets ProductId.
        /// </summary>
        public string Id
        {
            get
            {
                return productId;
            }
        }

        /// <summary>
        ///   Gets ProductName.
        /// </summary>
        public string Name
        {
            get
            {
                return productName;
            }
        }

        /// <summary>
        ///   Gets ProductVersion.
        /// </summary>
        public string Version
        {
            get
            {
                return productVersion;
            }
        }

        /// <summary>
        ///   Gets ProductVersionName.
        /// </summary>
        public string VersionName
        {
            get
            {
                return productVersionName;
            }
        }

        /// <summary>
        ///   Gets ProductInstallPath - Installation path of the product.
        /// </summary>
        public string InstallPath
        {
            // Null unless the major part of the manifest version reaches
            // ConstantsLib.MMVERSION_MAJOR; see ParseProductInformation.
            get
            {
                return productInstallPath;
            }
        }

        /// <summary>
        ///   Gets ProductPublisher.
        /// </summary>
        public string Publisher
        {
            get
            {
                return productPublisher;
            }
        }

        /// <summary>
        ///   Gets ProductCreationDate.
        /// </summary>
        public string CreationDate
        {
            get
            {
                // Either the raw attribute text or, when it parses as a date, that date rewritten
                // with the user's short date pattern.
                return productCreationDate;
            }
        }

        /// <summary>
        ///   Gets ProductCopyright.
        /// </summary>
        public string Copyright
        {
            get
            {
                return productCopyright;
            }
        }

        /// <summary>
        ///   Gets ProductCompanyUrl.
        /// </summary>
        public string CompanyUrl
        {
            get
            {
                return productCompanyUrl;
            }
        }
        /// <summary>
        ///   Gets ProductType.
        /// </summary>
        public string ProductType
        {
            get
            {
                return productType;
            }
        }

        /// <summary>
        ///   Gets ProductDescription.
        /// </summary>
        public string ProductDescription
        {
            get
            {
                // Inner XML, markup included, of the last node matching the description path;
                // string.Empty when no node matches.
                return productDescription;
            }
        }

        /// <summary>
        ///   Gets ProductDependencyInfo.
        /// </summary>
        public ICollection<ProductDependencyInformation> ProductDependencyInfo
        {
            get
            {
                // Returns the internal list itself, so adding or removing through this collection
                // changes this ProductInformation.
                return productDependencyInfo;
            }
        }

        /// <summary>
        ///   Gets ProductManifestVersion.
        /// </summary>
        public string ProductManifestVersion
        {
            get
            {
                // Raw attribute text; the parser treats an unparseable value as version 1.1, but
                // that fallback is not stored here.
                return productManifestVersion;
            }
        }

        #endregion

        #region "GetProductInformation"

        /// <summary>
        /// The method to get Product Information
        /// </summary>
        /// <param name="productManifest">Full filepath of product manifest</param>
        /// <returns>Product Information</returns>
        public static ProductInformation GetProductInformation(string productManifest)
        {
            XPathNavigator nav;
            // Loading and the root lookup share one try, so any read or XML error surfaces as
            // OptionManagerException carrying the original message, with the original exception as
            // its inner exception. A manifest without the root node gives a null navigator here,
            // which then fails inside ParseProductInformation and is wrapped there.
            try
            {
                nav = Utility.ReadXmlFile(productManifest).CreateNavigator().SelectSingleNode(ConstantsLib.MM_1X_PRODUCT_ROOT);
            }
            catch (Exception ex)
            {
                throw new OptionManagerException(ex.Message, ex);
            }
            return (ParseProductInformation(nav));
        }

        /// <summary>
        /// The method to get Product Information
        /// </summary>
        /// <param name="productManifest">MemoryStream of product manifest</param>
        /// <returns>Product Information</returns>
        public static ProductInformation GetProductInformation(MemoryStream productManifest)
        {
            XPathNavigator nav;
            try
            {
                // Same flow as the file-path overload, reading from the given stream instead.
                nav = Utility.ReadXmlFile(productManifest).CreateNavigator().SelectSingleNode(ConstantsLib.MM_1X_PRODUCT_ROOT);
            }
            catch (Exception ex)
            {
                throw new OptionManagerException(ex.Message, ex);
            }
            return (ParseProductInformation(nav));
        }

        /// <summary>
        /// Expects nav to sit on the product root element. Attributes are read from that element,
        /// except the manifest version, which comes from the node selected from nav by a path built
        /// from constants. Every exception raised in the body is caught at the end and wrapped
        /// again in OptionManagerException.
        /// </summary>
        internal static ProductInformation ParseProductInformation(XPathNavigator nav)
        {
            try
            {
                // If the product-information node is missing, SelectSingleNode returns null and
                // the GetAttribute call on it throws, failing the whole parse; the other
                // attributes fall back to string.Empty.
                ProductInformation productInfo = new ProductInformation
                {
                    productManifestVersion = nav.SelectSingleNode(ConstantsLib.MM_1X_PRODUCT_ROOT + ConstantsLib.SLASH + ConstantsLib.MM_1X_PRODUCT_INFORMATION_ELEMENT).GetAttribute(ConstantsLib.MM_1X_MANIFESTVERSION_ATTRIBUTE, string.Empty),
                    productId = nav.GetAttribute(ConstantsLib.MM_1X_PACKAGE_ID_ATTRIBUTE, string.Empty) ?? string.Empty,
                    productVersionName = nav.GetAttribute(ConstantsLib.MM_1X_VERSIONNAME_ATTRIBUTE, string.Empty) ?? string.Empty,
                    productCompanyUrl = nav.GetAttribute(ConstantsLib.MM_1X_COMPANYURL_ATTRIBUTE, string.Empty) ?? string.Empty,
                    productName = nav.GetAttribute(ConstantsLib.MM_1X_NAME_ATTRIBUTE, string.Empty) ?? string.Empty,
                    productVersion = nav.GetAttribute(ConstantsLib.MM_1X_VERSION_ATTRIBUTE, string.Empty) ?? string.Empty,
                    productCreationDate = nav.GetAttribute(ConstantsLib.MM_1X_CREATIONDATE_ATTRIBUTE, string.Empty) ?? string.Empty,
                    productPublisher = nav.GetAttribute(ConstantsLib.MM_1X_PUBLISHER_ATTRIBUTE, string.Empty) ?? string.Empty,
                    productCopyright = nav.GetAttribute(ConstantsLib.MM_1X_COPYRIGHT_ATTRIBUTE, string.Empty) ?? string.Empty,
                    productType = nav.GetAttribute(ConstantsLib.MM_1X_TYPE_OPERATINGSOFTWARE, string.Empty) ?? string.Empty
                };

                // The name must match ConstantsLib.MMRULES_NAME; a mismatch throws with a message
                // naming the attribute and the rejected value.
                if (System.Text.RegularExpressions.Regex.IsMatch(productInfo.productName, ConstantsLib.MMRULES_NAME) == false)
                {
                    throw new OptionManagerException(ConstantsLib.MM_1X_NAME_ATTRIBUTE + ConstantsLib.VALUEVAR + productInfo.productName + ConstantsLib.ILLEGAL_CHAR_FOUND);
                }

                System.Version manifestVersion;
                // An absent or unparseable version, such as an empty attribute, "abc" or a single
                // number like "2" (Version.TryParse needs at least two parts), counts as 1.1 and
                // so takes the major-1 path below.
                if (!System.Version.TryParse(productInfo.productManifestVersion, out manifestVersion))
                {
                    manifestVersion = new System.Version(1, 1);
                }
                // Only manifests whose major version is at least ConstantsLib.MMVERSION_MAJOR
                // supply the install path; for older ones productInstallPath keeps its null
                // default. For example, "3.0" gives Major 3, which is compared with that constant.
                if (manifestVersion.Major >= ConstantsLib.MMVERSION_MAJOR)
                {
                    productInfo.productInstallPath = nav.GetAttribute(ConstantsLib.MM_1X_INSTALLATIONLOCATION_ATTRIBUTE, string.Empty);
                }
                // Date handling is best effort: any exception, including an unknown locale id in
                // the CultureInfo constructor or a failed native call, is swallowed, and
                // CreationDate keeps the raw attribute text.
                try
                {
                    DateTime creationDate;

                    // First tries the exact format from ConstantsLib with the invariant culture,
                    // then any format the current culture accepts; if both fail, the raw text is
                    // kept unchanged.
                    if (DateTime.TryParseExact(productInfo.CreationDate, ConstantsLib.MM_1X_CREATIONDATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out creationDate) || DateTime.TryParse(productInfo.CreationDate, out creationDate))
                    {
                        // The pattern comes from the Windows user default locale, but
                        // DateTime.ToString(string) formats with the thread's current culture, so
                        // separators and names follow that culture.
                        CultureInfo ci = new CultureInfo(GetUserDefaultLCID());
                        productInfo.productCreationDate = creationDate.ToString(ci.DateTimeFormat.ShortDatePattern);
                    }
                }
                catch (Exception)
                {
                }

                // Each match overwrites the previous one, so the last description node wins, and
                // no match leaves string.Empty.
                foreach (XPathNavigator innerNav in nav.Select(ConstantsLib.MM_1X_DESCRIPTION_XPATH))
                {
                    productInfo.productDescription = innerNav.InnerXml;
                }

                // One ProductDependencyInformation per matching node, added in the order Select
                // returns them.
                foreach (XPathNavigator innerNav in nav.Select(ConstantsLib.MM_1X_PRODUCTDEPENDENCY_XPATH))
                {
                    ProductDependencyInformation dependencyInfo = new ProductDependencyInformation
                    {
                        Id = innerNav.GetAttribute(ConstantsLib.MM_1X_PACKAGE_ID_ATTRIBUTE, string.Empty) ?? string.Empty,
                        Name = innerNav.GetAttribute(ConstantsLib.MM_1X_NAME_ATTRIBUTE, string.Empty) ?? string.Empty,
                        ProductType = innerNav.GetAttribute(ConstantsLib.MM_1X_TYPE_OPERATINGSOFTWARE, string.Empty) ?? string.Empty,
                        Publisher = innerNav.GetAttribute(ConstantsLib.MM_1X_PUBLISHER_ATTRIBUTE, string.Empty)  ?? string.Empty,
                        MaxVersion = innerNav.GetAttribute(ConstantsLib.MM_1X_MAX_VERSION_DEPENDENCY_ATTRIBUTE, string.Empty) ?? string.Empty,
                        MinVersion = innerNav.GetAttribute(ConstantsLib.MM_1X_MIN_VERSION_DEPENDENCY_ATTRIBUTE, string.Empty) ?? string.Empty
                    };

                    // An absent value, null or empty, gives a single Platform.VC entry below, so
                    // every dependency carries at least one platform.
                    string platforms = innerNav.GetAttribute(ConstantsLib.MM_1X_PLATFORM_ELEMENT, string.Empty) ?? string.Empty;
                    if (!string.IsNullOrEmpty(platforms))
                    {
                        // Splitting only happens when the text contains COMMA. A text using some
                        // other PRODUCTDEPENDENCY_PLATFORM_DELIMITER character without a comma is
                        // passed whole to GetPlatformType.
                        if (platforms.Contains(ConstantsLib.COMMA))
                        {
                            // Pieces are passed on exactly as split, without trimming, and added
                            // in the order they appear in the text.
                            string[] platformData = platforms.Split(ConstantsLib.PRODUCTDEPENDENCY_PLATFORM_DELIMITER);
                            for (int i = 0; i < platformData.Length; i++)
                            {
                                dependencyInfo.PlatformTypes.Add(Utility.GetPlatformType(platformData[i]));
                            }
                        }
                        else
                        {
                            dependencyInfo.PlatformTypes.Add(Utility.GetPlatformType(platforms));
                        }
                    }
                    else
                    {
                        dependencyInfo.PlatformTypes.Add(Platform.VC);
                    }
                    productInfo.productDependencyInfo.Add(dependencyInfo);
                }
                return productInfo;
            }
            catch (Exception ex)
            {
                // Rewraps every failure from the body, so the name-rule OptionManagerException
                // arrives nested inside another one with the same message.
                throw new OptionManagerException(ex.Message, ex);
            }
        }

        /// <summary>
        /// This is a getter method to return the list of distinct product types that are available for the given list of product manifest files
        /// </summary>
        /// <param name="productManifestFiles">Indicates the list of productmanifestfiles</param>
        /// <returns>list of product type</returns> 
        public static ICollection<string> GetAllProductTypes(ICollection<string> productManifestFiles)
        {
            // One entry per manifest in the given order, with no de-duplication: two files of the
            // same type give two entries. The first file that fails to load or parse throws its
            // OptionManagerException and no list is returned; a null collection throws before any
            // file is read.
            List<string> productTypes = new List<string>();
            foreach (string file in productManifestFiles)
            {
                ProductInformation prodInfo = GetProductInformation(file);
                productTypes.Add(prodInfo.ProductType);
            }
            return productTypes;
        }
        #endregion
    }

    #endregion
}
