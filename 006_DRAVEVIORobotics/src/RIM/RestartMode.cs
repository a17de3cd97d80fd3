/*
 * Restart kinds returned by IController system operations, including NotRequired.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public enum RestartMode
    {
        Restart,
        XStart,
        IStart,
        NotRequired
    }
}
