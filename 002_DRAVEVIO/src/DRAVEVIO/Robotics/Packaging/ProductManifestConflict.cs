namespace DRAVEVIO.Robotics.Packaging
{
    using System.Collections.Generic;

    /// <summary>
    /// A set of features of which only one may be selected.
    /// </summary>
    public class ProductManifestConflict
    {
        /// <summary>
        /// Gets the conflicting features.
        /// </summary>
        public List<ProductManifestFeatureReference> FeaturesReferencies { get; } = new List<ProductManifestFeatureReference>();
    }
}
