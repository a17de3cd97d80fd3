namespace DRAVEVIO.Robotics.Packaging
{
    /// <summary>
    /// One key/value pair of feature data.
    /// </summary>
    public class ProductManifestFeatureKeyValue
    {
        /// <summary>
        /// Initializes a new pair.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public ProductManifestFeatureKeyValue(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; }
    }
}
