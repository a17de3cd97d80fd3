using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OptionManager;

namespace DRAVEVIO.Robotics.RIM
{
    #region Product Models

    /// <summary>
    /// This class is used to aggregate all required information that is required to install a product when a product
    /// launch is triggered.
    /// </summary>
    /// <remarks>
    /// By setting the required properties on this class, a product launch will be triggered upon request to the ProductInstaller class. Upon
    /// succesful validation of this class properties, a product installation will be launched via the underlying PackageManagerProxy.
    /// </remarks>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class ProductInformation : IEquatable<ProductInformation>
    {
        #region Constructor

        public ProductInformation(string productManifestFilePath):this()
        {
#if !NET_CORE
            try
            {
                ProductDistributionValidator.ValidateProductManifest(productManifestFilePath);
            
                ProductManifestStream = new MemoryStream();

                OptionManager.ProductInformation productInformation;

                //To copy the manifest file into a stream
                using (FileStream fileStream = new FileStream(productManifestFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    fileStream.Seek(0, SeekOrigin.Begin);
                    fileStream.CopyTo(ProductManifestStream);
                }
                ProductManifestStream.Position = 0;

                //To read the manifest file from a stream
                productInformation = OptionManager.ProductInformation.GetProductInformation(ProductManifestStream);



                //Reads the required parameters from the Product Manifest file.
                ProductManifestVersion = productInformation.ProductManifestVersion;
                Id = productInformation.Id;
                CompanyUrl = productInformation.CompanyUrl;
                VersionName = productInformation.VersionName;
                ProductInstallationPath = productInformation.InstallPath;

                ProductIdentity = new ProductId(productInformation.Name, productInformation.Version);
                Publisher = productInformation.Publisher;
                if (productInformation.ProductType.Contains("RobotWareInstaller"))
                {
                    ProductType = ProductType.RobotWareInstaller;
                }
                else if (productInformation.ProductType.Contains("RobotWare"))
                {
                    ProductType = ProductType.RobotWare;
                }
                else if (productInformation.ProductType.Contains("BootServer"))
                {
                    ProductType = ProductType.BootServer;
                }
                else if (productInformation.ProductType.Contains("RobotOS"))
                {
                    ProductType = ProductType.RobotOS;
                }
                else
                {
                    ProductType = ProductType.AddIn;
                }
                ProductManifestFilePath = productManifestFilePath;
                Copyright = productInformation.Copyright;
                CreationDate = productInformation.CreationDate;
                ProductDescription = productInformation.ProductDescription;
                foreach (
                    OptionManager.ProductDependencyInformation productDependencyInformation in productInformation.ProductDependencyInfo)
                {
                    ProductDependencyInformation productDependencyInfo = new ProductDependencyInformation()
                    {
                        Id = productDependencyInformation.Id,
                        Name = productDependencyInformation.Name,
                        MaxVersion = productDependencyInformation.MaxVersion,
                        MinVersion = productDependencyInformation.MinVersion,
                        Publisher = productDependencyInformation.Publisher
                    };
                    if (productDependencyInformation.ProductType.Contains("RobotWareInstaller"))
                    {
                        productDependencyInfo.ProductType = ProductType.RobotWareInstaller;
                    }
                    else if (productDependencyInformation.ProductType.Contains("RobotWare"))
                    {
                        productDependencyInfo.ProductType = ProductType.RobotWare;
                    }
                    else if (productDependencyInformation.ProductType.Contains("BootServer"))
                    {
                        productDependencyInfo.ProductType = ProductType.BootServer;
                    }
                    else if (productDependencyInformation.ProductType.Contains("RobotOS"))
                    {
                        productDependencyInfo.ProductType = ProductType.RobotOS;
                    }
                    else
                    {
                        productDependencyInfo.ProductType = ProductType.AddIn;
                    }
                    foreach (OptionManager.Platform platformType in productDependencyInformation.PlatformTypes)
                    {
                        if (platformType == OptionManager.Platform.VC)
                        {
                            productDependencyInfo.PlatformTypes.Add((PlatformType.VC));
                        }

                        else if (platformType == OptionManager.Platform.RC)
                        {
                            productDependencyInfo.PlatformTypes.Add((PlatformType.RC));
                        }

                        else if (platformType == OptionManager.Platform.RCSimulation)
                        {
                            productDependencyInfo.PlatformTypes.Add((PlatformType.RCSimulation));
                        }
                        else if (platformType == OptionManager.Platform.All)
                        {
                            productDependencyInfo.PlatformTypes.Add((PlatformType.VC));
                            productDependencyInfo.PlatformTypes.Add((PlatformType.RC));
                            productDependencyInfo.PlatformTypes.Add((PlatformType.RCSimulation));
                        }

                    }
                    ProductDependencyInfo.Add(productDependencyInfo);
                }
                // Extracts the Payload folder path from the Product Manifest file path.
                ProductPayloadPath = Directory.GetParent(productManifestFilePath).FullName;

                // Validates if the payload path is null, empty or not available.
                if (!String.IsNullOrEmpty(ProductPayloadPath) && Directory.Exists(ProductPayloadPath))
                {
                    string distributionManifestFilePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(ProductPayloadPath)), "manifest.xml");

                    if(File.Exists(distributionManifestFilePath))
                    {
                        XDocument document = XDocument.Load(distributionManifestFilePath);
                        string name = null;
                        string version = null;
                        bool isNameAvailable = false;
                        XElement nameElement = document.Root.Element("Title");
                        if (nameElement != null)
                        {
                            name = nameElement.Value;
                            isNameAvailable = true;
                        }
                        XElement versionElement = document.Root.Element("DisplayVersion");
                        if (versionElement != null)
                        {
                            version = versionElement.Value;
                        }
                        if (isNameAvailable)
                        {
                            DistributionIdentity = new DistributionId(name) {Version = version};
                        }
                    }
                }
            }

            catch (Exception exception)
            {
                throw new ProductManifestReaderException(exception.Message);
            }
#endif
        }

        public ProductInformation()
        {
            InstallationSequence = null;
            ProductDependencyInfo = new List<ProductDependencyInformation>();
        }


        public ProductInformation(string productManifestFilePath, bool isReplaced):this(productManifestFilePath)
        {
            IsReplaced = isReplaced;
        }

        public ProductInformation(string productManifestFilePath, bool isReplaced, int? installationSequence):this(productManifestFilePath, isReplaced)
        {
            InstallationSequence = installationSequence;
        }

        public ProductInformation(string productManifestFilePath, int installationSequence, DistributionId distributionIdentity):this(productManifestFilePath, false, installationSequence)
        {
            if (distributionIdentity != null && DistributionIdentity == null)
            {
                DistributionIdentity = distributionIdentity;
            }
        }

        public ProductInformation(string productManifestFilePath, DistributionId distributionIdentity):this(productManifestFilePath, false, null)
        {
            if (distributionIdentity != null && DistributionIdentity == null)
            {
                DistributionIdentity = distributionIdentity;
            }
        }
        #endregion


        #region Structural Equatibility Members

        public bool Equals(ProductInformation other)
        {
            VersionComparer versionComparer = new VersionComparer(ProductIdentity.Version, other.ProductIdentity.Version);

            return versionComparer.VersionEquality && Id.ToLower(CultureInfo.InvariantCulture) == other.Id.ToLower(CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (GetType() != obj.GetType()) return false;
            return Equals((ProductInformation)obj);
        }

        public override int GetHashCode()
        {
            return Id.ToLower(CultureInfo.InvariantCulture).GetHashCode();
        }

        public override string ToString()
        {
            return ProductIdentity == null ? Id : ProductIdentity.ToString();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A unique id for product name.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Getter and Setter for InstallationSequence Property
        /// Specifies the position/sequence in which the product need to be installed.
        /// </summary>
        public int? InstallationSequence { get; set; }

        /// <summary>
        /// Getter and Setter for IsReplaced Property
        /// returns if the product is to be added or replaced from the distribution.
        /// when true it will replace the product with different product (eg: product with another version).
        /// when false it will add the product to the distribution.
        /// </summary>
        public bool IsReplaced { get; internal set; }

        /// <summary>
        /// Getter and Setter for VersionName
        /// </summary>
        public string VersionName { get; set; }

        /// <summary>
        /// Getter and Setter for Company Url
        /// </summary>
        public string CompanyUrl { get; set; }

        /// <summary>
        /// Getter and Setter for ProductId object.
        /// </summary>
        public ProductId ProductIdentity { get; set; }

        /// <summary>
        /// Getter and Setter for DistributionIdentity
        /// It specifies the identity of distribution in which the product is stored.
        /// </summary>
        public DistributionId DistributionIdentity { get; set; }

        /// <summary>
        /// Getter and Setter for Publisher.
        /// </summary>
        public string Publisher { get; set; }

        /// <summary>
        /// Getter and Setter for CreationDate.
        /// </summary>
        public string CreationDate { get; set; }

        /// <summary>
        /// Getter and Setter for Copyright.
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// Getter and Setter for ProductManifestVersion.
        /// </summary>
        public string ProductManifestVersion { get; set; }

        /// <summary>
        /// Getter and Setter for ProductType.
        /// </summary>
        public ProductType ProductType { get; set; }

        /// <summary>
        /// Getter and Setter for ProductDescription.
        /// </summary>
        public string ProductDescription { get; set; }

        /// <summary>
        /// Getter and Setter for ProductDependencyInformation object collection
        /// </summary>
        public ICollection<ProductDependencyInformation> ProductDependencyInfo { get; set; }

        /// <summary>
        /// Getter and Setter for ProductManifestStream stream
        /// </summary>
        public MemoryStream ProductManifestStream { get; set; }

        /// <summary>
        /// Getter and Setter for ProductManifestFilePath.
        /// </summary>
        internal string ProductManifestFilePath { get; set; }

        /// <summary>
        /// Getter and Setter for ProductPayloadPath
        /// </summary>
        public string ProductPayloadPath { get; set; }

        /// <summary>
        /// Getter and Setter for ProductInstallationPath.
        /// </summary>
        public string ProductInstallationPath { get; set; }

        #endregion
    }
    #endregion
}
