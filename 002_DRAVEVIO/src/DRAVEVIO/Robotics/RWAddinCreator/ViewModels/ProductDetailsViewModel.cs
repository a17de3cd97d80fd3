namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    using DRAVEVIO.Robotics.Packaging;

    /// <summary>
    /// View of the product part of a manifest.
    /// </summary>
    public class ProductDetailsViewModel
    {
        private readonly ProductManifest productManifest;

        /// <summary>
        /// Wraps a manifest.
        /// </summary>
        /// <param name="productManifest">The manifest.</param>
        public ProductDetailsViewModel(ProductManifest productManifest)
        {
            this.productManifest = productManifest;
        }

        /// <summary>
        /// Gets the product id (the product's identity).
        /// </summary>
        public string ProductId
        {
            get { return productManifest.Product.Identity; }
        }
    }
}
