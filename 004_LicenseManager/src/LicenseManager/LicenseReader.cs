using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using SoldeVex;

namespace LicenseManager
{
	/// <summary>
	/// Reads and validates a license file
	/// </summary>
    public static class LicenseReader
    {
        /// <summary>
        /// Reads license information from a file
        /// </summary>
        /// <param name="licenseFilePath">The path to the license file</param>
        /// <returns>The license information</returns>
        public static LicenseInformation ReadLicense(string licenseFilePath)
        {
            // Load the license file once
            XmlDocument licenseDoc = new XmlDocument();
            // A null resolver stops external entities and DTDs in the file from being fetched
            // while loading.
            licenseDoc.XmlResolver = null;
            // Parse errors are thrown as XmlException before validation and are not wrapped.
            licenseDoc.Load(licenseFilePath);

            //validates the license file is correct
            ValidateLicense(licenseDoc);

            //calls the rest of the code validation
            return DoReadLicense(licenseDoc.CreateNavigator());
        }

        /// <summary>
        /// Reads license information from a Stream. This is used if the LicenseFile Resource is not from file
        /// </summary>
        /// <param name="licenseFile">MemoryStream for LicenseFile in</param>
        /// <returns>The license information</returns>
        public static LicenseInformation ReadLicense(MemoryStream licenseFile)
        {
            // Create a new XML Document, put the license in
            XmlDocument licenseDoc = new XmlDocument();
            // Loading reads from the stream's start, as one licence stream is loaded again by each
            // settings manager that is given the licence.
            licenseDoc.XmlResolver = null;
            // Parse errors surface as XmlException, as in the path overload.
            licenseFile.Position = 0;
            licenseDoc.Load(licenseFile);

            // Validate the license
            ValidateLicense(licenseDoc);

            // Create a license file from the navigator
            return DoReadLicense(licenseDoc.CreateNavigator());
        }


		/// <summary>
		/// Validates a license file from its path
		/// </summary>
		/// <param name="licenseFilePath">The path to the license that will be validated</param>
        public static void ValidateLicense(string licenseFilePath)
        {
            // Open up the license file and use the remaining code validator
            XmlDocument licenseDoc = new XmlDocument();
            // Same loading rules as ReadLicense, so a file passes here exactly when reading it
            // would validate.
            licenseDoc.XmlResolver = null;
            licenseDoc.Load(licenseFilePath);

            // Validation throws on failure and returns nothing on success.
            ValidateLicense(licenseDoc);
        }

        /// <summary>
        /// Verify the the license file XmlDocument
        /// </summary>
        /// <param name="licenseData">Loaded in licensed XmlDocument</param>
        public static void ValidateLicense(XmlDocument licenseData)
        {
            // Verify the signature of the license
            try
            {
                // The signature is checked before any content is trusted. Only
                // DSVerificationFailedException is wrapped; other exceptions from the verifier
                // pass through unchanged.
                DSVerifier.VerifyXMLSignature(licenseData);
            }
            catch (DSVerificationFailedException ex)
            {
                // Keeps the verifier's message so the reason for a failed check is not lost.
                throw new LicenseManagerException("License signature verification failed: " + ex.Message);
            }
            
            // Open up the license file and read the contents using the converted xpath navigator
            LicenseInformation license = DoReadLicense(licenseData.CreateNavigator());

            // The number of features found in the license
            int featureCount = 0;
            
            // The Namespace to be verified against
            string licensedNamespace = null;
            // Get the signed value
            var xmlSignature = DSVerifier.GetXMLSignature(licenseData);
            // Get the namespace from the signed xml file
            var namespaces = DSVerifier.GetAllowedNamespacesFromSignature(xmlSignature, false);

            // If the license is of the correct type
            if (namespaces != null)
            {
                // Namespaces named in the signature take precedence. When they are present, the
                // product-id prefix fallback is never used.
                licensedNamespace = namespaces;
            }
            // Check the product namespaces 
            else
            {
                // Try to find a namespace that matches the products namespaces
                if (license.Products.All(p => p.ProductId.StartsWith("http://licensing.vendor.example/Products/")))
                    licensedNamespace = "http://licensing.vendor.example/Products/ALL";
            }

            // If the namespaces is  empty or not matching cause exception
            if (string.IsNullOrEmpty(licensedNamespace))
                throw new LicenseManagerException("Invalid License Namespace");

            // First split the namespace as we might have more than 1 namespace
            var nspaces = licensedNamespace.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            // Get every product in the license file
            foreach (var product in license.Products)
            {
                // Check the product version if its null or empty
                if (string.IsNullOrEmpty(product.ProductVersion))
                    throw new LicenseManagerException("Product Version in License is invalid");

                //check each of the features in the product 
                foreach (var feature in product.Features)
                {
                    // Count the feature
                    featureCount++;

                    // If feature is a wild card then skip it its ok
                    if (feature.IsWildCard)
                        continue;

                    // Check the feature namespace for a match
                    if (!nspaces.Any(n => feature.Id.StartsWith(n)))
                        throw new LicenseManagerException("One or more features present that are not enabled for this product");

                }
            }

            // A license without any features is invalid
            if (featureCount == 0)
                throw new LicenseManagerException("License does not contain any features");
        }

        /// <summary>
        /// Reads the license header and converts it into the license information
        /// </summary>
        /// <param name="xmlDoc">The license to convert from</param>
        /// <returns>The license</returns>
        private static LicenseInformation DoReadLicense(IXPathNavigable xmlDoc)
        {
            // Every failure below, including a null reference when a required node such as client,
            // issuer, creationDate or serialNumber is missing, becomes LicenseManagerException with only
            // the message kept.
            try
            {
                LicenseInformation newLicense = new LicenseInformation();

                //We need these nodes so we navigate to them first
                XPathNavigator navigator = xmlDoc.CreateNavigator().SelectSingleNode("/license/client");

                // The header nodes are selected relative to the client element that LicenseWriter writes.
                var licensorNode = navigator.SelectSingleNode("guid");
                // A missing guid node is allowed and leaves Guid null, while a missing issuer
                // further down throws.
                if (licensorNode != null)
                {
                    // Get the guid if not null then return it
                    var redact = licensorNode.GetAttribute("redact", "");

                    // set the guid
                    if (string.IsNullOrEmpty(redact))
                    {
                        // False
                        newLicense.Guid = navigator.SelectSingleNode("guid").Value;
                    }
                    else
                    {
                        // True
                        newLicense.Guid = redact;
                    }
                }
                else
                {
                    // Set explicitly so the absence of the node is recorded as null.
                    newLicense.Guid = null;
                }

                // Use the encoded attribute of the issuer if it is present
                string encoded = navigator.SelectSingleNode("issuer").GetAttribute("encoded", "");
                // issuer wellformed?
                if (string.IsNullOrEmpty(encoded))
                    newLicense.Issuer = navigator.SelectSingleNode("issuer").Value;
                else
                    newLicense.Issuer = encoded;

                // A non-empty date attribute takes precedence over the element's inner text.
                string date = navigator.SelectSingleNode("creationDate").GetAttribute("date", "");

                // date wellformed?
                if (string.IsNullOrEmpty(date))
                {
                    // If not  - false
                    newLicense.CreationDate = navigator.SelectSingleNode("creationDate").Value;
                }
                else
                {
                    // True
                    newLicense.CreationDate = date;
                }

                // Site id
                if (navigator.SelectSingleNode("site") != null)
                    newLicense.SiteId = navigator.SelectSingleNode("site").Value;
                else
                    newLicense.SiteId = null;

                // Serial Information
                string encodedserialnumber = navigator.SelectSingleNode("serialNumber").GetAttribute("encoded", "");

                // serial wellformed?
                if (string.IsNullOrEmpty(encodedserialnumber))
                    newLicense.SerialNumber = navigator.SelectSingleNode("serialNumber").Value;
                else
                    newLicense.SerialNumber = encodedserialnumber;

                // The license file type is always read as a controller license
                newLicense.LicenseFileType = LicenseInformation.LicenseType.ControllerLicense;

                // Products
                foreach (var node in navigator.Select("/license/products/product"))
                {
                    // Declared per iteration, so nothing carries over from the previous product.
                    ProductLicense pLicense = null;
                    ProductLicenseFeatureInfo featureInfo = null;
                    // Holds the feature id length before any wildcard is trimmed.
                    int varLenLess = 0;
                    // Select yields XPathNavigator instances, so the cast always succeeds.
                    XPathNavigator xmlNode = (XPathNavigator) node;

                    //create a product licence
                    pLicense = new ProductLicense();

                    //add product attributes
                    pLicense.ProductName = xmlNode.GetAttribute("name", "");
                    // A missing id attribute gives an empty string, not null. In the fallback
                    // check this empty id fails the prefix test.
                    pLicense.ProductId = xmlNode.GetAttribute("id", "");
                    // A missing version reads as an empty string, which validation rejects.
                    pLicense.ProductVersion = xmlNode.GetAttribute("version", "");

                    // The path is relative to the current product node, so features from other
                    // products are never picked up.
                    IEnumerator features = xmlNode.Select("features/feature").GetEnumerator();
                    while(features.MoveNext())
                    {
                        // A new object per feature, since each one is added to the list by
                        // reference.
                        featureInfo = new ProductLicenseFeatureInfo();
                        
                        // Each matched feature element is exposed as an XPathNavigator.
                        XPathNavigator featureNode = (XPathNavigator) features.Current;
                        // A missing id gives an empty string. Such a feature fails the namespace
                        // check unless a namespace entry is also empty.
                        featureInfo.Id = featureNode.GetAttribute("id", "");

						// For "Ns/Feat*" the length is 8, and the '*' sits at index 7.
						varLenLess = featureInfo.Id.Length;
						// Check if the feature has a wildcard in it
                        if (featureInfo.Id.Contains("*"))
                        {
                            // Feature contains a wildcard
                            if (featureInfo.Id.Substring(varLenLess - 1) != "*")
                                throw new LicenseManagerException("The id feature contains a wildcard that is not at the end:" + featureInfo.Id);

                            // Remove the wildcard from the end of the id
                            featureInfo.IsWildCard = true;
                            // Only the trailing '*' is removed, e.g. "Ns/Feat*" becomes "Ns/Feat".
                            // An id of just "*" becomes empty. Wildcard features then skip the
                            // namespace check in validation.
                            string cutString = featureInfo.Id.Remove(varLenLess - 1);
                            featureInfo.Id = cutString;
                        }

						// A missing displayName reads as an empty string.
						featureInfo.DisplayName = featureNode.GetAttribute("displayName", "");

                        //add to the features
                        pLicense.Features.Add(featureInfo);
                    }

                    //add product licence to full licence
                    newLicense.Products.Add(pLicense);
                }

                // Products and features keep document order.
                return newLicense;
            }
            catch (Exception ex)
            {
                // We are hiding this under the type LicenseManagerException
                throw new LicenseManagerException(ex.Message);
            }
        }
    }
}
