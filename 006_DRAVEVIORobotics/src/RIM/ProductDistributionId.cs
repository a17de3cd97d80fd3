using System.IO;
using System;
namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// The ProductDistributionId is used when referencing a product distribution. This is used to define the
    /// distribution content when launching a product installation.
    /// </summary>
    public class ProductDistributionId
    {
        /// <summary>
        /// Constructs a ProductDistributionId
        /// </summary>
        /// <param name="distributionName">The name part of the distribution identity</param>
        /// <param name="distributionVersion">The version part of the distribution identity</param>
        /// <param name="location">The physical location of the distribution</param>
        public ProductDistributionId(string distributionName, string distributionVersion, string location)
        {
            // Name and version reject null, empty and whitespace-only text alike.
            if (String.IsNullOrWhiteSpace(distributionName))
            {
                throw new ArgumentNullException("productName");
            }
            if (String.IsNullOrWhiteSpace(distributionVersion))
            {
                throw new ArgumentNullException("productVersion");
            }
			// Location must name an existing directory at construction time; a null or missing
			// path throws here, and the check is not repeated later.
			if (!Directory.Exists(location))
			{
				throw new DirectoryNotFoundException("Provided path not found");
			}
            Name = distributionName;
            Version = distributionVersion;
            Location = location;
        }

        public override string ToString()
        {
            // Example: name "Base" and version "1.0" give "Base_1.0".
            return Name + "_" + Version;
        }

        public string Name { get; private set; }

        public string Version { get; private set; }

        public string Location { get; private set; }
    }
}
