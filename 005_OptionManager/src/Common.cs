/*
 * Fixed English error messages for licence and product manifest handling. Each is a whole sentence
 * except errorFeatureId.
 */
namespace OptionManager
{
    /// <summary>
    /// Error messages of RoboticsOption.
    /// </summary>
    internal static class Common
    {
        internal const string errorLicenseFilePath = "The license file path cannot be null or empty.";
        internal const string errorFileNotExists = "The file does not exist.";
        internal const string ExceptionInvalidInput = "The input cannot be null.";
        internal const string ExceptionFilePath = "The product manifest file path cannot be null or empty.";
        internal const string errorDuplicateFound = "The product has already been added.";
        /// <summary>
        /// Ends in a space, so text appended after it reads as one sentence.
        /// </summary>
        internal const string errorFeatureId = "Feature id ";
        internal const string errorNoProductManifest = "No product manifest has been added.";
    }
}
