/*
 * Outcomes of a feature selection check: conflicts, dependencies, exceeded limits, or ok.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public enum SelectionStatus
    {
        FoundConflicts,
        FoundDependencies,
        SelectionOk,
        ExceedLicenseLimit,
        ExceedUsageLimit
    }
}
