using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that represents feature group
    /// </summary>
    public class GroupInformation
    {
        /// <summary>
        /// Gets the name of the group.
        /// </summary>
        public string GroupName { get; internal set; }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        public ICollection<GroupInformation> Groups { get; internal set; }

        /// <summary>
        /// Gets the features.
        /// </summary>
        public ICollection<GroupFeatureInformation> Features { get; internal set; }
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Groups can nest through the Groups property, so walking them needs recursion. Groups
            // and Features can be null if they were never assigned.
            return this.GroupName;
        }
    }
}
