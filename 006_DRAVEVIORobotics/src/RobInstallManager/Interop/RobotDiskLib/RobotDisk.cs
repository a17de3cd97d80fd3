namespace DRAVEVIO.Robotics.RobInstallManager.Interop.RobotDiskLib
{
    /// <summary>
    /// COM interface of the robot disk library (class 2A2A642B-BA82-4E32-B978-47264861E623), which
    /// puts files and packages on a robot disk and writes it. Paths on the disk use backslashes.
    /// </summary>
    public interface RobotDisk
    {
        bool DiskPresent();

        bool DiskIsRO();

        void ResetContent();

        bool AddRpk(string rpkSrcPath, string product);

        void AddSingleFile(string srcPath, string diskPath);

        void AddSingleStringFile(string diskPath, string content);

        /// <summary>
        /// Adds a file that stays read-only on the disk.
        /// </summary>
        bool AddROFile(string srcPath, string diskPath);

        RetVal WriteDisk(string platform, string systemName);

        void Kill();

        int GetPercentage();

        /// <summary>
        /// Writes to the named remote disk instead of a local one.
        /// </summary>
        void SetRemoteDisk(string remoteDisk);

        /// <summary>
        /// Writes the content to the named image instead of a disk.
        /// </summary>
        bool Backup(string imageName);
    }
}
