/*
 * Describes one licensed product with its features, and defines when two such descriptions match,
 * which LicenseInformation.Equals relies on through Contains.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DRAVEVIO.Robotics.RIM
{
    public sealed class ProductLicense
    {
        public string ProductName { set; get; }
        public string ProductVersion { set; get; }
        public string ProductId { set; get; }
        /// <summary>
        /// Set by LicenseInformation when any feature of the product is a wildcard.
        /// </summary>
        public bool IsUltimateLicense { set; get; } 

        public ICollection<ProductLicenseFeatureInfo> Features { set; get; }

        public ProductLicense()
        {
            Features = new List<ProductLicenseFeatureInfo>();
        }

        /// <summary>
        /// Matches on name ignoring case, VersionComparer's VersionEquality, equal feature counts,
        /// and each of this product's features being found in the other's. ProductId and
        /// IsUltimateLicense are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            ProductLicense product = (ProductLicense)obj;

            VersionComparer verComp = new VersionComparer(ProductVersion, product.ProductVersion);
            if (ProductName.ToLower(CultureInfo.InvariantCulture) == product.ProductName.ToLower(CultureInfo.InvariantCulture)
                && verComp.VersionEquality && Features.Count == product.Features.Count)
            {
                foreach (ProductLicenseFeatureInfo prodInfo in Features)
                {
                    if (!product.Features.Contains(prodInfo))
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

        public override int GetHashCode()
        {
            return this.ProductVersion.GetHashCode() ^ this.ProductVersion.GetHashCode();
        }
    }
}
