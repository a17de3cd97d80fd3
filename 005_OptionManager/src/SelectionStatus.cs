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
        Conflict,
        /// <summary>
        /// Conditions in option dependency not met.
        /// </summary>
        Dependency,
        /// <summary>
        /// Option can be selected.
        /// </summary>
        Ok,
        /// <summary>
        /// Selection of option exceeds maximum allowed by license.
        /// </summary>
        ExceedLicenseLimit,
        /// <summary>
        /// Selection of option exceeds complete number of selections.
        /// </summary>
        ExceedUsageLimit
    }
}
