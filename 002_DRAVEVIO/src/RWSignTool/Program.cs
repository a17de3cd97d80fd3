/*
 * Parses the switches and checks the arguments, loads the signing certificate, the optional
 * licensing certificate and the optional timestamp URL, then signs each remaining file. Exit code
 * 0 means every file was signed, 1 means the usage text was printed, and 2 means loading or
 * signing failed.
 */
namespace RWSignTool
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using SoldeVex;

    /// <summary>
    ///  The signing tool: signs the XML files named on the command line in place.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        ///  Command line help.
        /// </summary>
        private const string Usage =
            "Usage: RWSignTool -certfile <file.pfx> [-certfilepassword <password>]\n" +
            "                  [-liccertfile <file.pfx> [-liccertfilepassword <password>]]\n" +
            "                  [-timestampurl <url>] -filetype Priv|Pub <file.xml>...";

        /// <summary>
        ///  Signs every remaining argument with DSCreator.SignXML.
        /// </summary>
        /// <param name="args">Command line arguments</param>
        /// <returns>0 when all files are signed, 1 on wrong arguments, 2 when a file or certificate fails</returns>
        internal static int Main(string[] args)
        {
            CmdLineArguments arguments = new CmdLineArguments();
            arguments.AddSwitches(new[] { "certfile:", "certfilepassword:", "liccertfile:", "liccertfilepassword:", "timestampurl:", "filetype:" });
            arguments.Parse(args);

            FileType fileType;
            // Enum.TryParse also accepts numeric text such as "5", so -filetype is first matched
            // against the FileType names, ignoring case. Having no files to sign also prints the
            // usage text.
            if (!arguments.ParameterIsSet("certfile") || !Array.Exists(Enum.GetNames<FileType>(), name => name.Equals(arguments["filetype"], StringComparison.OrdinalIgnoreCase)) || !Enum.TryParse(arguments["filetype"], true, out fileType) || arguments.RemainingArgs.Length == 0)
            {
                Console.WriteLine(Usage);
                return 1;
            }

            // The licensing certificate stays null without -liccertfile, and SignXML then adds no
            // second signer.
            X509Certificate2 certificate, licensingCertificate = null;
            Uri timestampUrl;
            try
            {
                // Without -timestampurl the URL is null and the signature gets no timestamp.
                timestampUrl = arguments.ParameterIsSet("timestampurl") ? new Uri(arguments["timestampurl"]) : null;
                certificate = X509CertificateLoader.LoadPkcs12FromFile(arguments["certfile"], arguments["certfilepassword"]);
                if (arguments.ParameterIsSet("liccertfile"))
                {
                    licensingCertificate = X509CertificateLoader.LoadPkcs12FromFile(arguments["liccertfile"], arguments["liccertfilepassword"]);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Cannot load a certificate or the timestamp URL: " + e.Message);
                return 2;
            }

            // One failing file does not stop the loop; the later files are still signed, and the
            // result becomes 2.
            int result = 0;
            foreach (string file in arguments.RemainingArgs)
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(file);
                    // The input path is also the output path, so the file is signed in place and
                    // any existing signature element is replaced.
                    DSCreator.SignXML(xmlDoc, file, certificate, licensingCertificate, timestampUrl, fileType);
                    Console.WriteLine("Signed " + file);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Cannot sign " + file + ": " + e.Message);
                    result = 2;
                }
            }
            return result;
        }
    }
}
