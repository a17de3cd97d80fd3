using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that represents the result of a invoking SelectFeature method of System Configuration class.
    /// </summary>
    public class SelectResult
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
        /// Construct an instance of SelectResult class.
        /// </summary>
        public SelectResult()
        {
            // Both collections start empty rather than null, so callers can enumerate them without
            // a null check even when nothing was added.
            DependencySelections = new List<DependencySelection>();
            // Status is left at the enum's default value until the code that builds the result
            // sets it.
            ConflictFeatures = new List<Feature>();
        }
        #endregion
        /// <summary>
        /// The operation status
        /// </summary>
        public SelectionStatus Status { get; internal set; }
    }

}
