namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    using DRAVEVIO.Robotics.Packaging;

    /// <summary>
    /// View of a project's product manifest.
    /// </summary>
    public class ProductManifestViewModel
    {
        /// <summary>
        /// Wraps a manifest.
        /// </summary>
        /// <param name="productManifest">The manifest.</param>
        public ProductManifestViewModel(ProductManifest productManifest)
        {
            ProductDetailsViewModel = new ProductDetailsViewModel(productManifest);
        }

        /// <summary>
        /// Gets the product details.
        /// </summary>
        public ProductDetailsViewModel ProductDetailsViewModel { get; }
    }
}
