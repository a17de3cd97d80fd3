namespace DRAVEVIO.Robotics.Packaging
{
    /// <summary>
    /// Reference to a feature by its id.
    /// </summary>
    public class ProductManifestFeatureReference
    {
        /// <summary>
        /// Initializes a new reference.
        /// </summary>
        /// <param name="featureId">Id of the referenced feature.</param>
        public ProductManifestFeatureReference(string featureId)
        {
            FeatureId = featureId;
        }

        /// <summary>
        /// Gets the id of the referenced feature.
        /// </summary>
        public string FeatureId { get; }
    }
}
