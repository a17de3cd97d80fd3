namespace DRAVEVIO.Robotics.Packaging
{
    using System.Collections.Generic;

    /// <summary>
    /// Feature reference inside a group that may open sub groups of its own.
    /// </summary>
    public class ProductManifestFeatureReferenceWithSubGroup : ProductManifestFeatureReference
    {
        /// <summary>
        /// Initializes a new reference.
        /// </summary>
        /// <param name="featureId">Id of the referenced feature.</param>
        public ProductManifestFeatureReferenceWithSubGroup(string featureId) : base(featureId)
        {
        }

        /// <summary>
        /// Gets the sub groups.
        /// </summary>
        public List<ProductManifestGroup> Groups { get; } = new List<ProductManifestGroup>();
    }
}
