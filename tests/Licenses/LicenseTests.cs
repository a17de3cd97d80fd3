/*
 * Checks licences as RIM sees them. Write signs a two-product licence through LicenseWriter and
 * reads it back with LicenseViewer.GetLicensesInformation. The tests then add such licences to
 * ControllerSystem, ControllerSystem2 and SettingsManager. The serial number and site id passed to
 * Write set the licence type, and the type decides which licences a system accepts together.
 */
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.RIM;
using Tests.SoldeVex;
using Xunit;

namespace Tests.Licenses
{
    // SettingsManager's RoboticsOption keeps the selection in static state that every new one clears.
    [Collection("RoboticsOption")]
    public class LicenseTests
    {
        private const string Ns = "http://licensing.vendor.example/Products/";
        private const string F = Ns + "ALL/";

        /// <summary>Writes a licence through RIM's LicenseWriter and reads it back through LicenseInformation.</summary>
        private static LicenseInformation Write(string dir, string name, string serial, string site)
        {
            var data = new LicenseInformation { Issuer = "Issuer", SerialNumber = serial, SiteId = site, CreationDate = "2026-03-15" };
            var arc = new ProductLicense { ProductName = "Arc", ProductVersion = "1.0", ProductId = Ns + "Arc" };
            arc.Features.Add(new ProductLicenseFeatureInfo(F + "Arc/Weld", "Weld"));
            var spot = new ProductLicense { ProductName = "Spot", ProductVersion = "2.1", ProductId = Ns + "Spot" };
            spot.Features.Add(new ProductLicenseFeatureInfo(F + "Spot/Gun*", "Gun"));
            data.Products.Add(arc);
            data.Products.Add(spot);
            string path = Path.Combine(dir, name + ".rlf");
            LicenseWriter.WriteLicense(path, LicenseFileCreationType.Plain, data, TestCert.Make("Licensor"));
            // Only one path is given, so Single returns that file's information.
            return LicenseViewer.GetLicensesInformation(new[] { path }).Single();
        }

        [Fact]
        public void WrittenLicenseIsReadBackWithProductsFeaturesAndType()
        {
            LicenseInformation read = Write(TestCert.TempDir(), "binding", "12-3456", "S1");

            Assert.Equal(("Issuer", "12-3456", "S1", "2026-03-15"), (read.Issuer, read.SerialNumber, read.SiteId, read.CreationDate));
            // LicenseFileName is the file name without its .rlf extension.
            Assert.Equal("binding", read.LicenseFileName);
            // LicenseFileType is an int, so it is compared with the cast enum value. global:: is
            // needed because Tests.LicenseManager would otherwise be found first from inside
            // Tests.
            Assert.Equal((int)global::LicenseManager.LicenseInformation.LicenseType.BindingLicense, read.LicenseFileType);
            Assert.Equal(new[] { "Arc:1.0:False", "Spot:2.1:True" },
                read.Products.Select(p => p.ProductName + ":" + p.ProductVersion + ":" + p.IsUltimateLicense));
            Assert.Equal(new[] { F + "Arc/Weld:Weld", F + "Spot/Gun:Gun" },
                read.Products.SelectMany(p => p.Features).Select(f => f.Id + ":" + f.DisplayName));
        }

        [Fact]
        public void VolumeLicenceNeedsABindingLicenceOfTheSameSite()
        {
            string dir = TestCert.TempDir();
            var system = new ControllerSystem("Sys", "");
            // The system starts with a licence that has a serial number but no site id.
            system.AddLicense(Write(dir, "unlimited", "12-3456", null));
            LicenseInformation volume = Write(dir, "volume", null, "S1");
            Assert.Equal((int)global::LicenseManager.LicenseInformation.LicenseType.VolumeLicense, volume.LicenseFileType);

            // A volume licence, which has a site but no serial number, is refused until a binding
            // licence with the same site S1 is present.
            Assert.Throws<LicenseNotCompatibleException>(() => system.AddLicense(volume));
            system.AddLicense(Write(dir, "binding", "12-3456", "S1"));
            // Once the S1 binding licence is present, a volume licence for site S2 is still
            // refused.
            Assert.Throws<LicenseNotCompatibleException>(() => system.AddLicense(Write(dir, "volume2", null, "S2")));
            system.AddLicense(volume);
            // The serial-only licence, the binding licence and the S1 volume licence are all held.
            Assert.Equal(3, system.GetLicenses().Count());
        }

        [Fact]
        public void ReadLicenceLoadsIntoEverySettingsManagerGivenIt()
        {
            string dir = TestCert.TempDir();
            LicenseInformation license = Write(dir, "unlimited", "12-3456", null);
            var product = new ProductInformation(Tests.RIM.RimData.Manifest(Path.Combine(dir, "a"), "IRC.a", "AddA", "1.0"));

            new SettingsManager(new[] { product }, new[] { license });
            // The same LicenseInformation object is given to a second SettingsManager; the test
            // passes if neither construction throws.
            new SettingsManager(new[] { product }, new[] { license });
        }

        [Fact]
        public void LicenceWithoutAFileNameIsHeldBesideANamedOne()
        {
            string dir = TestCert.TempDir();
            LicenseInformation nameless = Write(dir, "first", "12-3456", null);
            // The file name is cleared after reading, so this licence differs from the named one
            // only by the missing name and by its file.
            nameless.LicenseFileName = null;
            LicenseInformation named = Write(dir, "second", "12-3456", null);
            var system = new ControllerSystem("Sys", "");
            var system2 = new ControllerSystem2("Sys", "");
            var manager = new SettingsManager("");

            system.AddLicense(nameless);
            system.AddLicense(named);
            system2.AddLicense(nameless);
            system2.AddLicense(named);
            manager.AddLicense(nameless);
            manager.AddLicense(named);
            Assert.Equal(2, system.GetLicenses().Count());
            // Both systems keep the nameless and the named licence as two entries, although the
            // two share serial 12-3456.
            Assert.Equal(2, system2.GetLicenses().Count());
        }
    }
}
