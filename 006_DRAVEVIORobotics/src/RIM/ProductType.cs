/*
 * Declares five product kinds as enum constants, from RobotWare to RobotOS.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public enum ProductType
    {
        RobotWare,
        BootServer,
        AddIn,
        RobotWareInstaller,
        RobotOS
    }
}
