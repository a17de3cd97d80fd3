using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that represents feature category.
    /// </summary>
    public class CategoryInformation
    {
        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        public string CategoryName { get; internal set; }
        /// <summary>
        /// Gets the category features type.
        /// </summary>
        public FeatureType CategoryFeaturesType { get; internal set; }
        /// <summary>
        /// Gets the groups.
        /// </summary>
        public ICollection<GroupInformation> Groups { get; internal set; }
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns null when CategoryName has not been set.
            return this.CategoryName;
        }
    }
}
