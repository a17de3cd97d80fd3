using System;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// The ProductId is used when referencing a product. This is used to specify which
    /// product to launch when installing a product.
    /// </summary>
    public class ProductId
    {
        /// <summary>
        /// Constructs a ProductId with product name and product version specified
        /// </summary>
        /// <param name="productName">The name part of the product identity</param>
        /// <param name="productVersion">The version part of the product identity</param>
        public ProductId(string productName, string productVersion) : this(productName)
        {
            // The name-only constructor runs first, so an invalid name throws before the version
            // is checked.
            if (String.IsNullOrWhiteSpace(productVersion))
            {
                throw new ArgumentNullException("productVersion");
            }
            Version = productVersion;
        }

        /// <summary>
        /// Constructs a ProductId with product specified
        /// </summary>
        /// <param name="productName">The name part of the product identity</param>
        public ProductId(string productName)
        {
            // Whitespace-only names are rejected as well as null or empty ones.
            if (String.IsNullOrWhiteSpace(productName))
            {
                throw new ArgumentNullException("productName");
            }

            Name = productName;
        }

        public override string ToString()
        {
            // After the name-only constructor Version stays null and prints as empty text, so name
            // "Base" gives "Base_".
            return Name + "_" + Version;
        }

        /// <summary>
        /// Product Name (i.e. Basic RobotWare From Source
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Product version in [Major].[Minor].[Build].[Revision] format
        /// </summary>
        public string Version { get; private set; }
    }
}
