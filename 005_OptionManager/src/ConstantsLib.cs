/*
 * Holds the names, path parts, formats and message fragments used to read and check a manifest's
 * product header: the ProductInformation attribute names, the product name rule, and the
 * dependency and platform names.
 */
namespace OptionManager
{
    /// <summary>
    /// Names of the product header of a manifest.
    /// </summary>
    internal static class ConstantsLib
    {
        /// <summary>
        /// Root path; with SLASH and MM_1X_PRODUCT_INFORMATION_ELEMENT it spells
        /// /Product/ProductInformation.
        /// </summary>
        internal const string MM_1X_PRODUCT_ROOT = "/Product";
        internal const string SLASH = "/";
        internal const string MM_1X_PRODUCT_INFORMATION_ELEMENT = "ProductInformation";
        internal const string MM_1X_MANIFESTVERSION_ATTRIBUTE = "ManifestVersion";
        internal const string MM_1X_PACKAGE_ID_ATTRIBUTE = "Id";
        internal const string MM_1X_VERSIONNAME_ATTRIBUTE = "VersionName";
        internal const string MM_1X_COMPANYURL_ATTRIBUTE = "CompanyUrl";
        internal const string MM_1X_NAME_ATTRIBUTE = "Name";
        internal const string MM_1X_VERSION_ATTRIBUTE = "Version";
        internal const string MM_1X_CREATIONDATE_ATTRIBUTE = "CreationDate";
        internal const string MM_1X_PUBLISHER_ATTRIBUTE = "Publisher";
        internal const string MM_1X_COPYRIGHT_ATTRIBUTE = "Copyright";
        internal const string MM_1X_TYPE_OPERATINGSOFTWARE = "Type";
        internal const string MM_1X_INSTALLATIONLOCATION_ATTRIBUTE = "InstallationLocation";
        /// <summary>Characters allowed in a product name (it becomes part of folder names).</summary>
        internal const string MMRULES_NAME = "^[^\\\\/:*?\"<>|]*$";
        /// <summary>
        /// These fragments carry their own spaces, so joined around a name and a value they read,
        /// for example, Name value a:b contains an illegal character.
        /// </summary>
        internal const string VALUEVAR = " value ";
        internal const string ILLEGAL_CHAR_FOUND = " contains an illegal character.";
        /// <summary>Manifest versions from this major version on carry the installation location.</summary>
        internal const int MMVERSION_MAJOR = 2;
        /// <summary>
        /// Four-digit year, then month and day with leading zeros, dash separated; format letters
        /// are case sensitive, and mm would mean minutes, not months.
        /// </summary>
        internal const string MM_1X_CREATIONDATE_FORMAT = "yyyy-MM-dd";
        internal const string MM_1X_DESCRIPTION_XPATH = "Description";
        internal const string MM_1X_PRODUCTDEPENDENCY_XPATH = "ProductDependency";
        internal const string MM_1X_MAX_VERSION_DEPENDENCY_ATTRIBUTE = "MaxVersion";
        internal const string MM_1X_MIN_VERSION_DEPENDENCY_ATTRIBUTE = "MinVersion";
        internal const string MM_1X_PLATFORM_ELEMENT = "Platform";
        internal const string COMMA = ",";
        /// <summary>
        /// Splitting windows,linux on this char gives windows and linux; COMMA is the same text as
        /// a string.
        /// </summary>
        internal const char PRODUCTDEPENDENCY_PLATFORM_DELIMITER = ',';
    }
}
