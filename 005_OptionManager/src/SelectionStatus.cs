using SoldeVex;

namespace OptionManager
{
    /// <summary>
    /// Selection status.
    /// </summary>
    public enum SelectionStatus
    {
        /// <summary>
        /// Option's features are in conflict.
        /// </summary>
        FoundConflicts,
        /// <summary>
        /// Conditions in option dependency not met.
        /// </summary>
        FoundDependencies,
        /// <summary>
        /// Option can be selected.
        /// </summary>
        SelectionOk,
        /// <summary>
        /// Selection of option exceeds maximum allowed by license.
        /// </summary>
        ExceedLicenseLimit,
        /// <summary>
        /// Selection of option exceeds complete number of selections.
        /// </summary>
        ExceedUsageLimit,
        /// <summary>
        /// Option is not selected (unknown, invalid or not yet chosen).
        /// </summary>
        SelectionFail
    }
}
