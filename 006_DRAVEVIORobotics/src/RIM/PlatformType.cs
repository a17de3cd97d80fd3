/*
 * Three platform kinds; DiskFromBackup casts them to Platform by numeric value.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public enum PlatformType
    {
        VC,
        RC,
        RCSimulation
    }
}
