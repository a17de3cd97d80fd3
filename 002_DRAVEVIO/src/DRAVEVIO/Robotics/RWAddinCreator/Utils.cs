namespace DRAVEVIO.Robotics.RWAddinCreator
{
    using System;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using SoldeVex;

    /// <summary>
    /// Helpers of the add-in creator.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Finds a signing certificate (private key, valid now) by thumbprint in the current
        /// user's personal store.
        /// </summary>
        /// <param name="thumbprint">Certificate thumbprint (hex, any letter case).</param>
        /// <returns>The certificate, or null when the store has none with that thumbprint.</returns>
        public static X509Certificate2 GetCertificateFromThumbprint(string thumbprint)
        {
            return DSUtility.GetSigningCertificatesFromStore().FirstOrDefault(cert => string.Equals(cert.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase));
        }
    }
}
