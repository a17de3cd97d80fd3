/*
 * Runs one example per library area, chosen by the first command-line argument, and prints what
 * the library returns. Main dispatches on that argument and passes the remaining arguments in
 * fixed positions. Main catches every exception and prints it as one line, and the exit code tells
 * the outcomes apart: 0 for success, 1 for an unknown or missing command, 2 for a failure. The
 * disk, vc and controller examples share helpers. DiskStatus signals when the disk work is idle,
 * System assembles a ControllerSystem2 from a distributions folder and a licence, and Print shows
 * the products and licences of a named system.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using DRAVEVIO.Robotics.RIM.DiskAccess;

namespace Examples
{
    /// <summary>
    /// One short example per library part: each calls the library as a caller does and prints what
    /// comes back. The first argument names the example; README "Examples" lists the commands.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                // With no arguments FirstOrDefault gives null, which falls to the default branch
                // and prints the usage line.
                switch (args.FirstOrDefault())
                {
                    // Arguments are positional, and a missing one throws IndexOutOfRangeException,
                    // which ends in the catch with exit code 2.
                    case "sign": Sign(args[1], Certificate(args, 2)); break;
                    // The certificate password sits at index 3 and products start at index 4. For
                    // "license out.lic c.pfx pw A B" the products are A and B. If the password is
                    // left out, the first product name is read as the password.
                    case "license": License(args[1], Certificate(args, 2), args.Skip(4)); break;
                    case "manifest": Manifest(args[1], args[2]); break;
                    case "relkey": Relkey(args[1]); break;
                    case "distributions": Distributions(args[1]); break;
                    // A non-numeric port or uid throws FormatException from int.Parse, which the
                    // catch reports with exit code 2.
                    case "update": Update(args[1], int.Parse(args[2]), args[3], args[4], int.Parse(args[5])); break;
                    case "disk": Disk(args[1], args.Skip(2).ToArray()); break;
                    case "vc": VirtualController(System(args[1], args[2], args[3]), args[4], args[5]); break;
                    case "controller": Controller(System(args[1], args[2], args[3])); break;
                    default: Console.WriteLine("examples: sign | license | manifest | relkey | distributions | update | disk | vc | controller (see README \"Examples\")"); return 1;
                }
                return 0;
            }
            catch (Exception e)
            {
                // The examples block on .Result, which wraps failures in AggregateException.
                // GetBaseException unwraps it to the innermost exception so the printed type and
                // message are the real cause.
                if (e is AggregateException) e = e.GetBaseException();
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
                return 2;
            }
        }

        /// <summary>
        /// The password argument is optional: when args has no element after the certificate path,
        /// null is passed.
        /// </summary>
        private static X509Certificate2 Certificate(string[] args, int i) =>
            X509CertificateLoader.LoadPkcs12FromFile(args[i], args.Length > i + 1 ? args[i + 1] : null);

        /// <summary>003: signs an XML file in place, then verifies it.</summary>
        private static void Sign(string file, X509Certificate2 certificate)
        {
            var doc = new XmlDocument();
            // Once loaded, the document is passed to SignXML together with the file path.
            // Verification and GetXMLSignature then read the file from disk, so they see what the
            // signing step left there.
            doc.Load(file);
            SoldeVex.DSCreator.SignXML(doc, file, certificate, null, null, SoldeVex.FileType.Pub);
            SoldeVex.DSVerifier.VerifyXMLSignature(file);
            foreach (var signer in SoldeVex.DSVerifier.GetXMLSignature(file).SignerInfos)
            {
                Console.WriteLine("signed and verified: " + file + ", signer " + signer.Certificate.Subject);
            }
        }

        /// <summary>004: writes a licence with one feature for each product named, then reads it back.</summary>
        private static void License(string file, X509Certificate2 certificate, IEnumerable<string> products)
        {
            const string ns = "http://licensing.vendor.example/Products/";
            var info = new LicenseManager.LicenseInformation { Issuer = "Example", SiteId = "Site1", SerialNumber = "12-3456", CreationDate = DateTime.Today.ToString("yyyy-MM-dd") };
            // Each product gets ProductId ns+name and one feature with Id
            // ns+"ALL/"+name+"/Feature1". For product A, the listing printed after reading back
            // shows that feature id under A.
            foreach (string name in products)
            {
                var product = new LicenseManager.ProductLicense { ProductName = name, ProductVersion = "1.0", ProductId = ns + name };
                product.Features.Add(new LicenseManager.ProductLicenseFeatureInfo(ns + "ALL/" + name + "/Feature1", "Feature 1"));
                info.Products.Add(product);
            }
            LicenseManager.LicenseWriter.WriteLicense(file, LicenseManager.LicenseFileCreationType.Plain, info, certificate);

            // Reading the file back and printing what was read shows what the written licence file
            // contains.
            LicenseManager.LicenseInformation read = LicenseManager.LicenseReader.ReadLicense(file);
            Console.WriteLine("licence " + file + ": issuer " + read.Issuer + ", serial " + read.SerialNumber + ", type " + read.LicenseFileType + ", guid " + read.Guid);
            foreach (var p in read.Products)
            {
                Console.WriteLine("  product " + p.ProductName + " " + p.ProductVersion + ": " + string.Join(", ", p.Features.Select(f => f.Id)));
            }
        }

        /// <summary>005: reads a manifest, then writes controller.rsf and system.xml for all its features.</summary>
        private static void Manifest(string rmf, string outFolder)
        {
            var reader = OptionManager.ProductManifestReader.ProductManifestFileReader(rmf);
            var product = reader.ProductInfo;
            Console.WriteLine("product " + product.Id + ": " + product.Name + " " + product.Version + ", type " + product.ProductType + ", features " + reader.FeaturesInfo.Count());
            foreach (var dependency in product.ProductDependencyInfo)
            {
                Console.WriteLine("  needs " + dependency.Name + " " + dependency.MinVersion + ".." + dependency.MaxVersion);
            }
            // Prints the robot package name of each media entry in the manifest.
            Console.WriteLine("  packages: " + string.Join(", ", reader.MediaInfo.MediaContextInfo.Select(m => m.RobotPackageName)));

            var option = new OptionManager.RoboticsOption();
            option.AddProduct(rmf);
            // Every feature of the manifest is selected for both generated files.
            var features = reader.FeaturesInfo.Select(f => new OptionManager.Feature(f.Id, 0)).ToList();
            var id = new OptionManager.ProductId(product.Name, product.Version, product.Id);
            Directory.CreateDirectory(outFolder);
            // The settings file and the system file go through Write separately, so a failure of
            // one is reported and the other is still attempted.
            Write(Path.Combine(outFolder, "controller.rsf"), path =>
                OptionManager.FileGenerator.GenerateSettingsFile(new OptionManager.SettingsFileInputData(path, features, new List<OptionManager.ProductId> { id }, option)));
            Write(Path.Combine(outFolder, "system.xml"), path => OptionManager.FileGenerator.GenerateSystemFile(new List<OptionManager.SystemFileProductInfo>
            {
                new OptionManager.SystemFileProductInfo(new OptionManager.SystemProductInfo { ProductInstallationPath = Path.GetDirectoryName(Path.GetFullPath(rmf)), ProductIdentity = id }, features)
                { SystemFilePath = path, SystemName = "System1", LicenseSerialNumber = "12-3456", ProductType = product.ProductType, RoboticsOptionObject = option },
            }));
        }

        /// <summary>
        /// Write catches only ArgumentException and reports it as "not written". Any other
        /// exception propagates to Main and ends the run.
        /// </summary>
        private static void Write(string path, Action<string> generate)
        {
            try
            {
                generate(path);
                Console.WriteLine("written " + path);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(Path.GetFileName(path) + " not written: " + e.Message);
            }
        }

        /// <summary>001: converts a relkey file (its .dat files beside it) to a product manifest.</summary>
        private static void Relkey(string file)
        {
            // GetFullPath comes before GetDirectoryName because for a bare name such as "a.relkey"
            // GetDirectoryName returns an empty string instead of the current folder where the
            // .dat files lie.
            var manifest = new AddOptConverterLib.RelkeyConverter(AddOptConverterLib.Relkey.ReadFrom(file), Path.GetDirectoryName(Path.GetFullPath(file))).Convert();
            Console.WriteLine("product " + manifest.Product.Name);
            foreach (var feature in manifest.Features)
            {
                Console.WriteLine("  " + feature.Identity + " \"" + feature.DisplayName + "\" licence " + feature.RequiresLicense + ", default " + feature.IsDefaultSelected +
                    string.Concat(feature.FeatureData.Select(d => ", " + d.Key + "=" + d.Value)));
            }
        }

        /// <summary>006: lists the product distributions found under a folder.</summary>
        private static void Distributions(string folder)
        {
            foreach (var distribution in DRAVEVIO.Robotics.RIM.ProductDistributionFinder.GetProductDistribution(folder))
            {
                Console.WriteLine(distribution.Name + " " + distribution.Version + " at " + distribution.Location);
            }
        }

        /// <summary>006: updates the controller behind the web service on 127.0.0.1 with a package folder.</summary>
        private static void Update(string package, int port, string user, string password, int uid)
        {
            // Every later call on the updater is blocked on with .Result, so the steps run
            // strictly in order.
            var updater = new DRAVEVIO.Robotics.RIM.UpdateControllerSystem();
            Console.WriteLine("connected: " + updater.ConnectToController("127.0.0.1", user, password, port).Result);
            var done = new ManualResetEventSlim();
            // The handler is attached before UpdateSystem so that a completion raised during that
            // call still sets the event.
            updater.DownloadCompleted += (sender, e) => done.Set();
            Console.WriteLine("update started: " + updater.UpdateSystem(package, uid).Result);
            // Wait returns false after 60 seconds without completion, and "update completed:
            // False" is printed. The controller's products are listed in either case.
            Console.WriteLine("update completed: " + done.Wait(TimeSpan.FromSeconds(60)));
            foreach (var product in updater.GetControllerInformation().Result.GetProducts())
            {
                Console.WriteLine("  controller product " + product.Id + " " + product.ProductIdentity + ", installation sequence " + product.InstallationSequence);
            }
        }

        /// <summary>Prints each new disk status (they repeat while waiting for the disk).</summary>
        private sealed class DiskStatus : IStatusUpdate
        {
            public readonly ManualResetEventSlim Idle = new ManualResetEventSlim();
            private string last;

            /// <summary>
            /// The text combines state, status and additional text. Only a change from the previous
            /// text is printed, and since last starts as null the first status always prints.
            /// </summary>
            public void SetStatus(StateT state, Status status, string additional = "")
            {
                string text = state + " " + status + " " + additional;
                if (text != last)
                {
                    Console.WriteLine(last = text);
                }
                // Idle is set on each IDLE state and never reset, so after the first IDLE any
                // later Wait returns at once.
                if (state == StateT.IDLE)
                {
                    Idle.Set();
                }
            }
        }

        /// <summary>006: writes a backup (or "Clean Disk") and its products to the robot disk.</summary>
        private static void Disk(string backup, string[] productFolders)
        {
            var status = new DiskStatus();
            var disk = new DiskFromBackup(status);
            disk.InitiateDiskService(backup, productFolders, DRAVEVIO.Robotics.RIM.PlatformType.RC, "");
            // Blocks with no timeout until the status object reports IDLE. MissingProducts is read
            // only after that point.
            status.Idle.Wait();
            foreach (string missing in disk.MissingProducts)
            {
                Console.WriteLine("  missing product " + missing);
            }
        }

        /// <summary>A system of the distributions under a folder and a licence, with the settings a SettingsManager makes of them.</summary>
        private static DRAVEVIO.Robotics.RIM.ControllerSystem2 System(string name, string distributions, string licenseFile)
        {
            // ToList keeps one list that is used twice, for AddProduct and for the
            // SettingsManager. Because of that the finder is not run again, and both uses see the
            // same product objects.
            var products = DRAVEVIO.Robotics.RIM.ProductDistributionFinder.GetProductInformationFromDistribution(distributions).ToList();
            var license = new DRAVEVIO.Robotics.RIM.LicenseInformation(licenseFile);
            var system = new DRAVEVIO.Robotics.RIM.ControllerSystem2(name, "made by the example");
            products.ForEach(system.AddProduct);
            system.AddLicense(license);
            // The settings come from the same products and licence that were added to the system,
            // so what they cover agrees with the system's contents.
            system.SelectedSettings2 = new DRAVEVIO.Robotics.RIM.SettingsManager(products, new[] { license }).GetSettings2;
            return system;
        }

        private static void Print(DRAVEVIO.Robotics.RIM.IController2 controller, string name)
        {
            // Looks the system up by name on the given controller and prints each product's
            // identity and each licence's serial number.
            var system = controller.GetSystemInformation2(name);
            Console.WriteLine("system " + name + ": products " + string.Join(", ", system.GetProducts().Select(p => p.ProductIdentity)) +
                "; licences " + string.Join(", ", system.GetLicenses().Select(l => l.SerialNumber)));
        }

        /// <summary>006: creates a virtual controller in a folder, installing its products into another, and reads it back.</summary>
        private static void VirtualController(DRAVEVIO.Robotics.RIM.ControllerSystem2 system, string controllers, string installed)
        {
            var manager = new DRAVEVIO.Robotics.RIM.RobInstallManager();
            manager.CreateVirtualController2(system, controllers, installed);
            // Lists every virtual controller found in the folder, including any created by earlier
            // runs, and connects to each one to print its system under the controller's own name.
            foreach (var id in manager.FindVirtualControllers(controllers))
            {
                Console.WriteLine("virtual controller " + id.Name + " at " + id.Uri);
                Print(manager.Connect2(id), id.Name);
            }
        }

        /// <summary>006: connects to the real controller (its stand-in) at 127.0.0.1 and creates a system on it.</summary>
        private static void Controller(DRAVEVIO.Robotics.RIM.ControllerSystem2 system)
        {
            var controller = new DRAVEVIO.Robotics.RIM.RobInstallManager().Connect2(new DRAVEVIO.Robotics.RIM.ControllerEndpoint { IPAddress = "127.0.0.1" },
                new DRAVEVIO.Robotics.RIM.LogOnCredential("Admin", "pw"));
            // The system names and the active system are printed before and after CreateSystem, so
            // the output shows the new system appearing. CreateSystem's return value is printed as
            // "restart".
            Console.WriteLine("connected: systems " + string.Join(", ", controller.GetSystemNames()) + "; active " + controller.GetActiveSystem());
            Console.WriteLine("created " + system.Information.Name + ", restart " + controller.CreateSystem(system));
            Console.WriteLine("systems " + string.Join(", ", controller.GetSystemNames()) + "; active " + controller.GetActiveSystem());
            Print(controller, system.Information.Name);
        }
    }
}
