/*
 * Pairs a Status value with the file or folder path it concerns; code outside the assembly cannot
 * change either.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public class SystemStatus
    {
        public Status StatusError { get; internal set; }
        public string FileorFolderPath { get; internal set; }
        public SystemStatus(Status statusError, string fileorFolderPath)
        {
            this.StatusError = statusError;
            this.FileorFolderPath = fileorFolderPath;
        }
    }
}
