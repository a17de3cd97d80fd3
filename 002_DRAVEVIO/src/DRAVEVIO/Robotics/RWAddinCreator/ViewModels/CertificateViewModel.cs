namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// The publisher and licensing certificates chosen for signing.
    /// </summary>
    public class CertificateViewModel
    {
        /// <summary>
        /// Gets or sets the publisher certificate.
        /// </summary>
        public X509Certificate2 PublisherCertificateObject { get; set; }

        /// <summary>
        /// Gets or sets the licensing certificate.
        /// </summary>
        public X509Certificate2 LicensingCertificateObject { get; set; }
    }
}
