namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    /// <summary>
    /// Top of the add-in creator: the opened project.
    /// </summary>
    public class ApplicationViewModel
    {
        /// <summary>
        /// Opens the project file.
        /// </summary>
        /// <param name="projectFilePath">Path of the .rpkproj file.</param>
        public ApplicationViewModel(string projectFilePath)
        {
            ProjectViewModel = new ProjectViewModel(new ProjectModel(projectFilePath));
        }

        /// <summary>
        /// Gets the opened project.
        /// </summary>
        public ProjectViewModel ProjectViewModel { get; }
    }
}
