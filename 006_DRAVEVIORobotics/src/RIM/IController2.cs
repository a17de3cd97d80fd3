
/*
 * Extends IController with ControllerSystem2 overloads of the system operations, plus
 * GetSystemInformation2 and ActivateSystem2.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public interface IController2 : IController
    {
        ControllerSystem2 GetSystemInformation2(string name);
        RestartMode CreateSystem(ControllerSystem2 cSys);
        void DeleteSystem(ControllerSystem2 cSys);
        RestartMode ModifySystem(ControllerSystem2 cSys);
        RestartMode ModifySystemAfterBSUpgrade(ControllerSystem2 cSys);
        RestartMode UpgradeBootServer(ControllerSystem2 cSys);
        RestartMode ActivateSystem2(string name);
    }
}
