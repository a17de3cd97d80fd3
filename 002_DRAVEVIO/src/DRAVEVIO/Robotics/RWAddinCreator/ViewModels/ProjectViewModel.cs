namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    using System.IO;

    /// <summary>
    /// An opened project: its model, folder, certificates and manifest details.
    /// </summary>
    public class ProjectViewModel
    {
        /// <summary>
        /// Wraps a loaded project.
        /// </summary>
        /// <param name="projectModel">The project.</param>
        public ProjectViewModel(ProjectModel projectModel)
        {
            ProjectModel = projectModel;
            ProjectFolder = Path.GetDirectoryName(Path.GetFullPath(projectModel.ProjectFilePath));
            CertificateViewModel = new CertificateViewModel();
            ProductManifestViewModel = new ProductManifestViewModel(projectModel.ProductManifest);
        }

        /// <summary>
        /// Gets the project model.
        /// </summary>
        public ProjectModel ProjectModel { get; }

        /// <summary>
        /// Gets the folder of the project file.
        /// </summary>
        public string ProjectFolder { get; }

        /// <summary>
        /// Gets the signing certificates chosen for the build.
        /// </summary>
        public CertificateViewModel CertificateViewModel { get; }

        /// <summary>
        /// Gets the manifest details.
        /// </summary>
        public ProductManifestViewModel ProductManifestViewModel { get; }
    }
}
