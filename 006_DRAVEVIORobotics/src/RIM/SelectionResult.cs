using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that represents the result of a selecting a feature
    /// </summary>
    public class SelectionResult
    {
        /// <summary>
        /// These fields stay internal so the code that builds the result can add to the lists,
        /// while callers only see read-only enumerations.
        /// </summary>
        internal List<Feature> andFeatures;
        internal List<Feature> orFeatures;
        internal List<Feature> conflictFeatures;
        internal SelectionStatus status;

        #region Public Properties
        /// <summary>
        /// Gets the And features.
        /// </summary>
        public IEnumerable<Feature> AndFeatures
        {
            // The backing list is returned as is, so a caller could cast it back to List and
            // change it; treat it as read-only.
            get { return andFeatures; }
        }
        /// <summary>
        /// Gets the Or Features.
        /// </summary>
        public IEnumerable<Feature> OrFeatures
        {
            get { return orFeatures; }
        }
        /// <summary>
        /// Gets the conflict features.
        /// </summary>
        public IEnumerable<Feature> ConflictFeatures
        {
            get { return conflictFeatures; }
        }
        /// <summary>
        /// Construct an instance of SelectionResult class.
        /// </summary>
        public SelectionResult()
        {
            andFeatures = new List<Feature>();
            orFeatures = new List<Feature>();
            conflictFeatures = new List<Feature>();
            // Status starts as SelectionOk, so a result that nobody changes reports success.
            status = SelectionStatus.SelectionOk;
        }
        #endregion
        /// <summary>
        /// Gets the status.
        /// </summary>
        public SelectionStatus Status { get => status; }
    }
}
