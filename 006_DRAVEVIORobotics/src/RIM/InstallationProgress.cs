/*
 * Delegate for installation progress events; each handler returns a Progress value.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public delegate Progress InstallationProgress(object Sender, InstallProgress progress);
}
