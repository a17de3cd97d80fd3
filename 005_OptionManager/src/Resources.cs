/*
 * Collects the fixed messages, the platform names, and the element, attribute and value names used
 * when writing system.xml, controller.rsf and key.id. XML names are case sensitive, so changing
 * one here changes which elements readers of those files can find.
 */
namespace OptionManager
{
    /// <summary>
    /// Messages, and the names written to system.xml, controller.rsf and key.id.
    /// </summary>
    internal static class Resources
    {
        // Messages
        internal const string NullRobotWareObject = "The products collection cannot be null.";
        internal const string ClassIsNotSerializable = "The type must be serializable.";
        internal const string parameter = "source";
        internal const string NullSysFileData = "The system file data cannot be null.";
        internal const string NullSysFileParam = "Serial number, options object, product info, system file path, system name and selected features are required.";
        internal const string InputDataOptionManagerMsg = "No feature is selected for the base product.";
        internal const string NoRobotWareProduct = "No base product is given.";
        internal const string NullSettingsObject = "The settings file data cannot be null.";
        internal const string NullSettingsParameter = "Products, selected features, settings file path and options object are required.";
        internal const string SelectedFeaturesCount = "No feature is selected.";
        internal const string NoFeatureInfo = "No feature information for a selected feature.";
        internal const string NullKeyIdParameter = "Products, key.id file path and options object are required.";

        // Values
        // The base product: the lower-case name of its product type.
        internal static readonly string RobotWareStr = LicenseManager.ProductType.RobotWare.ToString().ToLowerInvariant();
        /// <summary>
        /// Platform names are lower case, like RobotWareStr.
        /// </summary>
        internal const string PlatformWindows = "windows";
        internal const string PlatformNovb = "novb";
        internal const string PlatformLinux = "linux";

        // system.xml
        internal const string SystemStr = "SystemProperties";
        internal const string SystemNameStr = "SystemName";
        internal const string LicenseSerialNumberStr = "SerialNumber";
        internal const string SoftwareStr = "Software";
        // One media element per product, its installed folder in "path": 006 reads them so.
        internal const string LicensedProductStr = "media";
        internal const string InstalledFolderStr = "path";
        internal const string Name = "Name";
        internal const string InstalledVersionStr = "Version";
        internal const string FeatureElementStr = "Feature";
        internal const string OptionNameStr = "Option";
        internal const string NameStr = "Name";
        internal const string ControllerStr = "Controller";
        /// <summary>
        /// RobotControllerPrefix and Robot share the text Robot but sit in different files: the
        /// first under system.xml, the second under controller.rsf.
        /// </summary>
        internal const string RobotControllerPrefix = "Robot";

        // controller.rsf
        internal const string SettingsStr = "Settings";
        internal const string VersionAttribute = "Version";
        internal const string SettingsVersion = "1.0";
        internal const string ProductsStr = "Products";
        internal const string ProductStr = "Product";
        internal const string Version = "Version";
        internal const string Id = "Id";
        internal const string FeatureStr = "Features";
        /// <summary>
        /// Same text as Id; products and feature entries both use an Id attribute.
        /// </summary>
        internal const string FeatureIdStr = "Id";
        internal const string Robot = "Robot";
        /// <summary>Robot value of a feature on the system (robot 0 or 1); read back as robot 0.</summary>
        internal const string SameAsSystem = "";

        // key.id: markers in FeatureData.Key, and the parts of each written line
        internal const string Uniquekeystr = "unique:";
        /// <summary>
        /// Markers inside FeatureData.Key; the colon is part of each marker, so a text match must
        /// include it.
        /// </summary>
        internal const string softwareKey = "software:";
        internal const string Componentstr = "Component ";
        /// <summary>
        /// The line parts carry their own spaces, so plain concatenation gives, for example,
        /// Component X UniqueKey k.
        /// </summary>
        internal const string RegisterId = " UniqueKey ";
        internal const string RegisterSoftwareKey = " SoftwareKey ";
        internal const string RegisterKeyData = " KeyData ";
        /// <summary>
        /// Both separators are a bare line feed, not CR LF, so the serial line and each feature
        /// line end with a single \n.
        /// </summary>
        internal const string RegisterSerial = "\n";
        internal const string RegisterFeature = "\n";
    }
}
