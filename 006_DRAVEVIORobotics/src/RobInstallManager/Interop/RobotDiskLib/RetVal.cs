namespace DRAVEVIO.Robotics.RobInstallManager.Interop.RobotDiskLib
{
    /// <summary>
    /// robotdisk.dll return values
    /// </summary>
    public enum RetVal
    {
        ISOK,
        READ_ERROR,
        WRITE_ERROR,
        GENERAL_ERROR
    }
}
