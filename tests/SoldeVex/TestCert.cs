/*
 * Supplies certificates that can both sign and be exported again, plus a new empty directory on
 * each call so that tests do not share files.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Tests.SoldeVex
{
    /// <summary>Self-signed RSA test certificates and per-test temp folders.</summary>
    internal static class TestCert
    {
        public static X509Certificate2 Make(string name, Action<CertificateRequest> extend = null)
        {
            using RSA rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The extend callback can add extensions before the certificate is signed.
            extend?.Invoke(request);
            using X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // The round trip through PFX with Exportable gives a key that outlives the disposed
            // rsa and can be exported again, as the signing tool test does.
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx, "pw"), "pw", X509KeyStorageFlags.Exportable);
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
