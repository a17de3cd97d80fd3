using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LicenseManager
{
    /// <summary>
    /// Contains license information
    /// </summary>
    public class License
    {
        /// <summary>
        /// Serial number
        /// </summary>
        private string serialNumber = "";
        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
        }

        /// <summary>
        /// RobotWare version
        /// </summary>
        private string robotwareVersion = null;
        /// <summary>
        /// RobotWare version
        /// </summary>
        public string RobotWareVersion
        {
            get
            {
                return this.robotwareVersion;
            }
        }
        /// <summary>
        /// The read license files
        /// </summary>
        List<LicenseInformation> licenses = new List<LicenseInformation>();
        /// <summary>
        /// Gets the read license informations
        /// </summary>
        public IEnumerable<LicenseInformation> LicensesInformation
        {
            get
            {
                // Returns a new list on each call, so a caller cannot add or remove stored
                // licenses through it. The LicenseInformation objects themselves are shared.
                List<LicenseInformation> licensesInformation = new List<LicenseInformation>();
                foreach (LicenseInformation licenseInformation in licenses)
                {
                    licensesInformation.Add(licenseInformation);
                }
                return licensesInformation;
            }
        }
        /// <summary>
        /// Gets the read license informations
        /// </summary>
        public IEnumerable<string> LicensesFeatures
        {
            get
            {
                // Ids are collected in first-seen order across all licenses with duplicates
                // removed. The check is a linear Contains, so the cost grows with the square of
                // the number of features.
                List<string> featureIds = new List<string>();
                foreach (LicenseInformation licInfo in licenses)
                    foreach (ProductLicense productLicense in licInfo.Products)
                        foreach (ProductLicenseFeatureInfo licenseFeatureInfo in productLicense.Features)
                            if (!featureIds.Contains(licenseFeatureInfo.Id))
                                featureIds.Add(licenseFeatureInfo.Id);
                return featureIds;
            }
        }
        /// <summary>
        /// All features in the license
        /// key: product license id
        /// value: license availablity
        /// </summary>
        private Dictionary<ProductLicenseFeatureInfo, int> featureLicenses = new Dictionary<ProductLicenseFeatureInfo, int>();

        /// <summary>
        /// Updates the feature licenses using the end user provided license information
        /// </summary>
        /// <param name="licenseInfo">Product license information</param>
        private void UpdateFeatureLicenses(LicenseInformation licenseInfo)
        {
            try
            {
                //check if license already exists
                foreach(LicenseInformation currLicense in licenses)
                {
                    // A license file whose Guid equals one already added is ignored entirely. Its
                    // features are not counted again and it is not stored. Licenses without a Guid are all kept.
                    if (licenseInfo.Guid != null && currLicense.Guid == licenseInfo.Guid)
                    {
                        return;
                    }
                }
                List<ProductLicenseFeatureInfo> newFeaturePackage = new List<ProductLicenseFeatureInfo>();
                foreach (ProductLicense productLicense in licenseInfo.Products)
                {
                    // Only products named "robotware", in any letter case, supply the serial
                    // number and version. The first license file that provides each value wins,
                    // and later files never overwrite it.
                    if (productLicense.ProductName.ToLower() == "robotware")
                    {
                        if (string.IsNullOrEmpty(this.serialNumber))
                        {
                            this.serialNumber = licenseInfo.SerialNumber;
                        }
                        if (this.robotwareVersion == null)
                        {
                            this.robotwareVersion = productLicense.ProductVersion;
                        }
                    }

                    foreach (ProductLicenseFeatureInfo licenseFeatureInfo in productLicense.Features)
                    {
                        newFeaturePackage.Add(licenseFeatureInfo);
                    }

                }

                foreach (ProductLicenseFeatureInfo currFeature in newFeaturePackage)
                {
                    // Keys are matched with ProductLicenseFeatureInfo.Equals, so the same Id with
                    // a different display name or wildcard flag is counted as a separate entry.
                    if (featureLicenses.ContainsKey(currFeature))
                    {
                        // A feature counts at most 10 licenses. Once a feature reaches 10, further
                        // license files that contain it leave its count unchanged.
                        if (this.featureLicenses[currFeature] >= 10)
                            continue;
                        this.featureLicenses[currFeature] += 1;
                    }
                    else
                    {
                        // A wildcard feature starts at the limit of 10 at once. A plain feature
                        // starts at 1 and gains one for each later license file that holds an
                        // equal feature, so three files give 3.
                        if (currFeature.IsWildCard == false)
                            this.featureLicenses.Add(currFeature, 1);
                        else
                            this.featureLicenses.Add(currFeature, 10);
                    }
                }
                // The license is stored only after all of its features have been counted. An
                // exception thrown part way through can leave some counts raised without the
                // license being recorded.
                licenses.Add(licenseInfo);
            }
            catch (Exception exception)
            {
                // Any failure is rethrown as LicenseManagerException carrying only the original
                // message. The original exception is not attached as the inner exception.
                throw new LicenseManagerException(exception.Message);
            }
        }
        /// <summary>
        /// Read a license file and adds licensed features
        /// Thread safe function
        /// </summary>
        /// <param name="licenseFilePath">Path to license file</param>
        public void AddLicense(string licenseFilePath)
        {
            LicenseInformation licenseInfo = LicenseReader.ReadLicense(licenseFilePath);
            UpdateFeatureLicenses(licenseInfo);
        }
        /// <summary>
        /// Read a license file as stream and adds licensed features
        /// Thread safe function
        /// </summary>
        /// <param name="licenseFile">license File</param>
        public void AddLicense(MemoryStream licenseFile)
        {
            LicenseInformation licenseInfo = LicenseReader.ReadLicense(licenseFile);
            UpdateFeatureLicenses(licenseInfo);
        }
        /// <summary>
        /// Checks the amount of licenses for a feature
        /// </summary>
        /// <param name="featureId">feature to check</param>
        /// <returns></returns>
        public int GetLicenseLimit(string featureId)
        {
            foreach (ProductLicenseFeatureInfo currentext in featureLicenses.Keys)
            {
                // A wildcard feature matches every id that starts with its Id; a plain feature
                // matches only its exact Id. The first key in dictionary order that matches supplies the count.
                if (currentext.IsWildCard && featureId.StartsWith(currentext.Id) == true)
                {
                    return featureLicenses[currentext];
                }

                if (featureId == currentext.Id)
                {
                    return featureLicenses[currentext];
                }
            }
            return 0;
        }
        /// <summary>
        /// Determines if the library has a license for a feature
        /// </summary>
        /// <param name="featureId">feature to check</param>
        /// <returns>true if there is a license available, otherwise false</returns>
        public bool HasLicense(string featureId)
        {
            if (featureId == null)
                return false;
            if (licenses.Count == 0)
            {
                return false;
            }

            foreach (LicenseInformation curLicense in licenses)
            {
                foreach (ProductLicense productLicense in curLicense.Products)
                {
                    foreach (ProductLicenseFeatureInfo licenseFeatureInfo in productLicense.Features)
                    {
                        // Uses the same matching rule as GetLicenseLimit, prefix for wildcard
                        // features and exact match for plain ones. It scans the stored license
                        // files, so a feature that has reached the count limit is still reported
                        // as licensed.
                        if (licenseFeatureInfo.IsWildCard && featureId.StartsWith(licenseFeatureInfo.Id) == true)
                        {
                            return true;
                        }

                        if (featureId == licenseFeatureInfo.Id)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Determines if the license has the defined set of features
        /// </summary>
        /// <param name="featureIds">features to check for</param>
        /// <returns>true if there is all features are available, otherwise false</returns>
        public bool HasLicenses(IEnumerable<string> featureIds)
        {
            if (featureIds == null)
            {
                throw new System.ArgumentNullException("featureIds");
            }
            // Unlike HasLicense, which returns false when no licenses are loaded, this method
            // throws. An empty featureIds with at least one license loaded returns true.
            if (licenses.Count == 0)
            {
                throw new LicenseManagerException("No licenses has been added");
            }
            foreach (string featureId in featureIds)
            {
                // A null entry in featureIds makes HasLicense return false, so the whole set is
                // reported as not licensed.
                if (HasLicense(featureId) == false) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// License file manager exceptions
    /// </summary>
    [global::System.Serializable]
    public class LicenseManagerException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public LicenseManagerException() { }
        /// <summary>
        /// Constructor with message
        /// </summary>
        /// <param name="message">Exception message</param>
        public LicenseManagerException(string message) : base(message) { }
        /// <summary>
        /// Constructor with message and inner exception
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">The inner exception which couse this error</param>
        public LicenseManagerException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Constructor with the information and error parameters
        /// </summary>
        /// <param name="info">Information</param>
        /// <param name="context">Exception error</param>
        protected LicenseManagerException(
      global::System.Runtime.Serialization.SerializationInfo info,
      global::System.Runtime.Serialization.StreamingContext context)
          : base(info, context) { }
    }
}
