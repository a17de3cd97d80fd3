using SoldeVex;

namespace OptionManager
{
    /// <summary>
    /// Response status.
    /// </summary>
    public enum ResponseStatus
    {
        /// <summary>
        /// No dependency.
        /// </summary>
        NoDP,
        /// <summary>
        /// Dependency, user choice not required.
        /// </summary>
        DPUserChoiceNotRequired,
        /// <summary>
        /// Dependency, user choice required.
        /// </summary>
        DPUserChoiceRequired,
        /// <summary>
        /// Feature conflict.
        /// </summary>
        Conflict,
        /// <summary>
        /// Other selected options still depend on the option; the selection must be recalculated.
        /// </summary>
        Recalculate,
        /// <summary>
        /// Options that came with the option lack a licence.
        /// </summary>
        LicenseNotInstalled
    }
}
