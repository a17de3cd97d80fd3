namespace DRAVEVIO.Robotics.RIM
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Component to view the license details from the license file.
    /// </summary>
    public sealed class LicenseViewer
    {
        /// <summary>
        /// Private constructor: the class is only used through its static method.
        /// </summary>
        private LicenseViewer()
        {
        }

        /// <summary>
        /// Gets the license information from license file.
        /// </summary>
        /// <param name="licenseFilesPath">The File path.</param>
        /// <returns>List of license information.</returns>
        public static IEnumerable<LicenseInformation> GetLicensesInformation(IEnumerable<string> licenseFilesPath)
        {
            // Every path is parsed in order; the first file that fails to load stops the call, and
            // no partial list is returned.
            var licenseInfoList = new List<LicenseInformation>();
            foreach (var filePath in licenseFilesPath)
            {
                var licInfo = new LicenseInformation(filePath);
                licenseInfoList.Add(licInfo);
            }

            return licenseInfoList;
        }
    }
}
