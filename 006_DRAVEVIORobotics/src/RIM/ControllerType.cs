/*
 * Declares two controller kinds, VC and RC, as enum constants.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public enum ControllerType
    {
        VC,
        RC
    }

}
