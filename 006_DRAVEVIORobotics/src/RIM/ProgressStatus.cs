/*
 * Steps an installation can report, from NoStatus to Completed, covering license, product,
 * settings and boot server stages.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public enum ProgressStatus
    {
        NoStatus,
        InstallingLicense,
        UnInstallingLicense,
        InstallingProduct,
        UnInstallingProduct,
        UpdatingSettings,
        BootServerUpgradationRequired,
        UpgradingBootServer,
        CreatingSystemInfrastructure,
        Completed,
    }
}
