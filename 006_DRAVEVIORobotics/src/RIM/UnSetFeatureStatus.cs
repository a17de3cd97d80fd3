/*
 * Two outcomes of unsetting a feature: reverse dependencies found, or ok.
 */
using System.Security;

namespace DRAVEVIO.Robotics.RIM
{
    public enum UnSetFeatureStatus
    {
        FoundReverseDependencies,
        UnSetFeatureOk
    }
}
