/*
 * Two-state progress value, returned by InstallationProgress handlers.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public enum Progress { InProgress, Ready };
}
