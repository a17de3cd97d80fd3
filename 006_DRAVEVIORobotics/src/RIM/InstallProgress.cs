namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Passed to InstallationProgress handlers: whether the installation is in progress or ready.
    /// </summary>
    public class InstallProgress
    {
        public Progress Progress { get; set; }
    }
}
