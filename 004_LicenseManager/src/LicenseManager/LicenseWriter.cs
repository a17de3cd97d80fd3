using System;
using System.Xml;
using SoldeVex;
using System.Security.Cryptography.X509Certificates;

namespace LicenseManager
{
	/// <summary>
	/// Writes license files
	/// </summary>
	public static class LicenseWriter
	{
		/// <summary>
		/// Creates and signs a license file at the specified location
		/// </summary>
		/// <param name="licenseFilePath">The path to the location where the license file will be placed</param>
		/// <param name="licenseCreationType">The license type</param>
		/// <param name="licenseData">The data to be written to the file</param>
		/// <param name="signingCert">The certificate to sign the license with</param>
        public static void WriteLicense(string licenseFilePath, LicenseFileCreationType licenseCreationType, LicenseInformation licenseData, X509Certificate2 signingCert)
            {
                // Passes no timestamp server, so the signature carries no timestamp.
                WriteLicense(licenseFilePath, licenseCreationType, licenseData, signingCert, null);            
            }


		/// <summary>
		/// Creates and signs a license file at the specified location
		/// </summary>
		/// <param name="licenseFilePath">The path to the location where the license file will be placed</param>
		/// <param name="licenseCreationType">The license type</param>
		/// <param name="licenseData">The data to be written to the file</param>
		/// <param name="signingCert">The certificate to sign the license with</param>
		/// <param name="timestampServerUrl">The url used to timestamp the signature for archiving</param>
		public static void WriteLicense(string licenseFilePath, LicenseFileCreationType licenseCreationType, LicenseInformation licenseData, X509Certificate2 signingCert, Uri timestampServerUrl)
		{
			// The document is built fully in memory before any signing, so a failure while
			// building it leaves no file written at the path.
			var licenseDoc = CreateLicenseFile(licenseFilePath, licenseData);

            // Only the two listed creation types are accepted. Any other value, including a cast
            // integer, fails after the document is built but before anything is signed or saved.
            switch (licenseCreationType)
            {
                case LicenseFileCreationType.Encoded:
                    // Both cases differ only in the FileType passed. Signing and saving to the
                    // path happen inside the signing library.
                    DSCreator.SignXML(licenseDoc, licenseFilePath, signingCert, null, timestampServerUrl, FileType.Priv);
                    break;
                case LicenseFileCreationType.Plain:
                    DSCreator.SignXML(licenseDoc, licenseFilePath, signingCert, null, timestampServerUrl, FileType.Pub);
                    break;
                default:
                    // Raised directly, not wrapped in LicenseManagerException, so callers see an
                    // ArgumentException here.
                    throw new ArgumentException("Unknown license writer creation type");

            }
		}

        /// <summary>
        /// Automatically build an XmlDocument for license information passed to it and have it as the left over
        /// </summary>
        /// <param name="licenseFilePath">Path of the license file we are going to save</param>
        /// <param name="licenseData">The data to be written to the document</param>
        private static XmlDocument CreateLicenseFile(string licenseFilePath, LicenseInformation licenseData)
        {
            XmlDocument licenseDoc = new XmlDocument();

            // Create new XML - version and encoding (standard)
            XmlNode declarationNode = licenseDoc.AppendChild(licenseDoc.CreateXmlDeclaration("1.0", "UTF-8", null));


            //Write start Node
            using (XmlWriter writer = licenseDoc.CreateNavigator().AppendChild())
            {
                // Every writer failure, such as a null issuer or serial number, is rethrown as
                // LicenseManagerException carrying only the message. The inner exception and stack
                // are lost.
                try
                {
                    // The reader selects the same elements (license/client/guid, issuer,
                    // creationDate, site, serialNumber).
                    writer.WriteStartElement("license");

                    // Set the version for license
                    writer.WriteAttributeString("version", "1.0");

                        // Write the client node
                        writer.WriteStartElement("client");
                            // Give the client a guid
                            writer.WriteStartElement("guid");
                            // A new GUID is made on every call, so writing the same data twice
                            // gives two different licenses.
                            writer.WriteRaw(Guid.NewGuid().ToString());
                            writer.WriteEndElement();

                            // Write the issuer
                            writer.WriteStartElement("issuer");
                            writer.WriteString(licenseData.Issuer);
                            writer.WriteEndElement();

                            // Write creation date
                            writer.WriteStartElement("creationDate");
                            // The date text as stored, not the "MMM. yyyy" display form, so the day is kept.
                            writer.WriteString(licenseData.CreationDateTime);
                            writer.WriteEndElement();

                            // Write the site id if there is one
                            if (!string.IsNullOrEmpty(licenseData.SiteId))
                            {
                                writer.WriteStartElement("site");
                                // Written only when SiteId is non-empty. An empty string and null
                                // both leave out the site element.
                                writer.WriteString(licenseData.SiteId);
                                writer.WriteEndElement();
                            }

                            // write serial number
                            writer.WriteStartElement("serialNumber");
                            writer.WriteString(licenseData.SerialNumber);
                            writer.WriteEndElement();
                        writer.WriteEndElement();

                        // Write all of the licensed products
                        writer.WriteStartElement("products");

                        // Work on the products
                        foreach (var product in licenseData.Products)
                        {
                            // Write start of the product
                            writer.WriteStartElement("product");

                            // Name Attribute
                            writer.WriteAttributeString("name", product.ProductName);

                            // Version Attribute
                            writer.WriteAttributeString("version", product.ProductVersion);

                            // ProductId Attribute
                            writer.WriteAttributeString("id", product.ProductId);

                            // Start the features node
                            writer.WriteStartElement("features");
                            // A product with no features still gets an empty features element.
                            // Such a license fails validation only if every product is empty.
                            foreach (var feature in product.Features)
                            {
                                writer.WriteStartElement("feature");

                                // WriteAttributeString escapes its value, unlike the WriteRaw
                                // element text above. A trailing '*' in the id marks a wildcard
                                // for the reader, which strips it from the id it reads.
                                writer.WriteAttributeString("id", feature.IsWildCard ? feature.Id + "*" : feature.Id);

                                writer.WriteAttributeString("displayName", feature.DisplayName);
                                writer.WriteEndElement();

                            }

                             // Closes the features element. Element ends must match the starts in
                             // order: features, product, products, license.
                             writer.WriteEndElement();
                            //Close the product node
                            writer.WriteEndElement();
                        }
                        // End products node
                        writer.WriteEndElement();
                    

                    // Close license node
                    writer.WriteEndElement();
                }
                catch (Exception ex)
                {
                    // Hide specific exceptions under one type.
                    throw new LicenseManagerException(ex.Message);
                }
                finally
                {
                    // Redundant with the using block but harmless, since closing an already closed
                    // writer has no effect.
                    writer.Close();
                }
            }
                  
            // The returned document holds the declaration followed by the license element written
            // by the navigator writer.
            return licenseDoc;
        }
	}
}
