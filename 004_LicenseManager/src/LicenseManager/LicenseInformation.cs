using System;
using System.Collections.Generic;
using System.Linq;


namespace LicenseManager
{
    /// <summary>
    /// Contains license information
    /// </summary>
    public sealed class LicenseInformation
    {
        /// <summary>
        /// Issuer of the license file
        /// </summary>
        private string issuer;
        /// <summary>
        /// Issuer of the license file
        /// May be used to limit usage to licenses from specific issuers
        /// </summary>
        public string Issuer
        {
            get { return issuer; }
            set { issuer = value; }
        }
        /// <summary>
        /// Site ID
        /// </summary>
        private string siteId;
        /// <summary>
        /// Site ID
        /// May used to limit usage to the site that holds the current lisece
        /// </summary>
        public string SiteId
        {
            get { return siteId; }
            set { siteId = value; }
        }
        /// <summary>
        /// License serial number
        /// May used to limit usage to the site that holds the current lisene
        /// </summary>
        private string serialNumber;
        /// <summary>
        /// License serial number
        /// May used to limit usage to the site that holds the current lisene
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
        /// <summary>
        /// License creation date
        /// </summary>
        private string creationDateTime;
        /// <summary>
        /// License creation date as stored
        /// </summary>
        internal string CreationDateTime
        {
            get { return creationDateTime; }
            set { creationDateTime = value; }
        }
        /// <summary>
        /// License creation date
        /// </summary>
        public string CreationDate
        {
            get 
            {
                DateTime convertedDate;
                // If the stored text does not parse, convertedDate keeps the default DateTime
                // value and that value is formatted instead. The result follows the current
                // culture's month names, for example "Mar. 2015". CreationDateTime must be set
                // before this getter is read.
                DateTime.TryParse(CreationDateTime.ToString(), out convertedDate);
                return convertedDate.ToString("MMM. yyyy");
            }
            set { CreationDateTime = value; }
        }
        /// <summary>
        /// Unique identifier provided by the customer
        /// used to allow the customer distinguish between different licenses
        /// If it isn't provided a GUID will be created
        /// </summary>
        private string guid;
        /// <summary>
        /// Unique Identifier provided by the customer
        /// used to allow the customer distinguish between different licenses
        /// If it isn't provided a GUID will be created
        /// </summary>
        public string Guid
        {
            get { return guid; }
            // The setter is internal, so only code inside this assembly can assign the Guid.
            // License uses the Guid to detect license files that have already been added.
            internal set { guid = value; }
        }
        /// <summary>
        /// License  type
        /// </summary>
        public enum LicenseType
        {
            /// <summary>
            /// Invalid license type
            /// </summary>
            InvalidLicense=-1,
            /// <summary>
            /// License file is for RobotWare controller
            /// </summary>
            ControllerLicense,
            /// <summary>
            /// License file is for PC side software, e.g. RobotStudio
            /// </summary>
            BindingLicense,
            /// <summary>
            /// License file is for volume license.
            /// </summary>
            VolumeLicense,
            /// <summary>
            /// Trial license
            /// </summary>
            TrialLicense

        }
        /// <summary>
        /// License type
        /// </summary>
        private LicenseType licenseFileType;
        /// <summary>
        /// License type
        /// </summary>
        public LicenseType LicenseFileType
        {
            get { return licenseFileType; }
            set { licenseFileType = value; }
        }
        /// <summary>
        /// The list of product licenses
        /// </summary>
        private ICollection<ProductLicense> products;
        /// <summary>
        /// The list of product licenses
        /// </summary>
        public ICollection<ProductLicense> Products
        {
            get { return products; }
            set { products = value; }
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        public LicenseInformation()
        {
            // Products starts as an empty list so that callers can enumerate or add to it without
            // a null check.
            Products = new List<ProductLicense>();
        }
    }
    /// <summary>
    /// Contains product license information
    /// </summary>
    public sealed class ProductLicense
    {
        /// <summary>
        /// Product name
        /// </summary>
        private string productName;
        /// <summary>
        /// Product name
        /// </summary>
        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }
        /// <summary>
        /// Product version
        /// </summary>
        private string productVersion;
        /// <summary>
        /// Product version
        /// </summary>
        public string ProductVersion
        {
            get { return productVersion; }
            set { productVersion = value; }
        }
        /// <summary>
        /// Product identifier
        /// </summary>
        private string productId;
        /// <summary>
        /// Product identifier
        /// </summary>
        public string ProductId
        {
            get { return productId; }
            set { productId = value; }
        }
        /// <summary>
        /// The list of product licensed features
        /// </summary>
        private ICollection<ProductLicenseFeatureInfo> features;
        /// <summary>
        /// The list of product licensed features
        /// </summary>
        public ICollection<ProductLicenseFeatureInfo> Features
        {
            get { return features; }
            set { features = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProductLicense()
        {
            // Features starts as an empty list, so enumerating features of a new product yields
            // nothing rather than throwing.
            Features = new List<ProductLicenseFeatureInfo>();
        }
    }
    /// <summary>
    /// Contains product license feature information
    /// </summary>
    public sealed class ProductLicenseFeatureInfo
    {
        /// <summary>
        /// Feature identifier
        /// </summary>
        private string featureId;
        /// <summary>
        /// Feature identifier
        /// </summary>
        public string Id
        {
            get { return featureId; }
            set { featureId = value; }
        }
        /// <summary>
        /// Feature display name
        /// </summary>
        private string featureDisplayName;
        /// <summary>
        /// Feature display name
        /// </summary>
        public string DisplayName
        {
            get { return featureDisplayName; }
            set { featureDisplayName = value; }
        }
        /// <summary>
        /// product Wild Card feature
        /// </summary>
        private bool prodWCflag;

        /// <summary>
        /// product Wild Card feature
        /// </summary>
        public bool IsWildCard
        {
            get { return prodWCflag; }
            set { prodWCflag = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProductLicenseFeatureInfo()
        {
            IsWildCard = false;
        }
        /// <summary>
        /// Constructor with Id and display name parameters
        /// </summary>
        /// <param name="id">Feature identifier</param>
        /// <param name="displayName">Feature display name</param>
        public ProductLicenseFeatureInfo(string id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
            IsWildCard = false;
        }
        /// <summary>
        /// Returns true if this
        /// License feature is equal to the object being compared
        /// </summary>
        /// <param name="obj">Other license feature</param>
        /// <returns>True if equal, false if different feature</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // Matching on the exact runtime type means that only ProductLicenseFeatureInfo
            // instances can compare equal.
            if (this.GetType() != obj.GetType())
                return false;
            ProductLicenseFeatureInfo newObj = (ProductLicenseFeatureInfo)obj;
            // Id and DisplayName are compared as strings with ordinal, case-sensitive equality,
            // and two null values count as equal.
            if (this.Id != newObj.Id)
                return false;
            if (this.DisplayName != newObj.DisplayName)
                return false;
            if (this.IsWildCard != newObj.IsWildCard)
                return false;
            return true;
        }
        /// <summary>
        /// Returns the hash code
        /// </summary>
        /// <returns>Int representing the hash code</returns>
        public override int GetHashCode()
        {
            // Feature equality compares Id, DisplayName and IsWildCard, so the hash is built from
            // Id alone, which stays the same for any two instances that compare equal.
            return this.Id.GetHashCode() ^ this.Id.GetHashCode();
        }
    }
}
