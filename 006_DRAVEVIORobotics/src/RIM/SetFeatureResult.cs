using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that represents the result of a invoking SetFeature method of System Configuration class.
    /// </summary>
    public class SetFeatureResult
    {
        #region Public Properties
        /// <summary>
        /// Gets the dependency selections.
        /// </summary>
        public ICollection<DependencySelection> DependencySelections { get; internal set; }
        /// <summary>
        /// Gets the conflict features.
        /// </summary>
        public ICollection<Feature> ConflictFeatures { get; internal set; }

        /// <summary>
        /// Construct an instance of SetFeatureResult class.
        /// </summary>
        public SetFeatureResult()
        {
            // Both collections start empty rather than null; Status keeps the enum default until
            // the operation sets it.
            DependencySelections = new List<DependencySelection>();
            ConflictFeatures = new List<Feature>();
        }
        #endregion
        /// <summary>
        /// The operation status
        /// </summary>
        public SelectionStatus Status { get; internal set; }
    }
}
