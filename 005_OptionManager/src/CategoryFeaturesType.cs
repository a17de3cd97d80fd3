namespace OptionManager
{
    /// <summary>
    /// Kind of feature ids a category lists.
    /// </summary>
    public enum CategoryFeaturesType
    {
        /// <summary>
        /// The category lists option features.
        /// </summary>
        ContainsOptionIds = 0,
        /// <summary>
        /// The category lists product-id features.
        /// </summary>
        ContainsProductIds = 1
    }
}
