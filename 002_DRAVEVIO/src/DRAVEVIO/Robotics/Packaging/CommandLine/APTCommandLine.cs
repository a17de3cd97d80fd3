/*
 * Turns a packaging project file into a built add-in package from the command line. Main parses
 * "-switch:value" arguments into the static parameters dictionary and loads the project into an
 * ApplicationViewModel. It then resolves publisher and licensing certificates, from the
 * certificate store or from files, into the static pubCert and licCert fields, and may rewrite the
 * product version and package reference ids. Finally it calls BuildAndPublishPackage, either as an
 * open add-in or signed with both certificates. The certificate helpers write into the project's
 * CertificateViewModel, so they can only run after applicationViewModel has been assigned; every
 * failure path prints a message and returns -1, and success returns 0.
 */
namespace DRAVEVIO.Robotics.Packaging.CommandLine
{
    using DRAVEVIO.Robotics.RIM;
    using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
    using DRAVEVIO.Robotics.RWAddinCreator;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    /// <summary>
    /// Command line interface to RobotStudio App Packaging Tool .
    /// </summary>
    public class APTCommandLine
    {
        #region Global Variables

        /// <summary>
        /// Licensing certificate
        /// </summary>
        static X509Certificate2 licCert = null;

        /// <summary>
        /// Publishing certificate.
        /// </summary>
        static X509Certificate2 pubCert = null;

        /// <summary>
        /// Command line arguments.
        /// </summary>
        static Dictionary<String, String> parameters = null;

        /// <summary>
        /// Output folder location.
        /// </summary>
        static string outputFolder = string.Empty;

        /// <summary>
        /// ApplicationViewModel of APT.
        /// </summary>
        static ApplicationViewModel applicationViewModel = null;
        #endregion  Global Variables

        #region Methods

        /// <summary>
        /// Entry point of our application.
        /// </summary>
        /// <param name="args">Command line arguments passed to the program.</param>
        /// <returns>
        /// Exitcode 0 for success, -1 for failures.
        /// </returns>
        [STAThread()]
        static int Main(String[] args)
        {
            // Everything runs inside one try so that parse errors (odd quotes, repeated switches)
            // and certificate or build exceptions all end in the catch below with exit code -1.
            try
            {
                // The dictionary is created here, before parsing, because
                // ParseCommandLineArguments adds to it and the certificate helpers read from it.
                parameters = new Dictionary<string, string>();

                // With no arguments at all the help text is printed and the run counts as a
                // failure, exactly like an explicit -h.
                if (args.Length < 1)
                {
                    DisplayHelpText();
                    return -1;
                }

                ParseCommandLineArguments(args);

                // Switch names are lower-cased during parsing, so "-H" also matches here, and help
                // wins over every other switch given alongside it.
                if (parameters.Keys.Contains("-h"))
                {
                    DisplayHelpText();
                    return -1;
                }

                string packagePath;
                // When the switch is absent, timestampUrl stays null and is passed on to
                // BuildAndPublishPackage as null.
                parameters.TryGetValue("-timestampurl", out string timestampUrl);

                if (parameters.Keys.Contains("-projectfilename"))
                {
                    string projectFilePath = parameters["-projectfilename"];
                    // The path is checked before the view model is built, so a bad path gives a
                    // plain message and -1 instead of whatever the ApplicationViewModel
                    // constructor would throw.
                    if (!File.Exists(projectFilePath))
                    {
                        Console.WriteLine($"Given project file {projectFilePath} doesn't exist, Cannot continue to generate add-in");
                        return -1;
                    }


                    // This must be assigned before any certificate helper runs, since each helper
                    // stores its certificate on
                    // applicationViewModel.ProjectViewModel.CertificateViewModel.
                    applicationViewModel = new ApplicationViewModel(parameters["-projectfilename"]);

                    // Any publisher switch enters this block, and a thumbprint takes precedence:
                    // giving both -pubcertthumbprint and -pubcertfile loads only from the store.
                    if (parameters.Keys.Contains("-pubcertthumbprint") || parameters.Keys.Contains("-pubcertfile") || parameters.Keys.Contains("-pubcertfilepassword"))
                    {
                        if (parameters.Keys.Contains("-pubcertthumbprint"))
                        {
                            SetPublisherCertificateFromThumbPrint(parameters);
                        }
                        else if (!parameters.Keys.Contains("-pubcertfile") && parameters.Keys.Contains("-pubcertfilepassword"))
                        {
                            // After the warning the file loader still runs; with no -pubcertfile
                            // it sets pubCert to null, so a non-open build later stops at the
                            // signing check.
                            Console.WriteLine("Publisher certificate and password is not provided.");
                            SetPublisherCertificateFromFileAndPassword(parameters);
                        }
                        else
                        {
                            SetPublisherCertificateFromFileAndPassword(parameters);
                        }

                    }

                    // This block is entered on the same publisher switches as the one above, so
                    // the licensing switches are read only when at least one publisher switch was
                    // given; otherwise licCert stays null.
                    if (parameters.Keys.Contains("-pubcertthumbprint") || parameters.Keys.Contains("-pubcertfile") || parameters.Keys.Contains("-pubcertfilepassword"))
                    {
                        // As for the publisher, a licensing thumbprint takes precedence over
                        // -liccertfile.
                        if (parameters.Keys.Contains("-liccertthumbprint"))
                        {
                            SetLicensingCertificateThumbPrint(parameters);
                        }
                        else if (!parameters.Keys.Contains("-liccertfile") && parameters.Keys.Contains("-liccertfilepassword"))
                        {
                            Console.WriteLine("Licensing certificate and password is not provided.");
                            SetLicensingCertificateFileAndPassword(parameters);
                        }
                        else
                        {
                            SetLicensingCertificateFileAndPassword(parameters);
                        }

                    }
                    //Automaticall Increments Package Version
                    if (parameters.Keys.Contains("-autoincrement"))
                    {
                        // With manifest version "2.0" versions are semantic: only the patch number
                        // is bumped, and the pre-release and build parts are carried over, e.g.
                        // patch 3 becomes 4.
                        if (applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.ProductManifestVersion == "2.0")
                        {
                            SemanticVersion productVersion = new SemanticVersion(applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted);
                            SemanticVersion newProductVersion = new SemanticVersion(productVersion.Major, productVersion.Minor, productVersion.Patch + 1, productVersion.PreRelease, productVersion.Build);

                            applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted = newProductVersion.ToString();
                            // VersionName is rebuilt from the same parts with an empty build part,
                            // so it drops the build metadata that VersionFormatted keeps; the
                            // package ids below are built from VersionName.
                            applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionName = new SemanticVersion(newProductVersion.Major, newProductVersion.Minor, newProductVersion.Patch, newProductVersion.PreRelease, "").ToString();

                            List<ProductManifestPackage> manifestpackages = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Packages;
                            string productId = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.Identity;
                            string productNewVersion = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionName;
                            // The nested loops rewrite every reference in every package; an empty
                            // Packages list, or a package with no references, leaves nothing to
                            // change.
                            for (int packageListIndex = 0; packageListIndex < manifestpackages.Count; packageListIndex++)
                            {
                                for (int packageRefListIndex = 0; packageRefListIndex < manifestpackages[packageListIndex].PackageReferencies.Count; packageRefListIndex++)
                                {
                                    // Every package reference in every package gets the same id,
                                    // the product id joined to the version name, e.g.
                                    // "MyApp_1.2.4-beta.rpk".
                                    string newId = productId + "_" + productNewVersion + ".rpk";
                                    manifestpackages[packageListIndex].PackageReferencies[packageRefListIndex].Id = newId;
                                }
                            }
                        }
                        else
                        {
                            // For any other manifest version the version itself is not changed;
                            // only every package reference id is rewritten from the current
                            // VersionFormatted.
                            List<ProductManifestPackage> manifestpackages = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Packages;
                            string productId = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.Identity;
                            string productNewVersion = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted;
                            for (int packageListIndex = 0; packageListIndex < manifestpackages.Count; packageListIndex++)
                            {
                                for (int packageRefListIndex = 0; packageRefListIndex < manifestpackages[packageListIndex].PackageReferencies.Count; packageRefListIndex++)
                                {
                                    string newId = productId + "_" + productNewVersion + ".rpk";
                                    manifestpackages[packageListIndex].PackageReferencies[packageRefListIndex].Id = newId;
                                }
                            }
                        }
                    }

                    // This block runs after the autoincrement block, so when both switches are
                    // given the value given here overwrites the incremented one.
                    if (parameters.Keys.Contains("-version"))
                    {
                        if (applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.ProductManifestVersion == "2.0")
                        {
                            SemanticVersion tempversion;
                            // If parsing fails, the method returns before the Save further down,
                            // so the project file on disk keeps its old version even if the
                            // in-memory model was already autoincremented.
                            if (SemanticVersion.TryParse(parameters["-version"], out tempversion))
                            {
                                applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted = tempversion.ToString();
                                applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionName = new SemanticVersion(tempversion.Major, tempversion.Minor, tempversion.Patch, tempversion.PreRelease, "").ToString();

                                List<ProductManifestPackage> manifestpackages = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Packages;
                                string productId = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.Identity;
                                string productNewVersion = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionName;
                                for (int packageListIndex = 0; packageListIndex < manifestpackages.Count; packageListIndex++)
                                {
                                    for (int packageRefListIndex = 0; packageRefListIndex < manifestpackages[packageListIndex].PackageReferencies.Count; packageRefListIndex++)
                                    {
                                        string newId = productId + "_" + productNewVersion + ".rpk";
                                        manifestpackages[packageListIndex].PackageReferencies[packageRefListIndex].Id = newId;
                                    }
                                }
                            }
                            else
                            {
                                Console.WriteLine("Provided version is not in correct semantic version format, original version restored. ");
                                return -1;
                            }
                        }
                        else
                        {
                            Version tempversion = null;
                            if (Version.TryParse(parameters["-version"], out tempversion))
                            {
                                applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.Version = tempversion;
                                List<ProductManifestPackage> manifestpackages = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Packages;
                                string productId = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.Identity;
                                string productNewVersion = applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted;
                                for (int packageListIndex = 0; packageListIndex < manifestpackages.Count; packageListIndex++)
                                {
                                    for (int packageRefListIndex = 0; packageRefListIndex < manifestpackages[packageListIndex].PackageReferencies.Count; packageRefListIndex++)
                                    {
                                        string newId = productId + "_" + productNewVersion + ".rpk";
                                        manifestpackages[packageListIndex].PackageReferencies[packageRefListIndex].Id = newId;
                                    }
                                }

                            }
                            else
                            {
                                Console.WriteLine("Provided version is not in correct string format, original version restored. ");
                                return -1;
                            }

                        }
                    }
                    if (parameters.Keys.Contains("-outputfolder"))
                    {
                        // An empty "-outputfolder:" falls back to the project folder, the same as
                        // leaving the switch out.
                        outputFolder = !string.IsNullOrEmpty(parameters["-outputfolder"]) ? parameters["-outputfolder"] : applicationViewModel.ProjectViewModel.ProjectFolder;
                    }
                    else
                    {
                        outputFolder = applicationViewModel.ProjectViewModel.ProjectFolder;
                    }

                    // The value must equal "True" ignoring case; any other value, such as "1" or
                    // "yes", falls through to the signed-build check below.
                    if (parameters.Keys.Contains("-isopenaddin") && string.Compare(parameters["-isopenaddin"], "True", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // StartsWith with a plain string compares case-sensitively under the
                        // current culture, so an id such as "Open.x" is rejected.
                        if (applicationViewModel.ProjectViewModel.ProductManifestViewModel.ProductDetailsViewModel.ProductId.StartsWith("open."))
                        {
                            if (pubCert != null)
                            {
                                // NotBefore and NotAfter are local times compared against
                                // DateTime.Now; a certificate outside its validity window throws
                                // here and the run ends in the catch below.
                                if (pubCert.NotAfter < DateTime.Now || pubCert.NotBefore > DateTime.Now) { throw new InvalidOperationException("Certficate is either invalid or expired"); }
                                // An open add-in signed with pubCert passes null for the licensing
                                // certificate; the last argument is true only on the calls that
                                // pass a certificate.
                                packagePath = applicationViewModel.ProjectViewModel.ProjectModel.BuildAndPublishPackage(outputFolder, pubCert, null, timestampUrl, true);
                            }
                            else
                            {
                                // Without a publisher certificate the open add-in is built with no
                                // certificates, no timestamp URL and false as the last argument.
                                packagePath = applicationViewModel.ProjectViewModel.ProjectModel.BuildAndPublishPackage(outputFolder, null, null, null, false);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Cannot create add-in, an open add-in should start the product Id with 'open' prefix.");
                            return -1;
                        }
                    }
                    else if (pubCert != null && licCert != null)
                    {
                        // Both certificates must be inside their validity windows at the moment of
                        // the build.
                        if (pubCert.NotAfter < DateTime.Now || pubCert.NotBefore > DateTime.Now || licCert.NotAfter < DateTime.Now || licCert.NotBefore > DateTime.Now)
                        { throw new InvalidOperationException("Certficate is either invalid or expired"); }
                        // timestampUrl may still be null here when -timestampurl was not given.
                        packagePath = applicationViewModel.ProjectViewModel.ProjectModel.BuildAndPublishPackage(outputFolder, pubCert, licCert, timestampUrl, true);
                    }
                    else
                    {
                        // Reached for a non-open build whenever either static certificate field is
                        // null, whether its switches were missing or a loader left it null.
                        Console.WriteLine("Signing information/certificate are not correct, provide correct information to proceed" + Environment.NewLine + "If an open add-in generation is intended, please use commandline argument '-isopenaddin:True' ");
                        return -1;
                    }
                }
                else
                {
                    Console.WriteLine("No project file is provided, please provide project file to generate add-in. " + Environment.NewLine);
                    return -1;
                }

                // Saving happens only after a successful build, so an exception or any earlier
                // return leaves the project file's version unchanged on disk.
                if (parameters.Keys.Contains("-version") || parameters.Keys.Contains("-autoincrement"))
                {
                    applicationViewModel.ProjectViewModel.ProjectModel.Save();
                }

                // Path.Combine returns packagePath unchanged when it is rooted, so a rooted path
                // is printed as is rather than appended to outputFolder.
                Console.WriteLine("Add-in generated successfully at \"{0}\". " + Environment.NewLine, Path.Combine(outputFolder, packagePath));
                


            }
            catch (Exception QueryEx)
            {
                // Any exception, including a failed timestamp or an invalid certificate, ends
                // here with exit code -1.
                Console.WriteLine("Add-in couldn't be generated due to error." + Environment.NewLine + QueryEx.Message + Environment.NewLine + QueryEx.StackTrace);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Displays help of this command line tool.
        /// </summary>
        private static void DisplayHelpText()
        {
            // The version shown in the banner comes from the first
            // AssemblyInformationalVersionAttribute on the entry assembly.
            var CurrentVersion = (Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false) as AssemblyInformationalVersionAttribute[])[0].InformationalVersion;
            // The options are documented with a colon separator because ParseCommandLineArguments
            // splits each argument on ':'.
            string optionsText = "RobotWare Add-in Packaging Tool CLI (" + CurrentVersion + ")" + Environment.NewLine + Environment.NewLine + "Options (argument and its value shall be separated by a colon):" + Environment.NewLine +
                                    "  -h                     Displays help text for APT commandline switches."  + Environment.NewLine +
                                    "  -projectfilename       Project file name."  + Environment.NewLine +
                                    "  -pubcertfile           Publisher signing certificate file."  + Environment.NewLine +
                                    "  -pubcertfilepassword   Password for publisher certificate."  + Environment.NewLine +
                                    "  -liccertfile           Licensing signing certificate file."  + Environment.NewLine +
                                    "  -liccertfilepassword   Password for licensing certificate."  + Environment.NewLine +
                                    "  -liccertthumbprint     Thumbprint of licensing certificate in certificate store."  + Environment.NewLine +
                                    "  -pubcertthumbprint     Thumbprint of publisher certificate in certificate store."  + Environment.NewLine +
                                    "  -timestampurl          Timestamp server URL for code signing."  + Environment.NewLine +
                                    "  -outputfolder          Location to place the generated output."  + Environment.NewLine +
                                    "  -isopenaddin           Generates an open add-in when set to true."  + Environment.NewLine +
                                    "  -version               Changes the version of the generated product."  + Environment.NewLine +
                                    "  -autoincrement         Increments the version of the generated product."  + Environment.NewLine;

            string exampleText = "Examples:" + Environment.NewLine +
                                "    APTCommandLine -projectfilename:ProjectFile.rpkproj -outputfolder:\"c:\\projectoutput\\" + Environment.NewLine +
                                "    APTCommandLine -projectfilename:ProjectFile.rpkproj -pubcertfile:publishercertificate.pfx  -liccertfile:licensecertificate.pfx -timestampurl:http://timestamp.comodoca.com -outputfolder:\"c:\\projectoutput\\\"";

            Console.WriteLine(optionsText);
            Console.WriteLine(exampleText);
        }

        /// <summary>
        /// Gets a consolidated string ignoring the first value.
        /// </summary>
        /// <param name="stringArray">The input string array</param>
        /// <returns>A consolidated string</returns>
        private static string GetConsolidatedString(string[] stringArray)
        {
            // Rebuilds the switch value from every element after the first, putting back the
            // colons that Split removed. For example, "-outputfolder:C:\out" splits into
            // "-outputfolder", "C" and "\out" and comes back as "C:\out". An argument with no
            // colon yields a one-element array and therefore an empty string.
            StringBuilder consolidatedString = new StringBuilder();
            for (int index = 1; index < stringArray.Length; index++)
            {
                consolidatedString.Append(stringArray[index]);
                if (index < stringArray.Length - 1)
                {
                    consolidatedString.Append(":");
                }
            }

            return consolidatedString.ToString();
        }


        /// <summary>
        /// Parses command line arguments
        /// </summary>
        /// <param name="arguments">arguments</param>
        private static void ParseCommandLineArguments(String[] arguments)
        {
            // Only these four path switches may carry an unbalanced quote; their quotes are
            // stripped instead of failing the parse.
            List<string> switchesWithQuotes = new List<string>() { "-projectfilename", "-pubcertfile", "-liccertfile", "-outputfolder" };

            for (int index = 0; index < arguments.Length; index++)
            {
                // The name is everything before the first colon, lower-cased, so
                // "-ProjectFileName:x" and "-projectfilename:x" give the same key.
                string argumentName = arguments[index].Split(':')[0].ToLowerInvariant();
                string consolidatedString = GetConsolidatedString(arguments[index].Split(':'));

                // An even number of quotes is left in the value untouched; an odd number is
                // stripped for the path switches and rejected for all others.
                if (consolidatedString.Count(value => value == '"') % 2 == 1)
                {
                    if (switchesWithQuotes.Contains(argumentName))
                    {
                        consolidatedString = consolidatedString.Replace("\"", "");
                    }
                    else
                    {
                        // This ArgumentException propagates out to Main's catch, which prints it
                        // and returns -1.
                        throw new ArgumentException(string.Format("{0} contains an odd number of \".", consolidatedString));
                    }
                }

                // Every case, default included, stores the value as given (empty when the argument
                // has no colon); only -timestampurl substitutes a value. Dictionary.Add throws on
                // a repeated key, so giving a switch twice, in any letter case, fails the run.
                // Unknown names are stored under their own key as well.
                switch (argumentName)
                {
                    case "-projectfilename":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-pubcertfile":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-pubcertname":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-liccertfile":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-liccertname":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-timestampurl":
                        // Only an empty "-timestampurl:" gets the default URL; leaving the switch
                        // out signs without a timestamp.
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : "http://timestamp.comodoca.com");
                        break;
                    case "-outputfolder":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-pubcertfilepassword":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-liccertfilepassword":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-pubcertthumbprint":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-liccertthumbprint":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-isopenaddin":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-version":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    case "-autoincrement":
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                    default:
                        parameters.Add(argumentName, !string.IsNullOrEmpty(consolidatedString) ? consolidatedString : string.Empty);
                        break;
                }

            }

        }

        /// <summary>
        /// Sets the certificate property of the licensing certificate.
        /// </summary>
        /// <param name="parameters">
        ///     arguments
        ///</param>
        static void SetLicensingCertificateThumbPrint(Dictionary<String, String> parameters)
        {
            // The key check repeats the caller's; without the switch, licCert keeps its previous
            // value and that value is still copied to the view model.
            if (parameters.Keys.Contains("-liccertthumbprint"))
            {
                licCert = Utils.GetCertificateFromThumbprint(parameters["-liccertthumbprint"]);
            }
            // The certificate is stored both in the static field that Main checks and on the
            // project's CertificateViewModel.
            applicationViewModel.ProjectViewModel.CertificateViewModel.LicensingCertificateObject = licCert;
        }


        /// <summary>
        /// Sets the property of thumb print of pub cert.
        /// </summary>
        /// <param name="parameters">
        /// Arguments
        /// </param>
        static void SetPublisherCertificateFromThumbPrint(Dictionary<String, String> parameters)
        {
            // Without the switch, pubCert keeps its previous value, which is still copied to the
            // view model below.
            if (parameters.Keys.Contains("-pubcertthumbprint"))
            {
                pubCert = Utils.GetCertificateFromThumbprint(parameters["-pubcertthumbprint"]);
            }
            applicationViewModel.ProjectViewModel.CertificateViewModel.PublisherCertificateObject = pubCert;
        }


        /// <summary>
        /// Sets the certificate property of the publisher.
        /// </summary>
        /// <param name="parameters">
        ///     arguments
        /// </param>
        static void SetPublisherCertificateFromFileAndPassword(Dictionary<String, String> parameters)
        {
            try
            {
                // File and password load a password-protected file, file alone loads without a
                // password, and neither clears pubCert to null.
                if (parameters.Keys.Contains("-pubcertfile") && parameters.Keys.Contains("-pubcertfilepassword"))
                {
                    // If the constructor throws, for example on a wrong password, pubCert keeps
                    // its earlier value and control goes to the handlers below.
                    pubCert = new X509Certificate2(parameters["-pubcertfile"], parameters["-pubcertfilepassword"]);
                    pubCert.Verify();
                }
                else if (parameters.Keys.Contains("-pubcertfile"))
                {
                    pubCert = new X509Certificate2(parameters["-pubcertfile"]);
                    pubCert.Verify();
                }
                else
                {
                    pubCert = null;
                }
                // This is reached only when loading did not throw, so the view model never
                // receives a certificate that failed to load.
                applicationViewModel.ProjectViewModel.CertificateViewModel.PublisherCertificateObject = pubCert;
                
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // Both handlers print the same message for any failure, not only a password
                // mismatch, and rethrow so that Main's catch still ends the run with -1.
                Console.WriteLine("Given certificates and password does not match.");
                throw;
            }
            catch {
                Console.WriteLine("Given certificates and password does not match.");
                throw;
            }

        }


        /// <summary>
        /// Sets the certificate property of the Licensing certificate.
        /// </summary>
        /// <param name="parameters">
        ///     arguments
        /// </param>
        static void SetLicensingCertificateFileAndPassword(Dictionary<String, String> parameters)
        {
            try
            {
                // The same three cases as for the publisher: file and password, file alone, or
                // neither.
                if (parameters.Keys.Contains("-liccertfile") && parameters.Keys.Contains("-liccertfilepassword"))
                {
                    licCert = new X509Certificate2(parameters["-liccertfile"], parameters["-liccertfilepassword"]);
                    licCert.Verify();
                }
                else if (parameters.Keys.Contains("-liccertfile"))
                {
                    licCert = new X509Certificate2(parameters["-liccertfile"]);
                    licCert.Verify();
                }
                else
                {
                    // Without -liccertfile, licCert becomes null, which stops a non-open build at
                    // Main's signing check.
                    licCert = null;
                }

                applicationViewModel.ProjectViewModel.CertificateViewModel.LicensingCertificateObject = licCert;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // As in the publisher loader, the message is printed and the exception rethrown to
                // Main, so the run exits -1.
                Console.WriteLine("Given certificates and password does not match.");
                throw;
            }
            catch
            {
                Console.WriteLine("Given certificates and password does not match.");
                throw;
            }

        }

        #endregion Methods
    }
}
