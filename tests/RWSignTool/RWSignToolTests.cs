/*
 * Drives Program.Main end to end and checks the switch prefixes of CmdLineArguments. One test
 * signs two files in place and verifies them, and another captures console output to check the
 * usage text and the failure codes.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using RWSignTool;
using SoldeVex;
using Tests.SoldeVex;
using Xunit;

namespace Tests.RWSignTool
{
    public class RWSignToolTests
    {
        [Fact]
        public void MainSignsEveryFileSoThatItVerifies()
        {
            string dir = TestCert.TempDir();
            string pfx = Path.Combine(dir, "c.pfx"), a = Path.Combine(dir, "a.xml"), b = Path.Combine(dir, "b.xml");
            File.WriteAllBytes(pfx, TestCert.Make("Publisher").Export(X509ContentType.Pfx, "secret"));
            File.WriteAllText(a, "<r><x b='1'/></r>");
            File.WriteAllText(b, "<m><y>t</y></m>");

            // Mixing the -, / and -- prefixes with a lowercase pub shows that each prefix and that
            // casing are accepted. Both files are then verified at the same paths passed in.
            Assert.Equal(0, Program.Main(new[] { "-certfile", pfx, "/certfilepassword", "secret", "--filetype", "pub", a, b }));
            DSVerifier.VerifyXMLSignature(a);
            DSVerifier.VerifyXMLSignature(b);
        }

        [Fact]
        public void MainWithoutCertificatePrintsUsageAndFails()
        {
            var output = new StringWriter();
            TextWriter old = System.Console.Out;
            // Console output is redirected so the usage text can be asserted. It is restored in
            // finally even when an assertion throws.
            System.Console.SetOut(output);
            try
            {
                Assert.NotEqual(0, Program.Main(new[] { "-filetype", "Pub", "a.xml" }));
                // Only the names Priv and Pub are file types.
                Assert.Equal(1, Program.Main(new[] { "-certfile", "c.pfx", "-filetype", "7", "a.xml" }));
            }
            finally
            {
                System.Console.SetOut(old);
            }
            Assert.Contains("Usage: RWSignTool -certfile", output.ToString());
        }

        [Fact]
        public void OnlyDashDoubleDashOrSlashStartsASwitch()
        {
            var arguments = new CmdLineArguments();
            arguments.AddSwitch("debug");
            // 1debug has no switch prefix, so it lands in RemainingArgs instead of setting debug.
            arguments.Parse(new[] { "1debug", "--debug" });
            Assert.Equal("true", arguments["debug"]);
            Assert.Equal(new[] { "1debug" }, arguments.RemainingArgs);
        }
    }
}
