/*
 * Turns a license read by LicenseManager into this assembly's own model: issuer, site, serial, a
 * locale-formatted creation date, a type code and per-product feature lists. The path constructor
 * reads the file through LicenseManager.LicenseReader and also buffers its raw bytes in memory.
 * The internal constructor copies an already-read license that has no file behind it. Both write
 * the computed type code back onto the LicenseManager object. Equality uses the Guid when both
 * sides have one, and otherwise compares the identifying fields and products.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;

namespace DRAVEVIO.Robotics.RIM
{
    public sealed class LicenseInformation
    {
        #region PINVOKE Declarations
        /// <summary>
        /// Returns the Windows user default locale ID, which GetCurrentDate uses to pick the short
        /// date format.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();
        #endregion

        public string Issuer { set; get; }
        public string SiteId { set; get; }
        public string SerialNumber { set; get; }
        public string CreationDate { set; get; }

        /// <summary>
        /// Filled by the constructors with one ProductLicense per licensed product.
        /// </summary>
        public ICollection<ProductLicense> Products { set; get; }

        public string Path { set; get; }
        public string Guid { set; get; }
        //-1:couldn't classify,0: standalone license(has SerialNum but no SiteId),1: Standart License (has both SerialNum and SiteId),
        //2:Span (license has only SiteID but no serisl number)	
        public string LicenseFileName { set; get; }

        public int LicenseFileType { set; get; }

        public LicenseInformation()
        {
            Products = new List<ProductLicense>();
        }
        /// <summary>
        /// Holds the whole license file, rewound to position 0. It is null when the object is built
        /// from a LicenseManager object.
        /// </summary>
        internal System.IO.MemoryStream LicenseMemoryStream { get; set; }

        /// <summary>
        /// Parses the file first, then opens it a second time to copy its bytes, so the file must
        /// exist and be readable for both steps.
        /// </summary>
        public LicenseInformation(string licenseFilePath)
        {
            Products = new List<ProductLicense>();
            var license = LicenseManager.LicenseReader.ReadLicense(licenseFilePath);
            this.Issuer = license.Issuer;
            this.SiteId = license.SiteId;
            this.SerialNumber = license.SerialNumber;
            this.CreationDate = GetCurrentDate(license.CreationDateTime);
            this.Guid = license.Guid;
            this.LicenseFileType = ClassifyLicenseFiles(license.SerialNumber, license.SiteId);
            // The int code is cast into the LicenseManager enum, so the reader's object carries
            // the same classification as this one.
            license.LicenseFileType = (LicenseManager.LicenseInformation.LicenseType)this.LicenseFileType;
            foreach (var product in license.Products)
            {
                var pLic = new ProductLicense() { ProductName = product.ProductName, ProductVersion = product.ProductVersion, ProductId = product.ProductId};
                foreach (var feature in product.Features)
                {
                    var f = new ProductLicenseFeatureInfo() { Id = feature.Id, DisplayName = feature.DisplayName };
                    pLic.Features.Add(f);
                    // One wildcard feature is enough to mark the whole product license as
                    // ultimate. The wildcard feature is still copied into Features.
                    if (feature.IsWildCard)
                    {
                        pLic.IsUltimateLicense = true;
                    }
                }
                this.Products.Add(pLic);
            }
            this.Path = licenseFilePath;
            // For example, a path ending in site.lic gives site. AddLicense compares these names
            // ignoring case.
            this.LicenseFileName = System.IO.Path.GetFileNameWithoutExtension(licenseFilePath);
            this.LicenseMemoryStream = new MemoryStream();
            using (var fileStream = new FileStream(licenseFilePath, FileMode.Open, FileAccess.Read))
            {
                fileStream.Seek(0, SeekOrigin.Begin);                           
                fileStream.CopyTo(this.LicenseMemoryStream);
                // Rewound so the first reader of LicenseMemoryStream starts at the beginning and
                // not at the end position left by CopyTo.
                this.LicenseMemoryStream.Seek(0, SeekOrigin.Begin);
            }

        }

        /// <summary>
        /// Builds the same model from an in-memory LicenseManager object. With no file behind it,
        /// Path and LicenseFileName are empty strings and no stream is kept.
        /// </summary>
        internal LicenseInformation(LicenseManager.LicenseInformation licenseInfo)
        {
            Products = new List<ProductLicense>();
            this.Issuer = licenseInfo.Issuer;
            this.SiteId = licenseInfo.SiteId;
            this.SerialNumber = licenseInfo.SerialNumber;
            this.CreationDate = GetCurrentDate(licenseInfo.CreationDateTime);
            this.Guid = licenseInfo.Guid;
            this.LicenseFileType = ClassifyLicenseFiles(licenseInfo.SerialNumber, licenseInfo.SiteId);
            licenseInfo.LicenseFileType = (LicenseManager.LicenseInformation.LicenseType)this.LicenseFileType;
            foreach (var product in licenseInfo.Products)
            {
                var pLic = new ProductLicense() { ProductName = product.ProductName, ProductVersion = product.ProductVersion, ProductId = product.ProductId };
                foreach (var feature in product.Features)
                {
                    var f = new ProductLicenseFeatureInfo() { Id = feature.Id, DisplayName = feature.DisplayName };
                    pLic.Features.Add(f);
                    if (feature.IsWildCard)
                    {
                        pLic.IsUltimateLicense = true;
                    }
                }
                this.Products.Add(pLic);
            }
            this.Path = "";
            this.LicenseFileName = "";
            this.LicenseMemoryStream = null;

        }

        /// <summary>
        /// Tries the exact yyyy-MM-dd form with the invariant culture first, then a general parse
        /// with the current culture. A parsed date is formatted with the short date pattern of the
        /// Windows user locale. If the value does not parse, or any exception occurs (such as an
        /// unknown locale ID), the input is returned unchanged.
        /// </summary>
        private static string GetCurrentDate(string value)
        {
            try
            {
                bool isDate;
                DateTime dateValue;

                isDate = DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue);
                if (!isDate)
                    isDate = DateTime.TryParse(value, out dateValue);
                if (isDate)
                {
                    CultureInfo culture = new CultureInfo(LicenseInformation.GetUserDefaultLCID());
                    value = dateValue.ToString(culture.DateTimeFormat.ShortDatePattern);
                }
            }
            catch (Exception) { }
            return value;
        }

        /// <summary>
        /// The checks run in order, and empty counts the same as null. A null serial with site S1
        /// gives 2, both present gives 1, serial only gives 0, and neither gives -1.
        /// </summary>
        public int ClassifyLicenseFiles(string serialNum, string siteId)
        {
            if (string.IsNullOrEmpty(serialNum) && !string.IsNullOrEmpty(siteId))
            {
                return 2;
            }
            else if (!string.IsNullOrEmpty(serialNum) && !string.IsNullOrEmpty(siteId))
            {
                return 1;
            }
            else if (!string.IsNullOrEmpty(serialNum) && string.IsNullOrEmpty(siteId))
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// When both Guids are set, they alone decide, compared as exact strings. Otherwise serial,
        /// site, formatted creation date and issuer must match exactly, and each product of the
        /// other license must equal one of this license's products. Extra products on this side are
        /// not checked.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            LicenseInformation lic = (LicenseInformation)obj;
            if (this.Guid != null && lic.Guid != null)
            {
                if (this.Guid == lic.Guid)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // CreationDate holds the locale-formatted text, so this compares the date as it is
                // shown on this machine.
                if (this.SerialNumber == lic.SerialNumber && this.SiteId == lic.SiteId && this.CreationDate == lic.CreationDate && this.Issuer == lic.Issuer)
                {
                    foreach (ProductLicense prod in lic.Products)
                    {
                        if (!this.Products.Contains(prod))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public override int GetHashCode()
        {
            return this.SerialNumber.GetHashCode() ^ this.SerialNumber.GetHashCode();
        }
    }
}
