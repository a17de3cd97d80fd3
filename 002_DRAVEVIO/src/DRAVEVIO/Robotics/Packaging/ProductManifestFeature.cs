namespace DRAVEVIO.Robotics.Packaging
{
    using System.Collections.Generic;

    /// <summary>
    /// A feature of the product with its selection flags and key/value data.
    /// </summary>
    public class ProductManifestFeature
    {
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the feature id.
        /// </summary>
        public string Identity { get; set; }

        /// <summary>
        /// Gets or sets whether the feature needs a licence.
        /// </summary>
        public bool RequiresLicense { get; set; }

        /// <summary>
        /// Gets or sets whether the feature is selected by default.
        /// </summary>
        public bool IsDefaultSelected { get; set; }

        /// <summary>
        /// Gets or sets whether the selection cannot be changed.
        /// </summary>
        public bool IsSelectionLocked { get; set; }

        /// <summary>
        /// Gets the key/value data.
        /// </summary>
        public List<ProductManifestFeatureKeyValue> FeatureData { get; } = new List<ProductManifestFeatureKeyValue>();
    }
}
