namespace DRAVEVIO.Robotics.Packaging
{
    using System.Collections.Generic;

    /// <summary>
    /// In-memory product manifest: the product, its packages, feature categories, features and rules.
    /// </summary>
    public class ProductManifest
    {
        /// <summary>
        /// Gets or sets the manifest format version, e.g. "2.0" for semantic product versions.
        /// </summary>
        public string ProductManifestVersion { get; set; }

        /// <summary>
        /// Gets or sets the product described by the manifest.
        /// </summary>
        public ProductManifestProduct Product { get; set; }

        /// <summary>
        /// Gets or sets the dependency and conflict rules between features.
        /// </summary>
        public ProductManifestRules Rules { get; set; }

        /// <summary>
        /// Gets the feature categories.
        /// </summary>
        public List<ProductManifestCategory> Categories { get; } = new List<ProductManifestCategory>();

        /// <summary>
        /// Gets the features.
        /// </summary>
        public List<ProductManifestFeature> Features { get; } = new List<ProductManifestFeature>();

        /// <summary>
        /// Gets the packages and their package references (the .rpk files).
        /// </summary>
        public List<ProductManifestPackage> Packages { get; } = new List<ProductManifestPackage>();
    }
}
