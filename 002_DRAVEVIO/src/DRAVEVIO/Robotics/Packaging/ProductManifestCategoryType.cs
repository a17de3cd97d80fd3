namespace DRAVEVIO.Robotics.Packaging
{
    /// <summary>
    /// Selection rule of a feature category.
    /// </summary>
    public enum ProductManifestCategoryType
    {
        /// <summary>
        /// At most one group of the category is selected.
        /// </summary>
        ExactlyOneGroupOrNone
    }
}
