using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that represents the result of unsetting a feature.
    /// </summary>
    public class UnSetFeatureResult
    {
        #region Public Properties
        /// <summary>
        /// Gets the reverse dependency features objects.
        /// </summary>
        public ICollection<Feature> ReverseDependencyFeatures { get; internal set; }

        /// <summary>
        /// Construct an instance of UnSetFeatureResult class.
        /// </summary>
        public UnSetFeatureResult()
        {
            // This list starts empty, so a caller can enumerate it at once; Status keeps the enum
            // default until it is assigned.
            ReverseDependencyFeatures = new List<Feature>();
        }
        #endregion
        /// <summary>
        /// The operation status
        /// </summary>
        public UnSetFeatureStatus Status { get; internal set; }
    }
}
