namespace DRAVEVIO.Robotics.Packaging
{
    using System;

    /// <summary>
    /// The product part of a manifest: identity, name, type and version.
    /// </summary>
    public class ProductManifestProduct
    {
        /// <summary>
        /// Gets or sets the product identity (product id), e.g. "open.myaddin".
        /// </summary>
        public string Identity { get; set; }

        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the product type.
        /// </summary>
        public ProductManifestProductType Type { get; set; }

        /// <summary>
        /// Gets or sets the version as text; a semantic version for "2.0" manifests.
        /// </summary>
        public string VersionFormatted { get; set; }

        /// <summary>
        /// Gets or sets the version as System.Version; setting it sets VersionFormatted.
        /// Reads null when VersionFormatted is not a System.Version.
        /// </summary>
        public Version Version
        {
            get { return Version.TryParse(VersionFormatted, out Version version) ? version : null; }
            set { VersionFormatted = value?.ToString(); }
        }

        /// <summary>
        /// Gets or sets the version name, the version without build metadata.
        /// </summary>
        public string VersionName { get; set; }
    }
}
