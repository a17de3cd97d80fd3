namespace DRAVEVIO.Robotics.Packaging
{
    using System.Collections.Generic;

    /// <summary>
    /// A named category of feature groups.
    /// </summary>
    public class ProductManifestCategory
    {
        /// <summary>
        /// Initializes a new category.
        /// </summary>
        /// <param name="name">Category name.</param>
        /// <param name="type">Selection rule of the category.</param>
        public ProductManifestCategory(string name, ProductManifestCategoryType type)
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Gets the category name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the selection rule.
        /// </summary>
        public ProductManifestCategoryType Type { get; }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        public List<ProductManifestGroup> Groups { get; } = new List<ProductManifestGroup>();
    }
}
