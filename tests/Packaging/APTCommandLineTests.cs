/*
 * Runs the add-in packaging command line end to end. Each test writes a MyAddin.rpkproj project
 * with one payload file into its own temporary folder, calls the non-public static Main through
 * reflection with the console captured, and checks the exit code (0 on success, -1 on failure). A
 * successful run writes a distribution folder named <id>_<version> holding the .rpk zip and the
 * .rmf manifest. Tests then read that manifest, its signatures and what the run saved back into
 * the project. Certificates are self-signed PKCS#12 files made per test, or one added for a while
 * to the current user's store.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Packaging.CommandLine;
using DRAVEVIO.Robotics.RIM;
using DRAVEVIO.Robotics.RWAddinCreator;
using SoldeVex;
using Xunit;
using OM = OptionManager;

namespace Tests.Packaging
{
    /// <summary>
    /// Jobs of the add-in packaging command line, each run through Main.
    /// </summary>
    public class APTCommandLineTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "apt-" + Guid.NewGuid().ToString("N"));
        private readonly string project;
        private readonly string output;

        public APTCommandLineTests()
        {
            // The starting project has id open.myaddin, product manifest version 2.0 and product
            // version 1.0.0.
            project = NewProject("open.myaddin", "2.0", "1.0.0");
            output = Path.Combine(dir, "out");
        }

        public void Dispose()
        {
            // Deleting recursively removes the project, the certificates and every output folder
            // made by the test.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Each call rewrites the same MyAddin.rpkproj and payload, so a later call replaces the
        /// project made in the constructor. The package reference is
        /// &lt;id&gt;_&lt;version&gt;.rpk, e.g. open.myaddin_1.0.0.rpk.
        /// </summary>
        private string NewProject(string id, string manifestVersion, string version)
        {
            Directory.CreateDirectory(Path.Combine(dir, "payload"));
            File.WriteAllText(Path.Combine(dir, "payload", "readme.txt"), "hello");
            string path = Path.Combine(dir, "MyAddin.rpkproj");
            new XDocument(new XElement("RpkProject",
                new XElement("ProductManifest", new XAttribute("ProductManifestVersion", manifestVersion),
                    new XElement("Product", new XAttribute("Identity", id), new XAttribute("Name", "MyAddin"), new XAttribute("Type", "AddIn"),
                        new XAttribute("Version", version), new XAttribute("VersionName", version)),
                    new XElement("Package", new XElement("PackageReference", new XAttribute("Id", id + "_" + version + ".rpk")))),
                new XElement("File", new XAttribute("Path", "payload/readme.txt")))).Save(path);
            return path;
        }

        private static (int Code, string Text) Run(params string[] args)
        {
            // The program keeps its certificates in static fields; each run starts as a new process would.
            foreach (string name in new[] { "pubCert", "licCert" })
            {
                typeof(APTCommandLine).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            // The console is swapped for a StringWriter and restored in finally, so the output of
            // a Main that throws does not leak into later tests.
            TextWriter console = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            try
            {
                var main = typeof(APTCommandLine).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                return ((int)main.Invoke(null, new object[] { args }), text.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// Creates a self-signed 2048-bit RSA certificate with SHA-256, saved as &lt;name&gt;.pfx
        /// under the password pw. The caller chooses the validity window, which lets a test make an
        /// expired certificate.
        /// </summary>
        private string NewCertificate(string name, DateTimeOffset notBefore, DateTimeOffset notAfter)
        {
            using RSA key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            string path = Path.Combine(dir, name + ".pfx");
            File.WriteAllBytes(path, request.CreateSelfSigned(notBefore, notAfter).Export(X509ContentType.Pkcs12, "pw"));
            return path;
        }

        private string ValidCertificate(string name) => NewCertificate(name, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));

        /// <summary>
        /// Returns the root element of open.myaddin.rmf inside the given distribution folder of the
        /// output.
        /// </summary>
        private XElement Manifest(string distribution) => XDocument.Load(Path.Combine(output, distribution, "open.myaddin.rmf")).Root;

        [Fact]
        public void Help_WithoutArgumentsAndWithH_ListsSwitchesWithPlainDashes()
        {
            // Both an empty argument list and -h print the help and return -1.
            foreach (var args in new[] { new string[0], new[] { "-h" } })
            {
                var (code, text) = Run(args);
                Assert.Equal(-1, code);
                Assert.Contains("-timestampurl:http://", text);
                Assert.Contains("-pubcertfile:publishercertificate.pfx", text);
                // U+2013 is the en dash, and the help must show each switch with a plain hyphen.
                Assert.DoesNotContain("\u2013", text);
            }
        }

        [Fact]
        public void OpenAddin_Unsigned_WritesManifestAndPackageWithDigest()
        {
            // -isopenaddin:True lets the build run without any certificate.
            var (code, text) = Run("-projectfilename:" + project, "-isopenaddin:True", "-outputfolder:" + output);

            Assert.Equal(0, code);
            Assert.Contains(Path.Combine(output, "open.myaddin_1.0.0"), text);
            string rpk = Path.Combine(output, "open.myaddin_1.0.0", "open.myaddin_1.0.0.rpk");
            using (ZipArchive archive = ZipFile.OpenRead(rpk))
            {
                // The archive holds exactly the project's File entry, with its forward-slash path.
                Assert.Equal("payload/readme.txt", Assert.Single(archive.Entries).FullName);
            }
            // 005 reads the manifest: product header and the package with its digest.
            var reader = OM.ProductManifestReader.ProductManifestFileReader(Path.Combine(output, "open.myaddin_1.0.0", "open.myaddin.rmf"));
            Assert.Equal(("open.myaddin", "MyAddin", "1.0.0", "1.0.0"), (reader.ProductInfo.Id, reader.ProductInfo.Name, reader.ProductInfo.Version, reader.ProductInfo.VersionName));
            var package = Assert.Single(reader.MediaInfo.MediaContextInfo);
            // The digest in the manifest equals the one computed from the written .rpk.
            Assert.Equal(("open.myaddin_1.0.0.rpk", DSUtility.GetRPKDigest(rpk)), (package.RobotPackageName, package.PackageDigest));
        }

        [Fact]
        public void OpenAddin_WithPublisherCertificate_SignsManifest()
        {
            string cert = ValidCertificate("pub");

            var (code, _) = Run("-projectfilename:" + project, "-isopenaddin:True", "-pubcertfile:" + cert, "-pubcertfilepassword:pw", "-outputfolder:" + output);

            Assert.Equal(0, code);
            // With a -pubcertfile certificate the open add-in's manifest carries an XML signature.
            Assert.NotNull(DSVerifier.GetXMLSignature(Path.Combine(output, "open.myaddin_1.0.0", "open.myaddin.rmf")));
        }

        [Fact]
        public void SignedAddin_SignsWithBothCertificates_FoundBy006_TimestampStopsAtHiddenValue()
        {
            // A manifest whose signer certificate names no namespaces passes 005's validator only
            // for product ids with its fixed prefix.
            File.WriteAllText(project, File.ReadAllText(project).Replace("open.myaddin", "IRC.myaddin"));
            string[] certificates = { "-pubcertfile:" + ValidCertificate("pub"), "-pubcertfilepassword:pw", "-liccertfile:" + ValidCertificate("lic"), "-liccertfilepassword:pw" };

            var (code, _) = Run(new[] { "-projectfilename:" + project, "-outputfolder:" + output }.Concat(certificates).ToArray());
            Assert.Equal(0, code);
            string manifest = Path.Combine(output, "IRC.myaddin_1.0.0", "IRC.myaddin.rmf");
            // The pub and lic certificates each add one signer.
            Assert.Equal(2, DSVerifier.GetXMLSignature(manifest).SignerInfos.Count);
            // The finder reads the output folder and reports the single distribution with the
            // product's name, version and folder.
            var found = Assert.Single(ProductDistributionFinder.GetProductDistribution(output));
            Assert.Equal(("MyAddin", "1.0.0", Path.Combine(output, "IRC.myaddin_1.0.0")), (found.Name, found.Version, found.Location));

            // The manifest is removed so that its absence after the next run shows the run stopped
            // before writing it.
            File.Delete(manifest);
            (code, _) = Run(new[] { "-projectfilename:" + project, "-outputfolder:" + output, "-timestampurl:http://127.0.0.1:9/" }.Concat(certificates).ToArray());
            // The loopback timestamp address gives the run no timestamp, so it fails with -1 and
            // leaves no manifest.
            Assert.Equal(-1, code);
            Assert.False(File.Exists(manifest));
        }

        [Fact]
        public void CertificatesByThumbprint_FromCurrentUserStore()
        {
            // Exportable and PersistKeySet keep the private key usable after the certificate is
            // put into the store.
            var cert = X509CertificateLoader.LoadPkcs12FromFile(ValidCertificate("store"), "pw", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            try
            {
                File.WriteAllText(project, File.ReadAllText(project).Replace("open.myaddin", "my.addin"));

                // The -pubcertthumbprint value is given in lower case and the -liccertthumbprint
                // value in upper case, and both are found.
                var (code, _) = Run("-projectfilename:" + project, "-outputfolder:" + output, "-pubcertthumbprint:" + cert.Thumbprint.ToLowerInvariant(), "-liccertthumbprint:" + cert.Thumbprint);

                Assert.Equal(0, code);
                Assert.Equal(cert.Thumbprint, Utils.GetCertificateFromThumbprint(cert.Thumbprint).Thumbprint);
                Assert.True(File.Exists(Path.Combine(output, "my.addin_1.0.0", "my.addin.rmf")));
            }
            finally
            {
                // The certificate is taken out of the user's store even when an assertion fails.
                store.Remove(cert);
            }
        }

        [Fact]
        public void Version_Semantic_SavesVersionNameAndPackageIdsFromTheName()
        {
            // This is a semantic version with build metadata +4.
            var (code, _) = Run("-projectfilename:" + project, "-isopenaddin:True", "-outputfolder:" + output, "-version:1.2.3+4");

            Assert.Equal(0, code);
            var saved = new ProjectModel(project).ProductManifest;
            Assert.Equal("1.2.3+4", saved.Product.VersionFormatted);
            // VersionName and the package id drop the +4 metadata, while the distribution folder
            // keeps the full 1.2.3+4.
            Assert.Equal("1.2.3", saved.Product.VersionName);
            Assert.Equal("open.myaddin_1.2.3.rpk", saved.Packages[0].PackageReferencies[0].Id);
            Assert.True(File.Exists(Path.Combine(output, "open.myaddin_1.2.3+4", "open.myaddin_1.2.3.rpk")));
            Assert.Equal("1.2.3", (string)Manifest("open.myaddin_1.2.3+4").Attribute("VersionName"));
        }

        [Fact]
        public void Version_OtherManifestVersion_UsesSystemVersion()
        {
            // Replaces the project with manifest version 1.0 and product version 1.0, where
            // -version takes a plain two-part version such as 2.1.
            NewProject("open.myaddin", "1.0", "1.0");

            var (code, _) = Run("-projectfilename:" + project, "-isopenaddin:True", "-outputfolder:" + output, "-version:2.1");

            Assert.Equal(0, code);
            var saved = new ProjectModel(project).ProductManifest;
            Assert.Equal("2.1", saved.Product.VersionFormatted);
            Assert.Equal("open.myaddin_2.1.rpk", saved.Packages[0].PackageReferencies[0].Id);
        }

        [Fact]
        public void AutoIncrement_RaisesPatch_SavedOnlyAfterSuccessfulBuild()
        {
            var (code, _) = Run("-projectfilename:" + project, "-autoincrement", "-outputfolder:" + output);
            // Without -isopenaddin and without certificates the run fails, and the project keeps
            // version 1.0.0, so the increment is not saved.
            Assert.Equal(-1, code);
            Assert.Equal("1.0.0", new ProjectModel(project).ProductManifest.Product.VersionFormatted);

            (code, _) = Run("-projectfilename:" + project, "-isopenaddin:True", "-autoincrement");

            Assert.Equal(0, code);
            var saved = new ProjectModel(project).ProductManifest;
            // The patch part rises from 1.0.0 to 1.0.1, and VersionName and the package id follow
            // it.
            Assert.Equal("1.0.1", saved.Product.VersionFormatted);
            Assert.Equal("1.0.1", saved.Product.VersionName);
            Assert.Equal("open.myaddin_1.0.1.rpk", saved.Packages[0].PackageReferencies[0].Id);
            // Without -outputfolder the distribution goes to the project folder.
            Assert.True(File.Exists(Path.Combine(dir, "open.myaddin_1.0.1", "open.myaddin_1.0.1.rpk")));
        }

        [Fact]
        public void Errors_ReturnMinusOneAndLeaveTheProject()
        {
            string before = File.ReadAllText(project);

            // A missing project file, a version with a stray quote and a version that isn't a
            // number each fail.
            Assert.Equal(-1, Run("-projectfilename:" + Path.Combine(dir, "none.rpkproj"), "-isopenaddin:True").Code);
            Assert.Equal(-1, Run("-projectfilename:" + project, "-isopenaddin:True", "-version:\"1.2.3").Code);
            Assert.Equal(-1, Run("-projectfilename:" + project, "-isopenaddin:True", "-version:abc").Code);
            var (code, text) = Run("-projectfilename:" + project, "-outputfolder:" + output);
            Assert.Equal(-1, code);
            // Without -isopenaddin:True and without certificates, the error text names that
            // switch.
            Assert.Contains("'-isopenaddin:True'", text);

            File.WriteAllText(project, before.Replace("open.myaddin", "my.addin"));
            // With the id changed to my.addin the open add-in run fails, while the thumbprint test
            // built the same id with certificates.
            Assert.Equal(-1, Run("-projectfilename:" + project, "-isopenaddin:True", "-outputfolder:" + output).Code);
            // This certificate's validity ended a day before the run.
            string expired = NewCertificate("old", DateTimeOffset.Now.AddDays(-10), DateTimeOffset.Now.AddDays(-1));
            (code, text) = Run("-projectfilename:" + project, "-outputfolder:" + output, "-pubcertfile:" + expired, "-pubcertfilepassword:pw", "-liccertfile:" + ValidCertificate("lic"), "-liccertfilepassword:pw");
            Assert.Equal(-1, code);
            Assert.Contains("expired", text);
            // After these failures no output folder exists, and the project file still holds the
            // text written before them.
            Assert.False(Directory.Exists(output));
            Assert.Equal(before.Replace("open.myaddin", "my.addin"), File.ReadAllText(project));
        }
    }
}
