/*
 * Async interface for connecting to a controller, with a port defaulting to 443, reading its
 * system and updating it from a deployment package; events report download completion and
 * progress.
 */
using System;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RIM
{
    public interface IUpdateSystem
    {
        Task<ControllerSystem2> GetControllerInformation();

        Task<bool> UpdateSystem(string deploymentPackagePath, int uid);

        event EventHandler DownloadCompleted;

        event InstallationProgress InstallationProgressStatus;

        Task<bool> ConnectToController(string ipAddress, string userId, string password, int port = 443);
    }
}
