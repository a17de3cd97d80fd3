/*
 * Declares two feature kinds as enum constants: System and Robot.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public enum FeatureType
    {
        System,
        Robot
    }

}
