namespace OptionManager
{
    /// <summary>
    /// XPaths and names read from product manifests and settings (controller.rsf) files.
    /// </summary>
    internal static class Constants
    {
        /// <summary>Manifest: the version of the manifest format.</summary>
        internal const string PRODUCTCOMPATIBILITYPATH = "/Product/Compatibility/@Version";
        internal const string PRODUCTINFOPATH = "/Product";
        internal const string PRODUCTCATEGORIESINFOPATH = "/Product/Categories/Category";
        internal const string ALLFEATURESPATH = "/Product/Features/Feature";
        /// <summary>Lower-case product type of the base product.</summary>
        internal static readonly string BASE = Resources.RobotWareStr;

        /// <summary>Settings file.</summary>
        internal const string ENCODINGTYPE = "utf-8";
        internal const string ALLPRODUCTSINFOXPATH = "/Settings/Products/Product";
        internal const string NAME = "Name";
        internal const string VERSION = "Version";
        internal const string ID = "Id";
        internal const string ALLFEATURESPROPERTY = "Features/Feature";
        internal const string FEATURESPROPERTY = "Feature";
        internal const string ROBOTATTRIBUTE = "Robot";
        internal const string DISPLAYNAMEATTRIBUTE = "Option";
        internal const string SETTINGSERROR = "Error reading the settings file: ";
    }
}
