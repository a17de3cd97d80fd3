/*
 * Manages systems on one controller: list, query, validate, create, modify, rename, activate and
 * delete them, and upgrade the boot server. Create, modify, rename, activate and upgrade calls
 * return a RestartMode, while delete returns nothing. Product path, controller id and platform
 * type are settable properties. Progress for a named system is read with GetSystemProgress.
 */
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    public interface IController
    {
        string ProductPath { get; set; }
        ControllerId ControllerId { get; set; }
        PlatformType ControllerPlatformType { get; set; }
        void RestartController(RestartMode restartMode);
        bool HasLoggedInUserInstallationGrants();
        RestartMode ActivateSystem(string name);
        RestartMode RenameSystem(string newName, string oldName);
        string GetActiveSystem();
        IEnumerable<string> GetSystemNames();
        IEnumerable<SystemStatus> ValidateControllerSystem(string sysName);
        ControllerSystem GetSystemInformation(string name);
        RestartMode CreateSystem(ControllerSystem cSys);
        void DeleteSystem(ControllerSystem cSys);
        RestartMode ModifySystem(ControllerSystem cSys);
        RestartMode ModifySystemAfterBSUpgrade(ControllerSystem cSys);
        RestartMode UpgradeBootServer(ControllerSystem cSys);
        ProgressInformation GetSystemProgress(string name);
        void CleanUpResources();
    }
}
