/*
 * Holds one licensed feature's ID and display name, and treats two features as equal when both
 * match ignoring case.
 */
using System.Globalization;

namespace DRAVEVIO.Robotics.RIM
{
    public sealed class ProductLicenseFeatureInfo
    {
        public string Id { set; get; }
        public string DisplayName { set; get; }
        public ProductLicenseFeatureInfo()
        {
        }
        public ProductLicenseFeatureInfo(string id, string displayName)
        {
            this.Id = id;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Lowering with the invariant culture keeps the match locale-independent, so ID "abc"
        /// equals "ABC". A null Id or DisplayName on either side throws NullReferenceException.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            ProductLicenseFeatureInfo productfeature = (ProductLicenseFeatureInfo)obj;
            if (this.Id.ToLower(CultureInfo.InvariantCulture) == productfeature.Id.ToLower(CultureInfo.InvariantCulture)
                && this.DisplayName.ToLower(CultureInfo.InvariantCulture) == productfeature.DisplayName.ToLower(CultureInfo.InvariantCulture))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode() ^ this.Id.GetHashCode();
        }
    }
}
