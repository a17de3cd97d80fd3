namespace DRAVEVIO.Robotics.Packaging
{
    using System.Collections.Generic;

    /// <summary>
    /// A group of feature references shown under one display name.
    /// </summary>
    public class ProductManifestGroup
    {
        /// <summary>
        /// Initializes a new group.
        /// </summary>
        /// <param name="displayName">Display name of the group.</param>
        public ProductManifestGroup(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the referenced features, each with its own sub groups.
        /// </summary>
        public List<ProductManifestFeatureReferenceWithSubGroup> Features { get; } = new List<ProductManifestFeatureReferenceWithSubGroup>();
    }
}
