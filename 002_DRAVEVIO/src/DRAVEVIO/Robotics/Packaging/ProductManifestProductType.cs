namespace DRAVEVIO.Robotics.Packaging
{
    /// <summary>
    /// Kind of product a manifest describes.
    /// </summary>
    public enum ProductManifestProductType
    {
        /// <summary>
        /// An add-in product.
        /// </summary>
        AddIn,

        /// <summary>
        /// A virtual product that only carries features (e.g. converted from a relkey file).
        /// </summary>
        Virtual
    }
}
