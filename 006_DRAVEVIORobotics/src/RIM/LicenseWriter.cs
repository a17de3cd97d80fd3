using System;
using System.Security.Cryptography;
using System.Xml.Schema;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using Lic =  LicenseManager;

namespace DRAVEVIO.Robotics.RIM
{
   /// <summary>
   /// LicenseWriter Class to create the license based on the members of licenseManager dll.
   /// </summary>
   public static class LicenseWriter
   {
      /// <summary>
      /// Method to write the license with the signing certificate.
      /// </summary>
      /// <param name="licenseFilePath">license creation path.</param>
      /// <param name="licenseCreationType">licenseCreationType </param>
      /// <param name="licenseData">license information details.</param>
      /// <param name="signingCert">X509 signing certificate.</param>
      public static void WriteLicense(string licenseFilePath,
                                           LicenseFileCreationType licenseCreationType,
                                           LicenseInformation licenseData,
                                           X509Certificate2 signingCert)
      {
         // A null timestamp URL is passed on, so this overload asks the license library for a
         // signature without a timestamp.
         WriteLicense(licenseFilePath, licenseCreationType, licenseData, signingCert, null);
      }

      /// <summary>
      /// Method to write the license with the Timestamp and signature certificate.
      /// </summary>
      /// <param name="licenseFilePath">license creation path.</param>
      /// <param name="licenseCreationType">licenseCreationType </param>
      /// <param name="licenseData">license information details.</param>
      /// <param name="signingCert">X509 signing certificate.</param>
      /// <param name="timestampServerUrl">Url of timestamp server to use</param>
      public static void WriteLicense(string licenseFilePath,
                                           LicenseFileCreationType licenseCreationType,
                                           LicenseInformation licenseData,
                                           X509Certificate2 signingCert, Uri timestampServerUrl)
      {
         try
         {
            if (string.IsNullOrEmpty(licenseFilePath) || (licenseData == null))
            {
               throw new ArgumentException("Check the given arguments");
            }
            // Directory.GetParent throws for a path that is only a root or is malformed, and that
            // exception is turned into LicenseCreationException by the catch below.
            if (!Directory.GetParent(licenseFilePath).Exists)
            {
               throw new ArgumentException("Given License File Path is wrong");
            }
            if (string.IsNullOrEmpty(Path.GetFileName(licenseFilePath)))
            {
               throw new ArgumentException("Given License File name is wrong");
            }
            // Each object is copied field by field into the license library's own types, because
            // that library's writer accepts only its own LicenseInformation.
            Lic.LicenseInformation licenseInfo = new Lic.LicenseInformation();
            licenseInfo.Issuer = licenseData.Issuer;
            licenseInfo.SiteId = licenseData.SiteId;
            licenseInfo.SerialNumber = licenseData.SerialNumber;
            licenseInfo.CreationDate = licenseData.CreationDate;
            // A null Products or Features collection throws here, and the catch turns it into
            // LicenseCreationException.
            foreach (ProductLicense product in licenseData.Products)
            {
               Lic.ProductLicense pl = new Lic.ProductLicense();
               pl.ProductName = product.ProductName;
               pl.ProductVersion = product.ProductVersion;
               pl.ProductId = product.ProductId;
               foreach (ProductLicenseFeatureInfo item in product.Features)
               {
                  Lic.ProductLicenseFeatureInfo plf = new Lic.ProductLicenseFeatureInfo();
                  plf.Id = item.Id;
                  plf.DisplayName = item.DisplayName;
                  pl.Features.Add(plf);
               }
               licenseInfo.Products.Add(pl);
            }
            Lic.LicenseWriter.WriteLicense(licenseFilePath, (Lic.LicenseFileCreationType)licenseCreationType, licenseInfo, signingCert, timestampServerUrl);
         }
         catch (Exception ex)
         {
            // Every failure, including the argument checks above, comes out as
            // LicenseCreationException carrying only the message, so callers catch one type and
            // the original exception type and stack are dropped.
            throw new LicenseCreationException(ex.Message);
         }
      }
   }
}
