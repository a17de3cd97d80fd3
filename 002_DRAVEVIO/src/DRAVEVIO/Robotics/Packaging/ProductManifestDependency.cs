namespace DRAVEVIO.Robotics.Packaging
{
    using System.Collections.Generic;

    /// <summary>
    /// A feature that needs all of some features, or any one of others.
    /// </summary>
    public class ProductManifestDependency
    {
        /// <summary>
        /// Initializes a new dependency.
        /// </summary>
        /// <param name="featureId">Id of the dependent feature.</param>
        public ProductManifestDependency(string featureId)
        {
            FeatureId = featureId;
        }

        /// <summary>
        /// Gets the id of the dependent feature.
        /// </summary>
        public string FeatureId { get; }

        /// <summary>
        /// Gets the features that are all required.
        /// </summary>
        public List<ProductManifestFeatureReference> AllFeaturesReferencies { get; } = new List<ProductManifestFeatureReference>();

        /// <summary>
        /// Gets the features of which any one is required.
        /// </summary>
        public List<ProductManifestFeatureReference> AnyFeaturesReferencies { get; } = new List<ProductManifestFeatureReference>();
    }
}
