using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that contains complete information of an feature.
    /// </summary>
    public class FeatureInformation
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is requires license.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is requires license; otherwise, <c>false</c>.
        /// </value>
        public bool IsRequiresLicense { get; internal set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is internal.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is internal; otherwise, <c>false</c>.
        /// </value>
        public bool IsInternal { get; internal set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is selection locked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is selection locked; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelectionLocked { get; internal set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is default selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is default selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefaultSelected { get; internal set; }
        /// <summary>
        /// Gets or sets the minimum usage.
        /// </summary>
        /// <value>
        /// The minimum usage.
        /// </value>
        public int MinimumUsage { get; internal set; }
        /// <summary>
        /// Gets or sets the maximum usage.
        /// </summary>
        /// <value>
        /// The maximum usage.
        /// </value>
        public int MaximumUsage { get; internal set; }
        /// <summary>
        /// Gets or sets the classification.
        /// </summary>
        /// <value>
        /// The classification.
        /// </value>
        public FeatureType Classification { get; internal set; }
        /// <summary>
        /// Internal code fills this list; FeatureKeyValueData exposes it only as an enumeration.
        /// </summary>
        internal ICollection<FeatureData> featureData = new List<FeatureData>();

        #region Public Properties
        /// <summary>
        /// Gets the FeatureId.
        /// </summary>
        public string Id { get; internal set; }
        /// <summary>
        /// Gets the feature display name.
        /// </summary>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the feature key value data.
        /// </summary>
        public IEnumerable<FeatureData> FeatureKeyValueData
        {
            get
            {
                return featureData;
            }
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Falls back to the id when there is no display name, so the text is never blank
            // unless both are empty.
            return string.IsNullOrEmpty(this.DisplayName) ? this.Id : this.DisplayName;
        }
}
}
