namespace DRAVEVIO.Robotics.Packaging
{
    /// <summary>
    /// Reference to one package file (.rpk) by its file name.
    /// </summary>
    public class ProductManifestPackageReference
    {
        /// <summary>
        /// Gets or sets the package file name, e.g. "open.myaddin_1.0.0.rpk".
        /// </summary>
        public string Id { get; set; }
    }
}
