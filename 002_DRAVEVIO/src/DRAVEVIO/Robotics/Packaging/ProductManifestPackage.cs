namespace DRAVEVIO.Robotics.Packaging
{
    using System.Collections.Generic;

    /// <summary>
    /// A package of the product, made of package references (the .rpk files).
    /// </summary>
    public class ProductManifestPackage
    {
        /// <summary>
        /// Gets the package references.
        /// </summary>
        public List<ProductManifestPackageReference> PackageReferencies { get; } = new List<ProductManifestPackageReference>();
    }
}
