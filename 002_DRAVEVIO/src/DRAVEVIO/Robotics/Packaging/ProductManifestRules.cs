namespace DRAVEVIO.Robotics.Packaging
{
    using System.Collections.Generic;

    /// <summary>
    /// Dependencies and conflicts between features.
    /// </summary>
    public class ProductManifestRules
    {
        /// <summary>
        /// Gets the dependencies.
        /// </summary>
        public List<ProductManifestDependency> Dependencies { get; } = new List<ProductManifestDependency>();

        /// <summary>
        /// Gets the conflicts.
        /// </summary>
        public List<ProductManifestConflict> Conflicts { get; } = new List<ProductManifestConflict>();
    }
}
