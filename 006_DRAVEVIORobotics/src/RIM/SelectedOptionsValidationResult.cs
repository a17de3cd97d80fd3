using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that represents the result of selected option validation.
    /// </summary>
    public class SelectedOptionsValidationResult
    {
        #region Public Properties

        /// <summary>
        /// The lists are filled by internal code; the public properties expose them only as
        /// enumerations.
        /// </summary>
        internal List<Feature> missingDependencyFeatures;
        internal List<Feature> conflictFeaturesSelected;
        internal List<Feature> corruptedFeatures;
        /// <summary>
        /// Gets the collection of features with missing dependencies.
        /// </summary>
        public IEnumerable<Feature> MissingDependencyFeatures
        {
            get { return missingDependencyFeatures; }
        }
        /// <summary>
        /// Gets the collection of conflict feature.
        /// </summary>
        public IEnumerable<Feature> ConflictFeaturesSelected
        {
            get { return conflictFeaturesSelected; }
        }
        /// <summary>
        /// Gets a collection of invalid feature like features with licenses for features not available in the software installation
        /// </summary>
        public IEnumerable<Feature> CorruptedFeatures
        {
            // A feature is listed here when its data does not match the installation, for example
            // a license for a feature that is not available.
            get { return corruptedFeatures; }
        }
        /// <summary>
        /// Construct an instance of SelectedOptionsValidationResult class.
        /// </summary>
        public SelectedOptionsValidationResult()
        {
            // All three lists start empty, so a validation that finds nothing gives empty lists,
            // not null.
            missingDependencyFeatures = new List<Feature>();
            conflictFeaturesSelected = new List<Feature>();
            corruptedFeatures = new List<Feature>();
        }
        #endregion
    }
}
