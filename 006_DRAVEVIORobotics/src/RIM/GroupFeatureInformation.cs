using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that represents feature selection Information for a group.
    /// </summary>
    public class GroupFeatureInformation
    {
        /// <summary>
        /// Gets the feature.
        /// </summary>
        public string Feature { get; internal set; }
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
            // Feature holds only a feature id string, not a Feature object, so it carries no robot
            // number.
            return this.Feature;
        }
    }
}
