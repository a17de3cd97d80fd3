/*
 * Tests SettingsManager, Settings and Settings2 using signed manifests from RimData, plus, for
 * SettingsManager, a license that the License helper writes and reads back. Products go in,
 * GetProductsSequence puts each after the products it needs, and SaveToFile_v2 writes a settings
 * file that a new Settings2 reads back with install positions. Other tests read a hand-written
 * settings file holding system and robot features, and check RobInstallManagerUtility's system
 * name rule.
 */
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.RIM;
using Tests.SoldeVex;
using Xunit;

namespace Tests.RIM
{
    // SettingsManager's RoboticsOption keeps the selection in static state that every new one clears.
    [Collection("RoboticsOption")]
    public class SettingsTests
    {
        /// <summary>
        /// Prefix of the license's product id and feature ids.
        /// </summary>
        private const string Ns = "http://licensing.vendor.example/Products/";

        private static LicenseInformation License(string dir)
        {
            var data = new LicenseInformation { Issuer = "Issuer", SerialNumber = "12-3456", CreationDate = "2026-03-15" };
            // One product, AddA, with one feature, X.
            var product = new ProductLicense { ProductName = "AddA", ProductVersion = "1.0", ProductId = Ns + "AddA" };
            product.Features.Add(new ProductLicenseFeatureInfo(Ns + "ALL/AddA/X", "X"));
            data.Products.Add(product);
            string path = Path.Combine(dir, "a.rlf");
            // Written plain and signed with a Licensor certificate, then read back through
            // LicenseInformation, so the manager gets a license parsed from disk.
            LicenseWriter.WriteLicense(path, LicenseFileCreationType.Plain, data, TestCert.Make("Licensor"));
            return new LicenseInformation(path);
        }

        [Fact]
        public void Settings2FileReadsBackTheProductsInInstallOrder()
        {
            string dir = TestCert.TempDir();
            // AddA needs AddB, and is added first.
            var a = new ProductInformation(RimData.Manifest(Path.Combine(dir, "a"), "IRC.a", "AddA", "1.0",
                "<ProductDependency Id='IRC.b' Name='AddB' Type='AddIn' Publisher='Pub' MinVersion='1.0'/>"));
            var b = new ProductInformation(RimData.Manifest(Path.Combine(dir, "b"), "IRC.b", "AddB", "1.0"));
            var manager = new SettingsManager(new[] { a, b }, new[] { License(dir) });
            // The manifest sets only MinVersion, so MaxVersion comes back null.
            Assert.Equal("1.0", manager.GetProductDependency("IRC.a", PlatformType.VC).Single().MinVersion);
            Assert.Null(manager.GetProductDependency("IRC.a", PlatformType.VC).Single().MaxVersion);

            Settings2 settings = manager.GetSettings2;
            // a was passed first, but b, which a needs, comes first.
            Assert.Equal(new[] { "IRC.b", "IRC.a" }, settings.GetProductsSequence().Select(p => p.Id));
            string rsf = Path.Combine(dir, "controller.rsf");
            settings.SaveToFile_v2(rsf);

            var read = new Settings2(rsf);
            Assert.Equal(new[] { "IRC.b:1.0:0", "IRC.a:1.0:1" },
                read.GetProductsSequence().Select(p => p.Id + ":" + p.ProductIdentity.Version + ":" + p.InstallationSequence));
            // The license names a feature X of AddA, yet no option is saved.
            Assert.Empty(read.Options);
        }

        [Fact]
        public void DependencyOutsideTheProductsLeavesTheOrderIntact()
        {
            string dir = TestCert.TempDir();
            var a = new ProductInformation(RimData.Manifest(Path.Combine(dir, "a"), "IRC.a", "AddA", "1.0",
                "<ProductDependency Id='IRC.z' Name='AddZ' Type='AddIn' Publisher='Pub' MinVersion='1.0'/>"));
            var settings = new Settings2();
            // IRC.z is not among the products; the sequence still holds a, with no exception.
            settings.products.Add(a);
            Assert.Equal(new[] { "IRC.a" }, settings.GetProductsSequence().Select(p => p.Id));
        }

        [Fact]
        public void SettingsFileFeaturesOnTheSystemAreReadAsRobotOne()
        {
            string rsf = Path.Combine(TestCert.TempDir(), "controller.rsf");
            File.WriteAllText(rsf, "<Settings Version='1.0'><Products><Product Name='AddA' Version='1.0' Id='IRC.a'><Features>" +
                "<Feature Id='IRC.a.sys' Option='Sys' Robot=''/><Feature Id='IRC.a.rob' Option='Rob' Robot='3'/></Features></Product></Products></Settings>");

            // Settings reads Robot='' as robot 1 and Robot='3' as 3.
            Assert.Equal(new[] { "IRC.a.sys:1", "IRC.a.rob:3" }, new Settings(rsf).Features.Select(f => f.FeatureId + ":" + f.RobotNumber));
            var options = new Settings2(rsf).Options.ToList();
            // Settings2 makes the empty-robot feature a SystemOption and the other a RobotOption
            // with RobotIndex 3.
            Assert.IsType<global::OptionManager.SystemOption>(options[0]);
            Assert.Equal(3, Assert.IsType<global::OptionManager.RobotOption>(options[1]).RobotIndex);
            // The file has no InstallationSequence attribute, so it comes back null.
            Assert.Null(new Settings2(rsf).Products.Single().InstallationSequence);

            // An option of IRC.a.b is written under IRC.a.b alone, though its id holds IRC.a too.
            var both = new Settings2(rsf);
            both.products.Add(new ProductInformation { ProductIdentity = new ProductId("AddB", "1.0"), Id = "IRC.a.b" });
            both.options.Add(new global::OptionManager.SystemOption { OptionID = "IRC.a.b.x" });
            both.SaveToFile_v2(rsf);
            // The two options of IRC.a plus IRC.a.b.x make 3; a second copy under IRC.a would make
            // 4.
            Assert.Equal(3, new Settings2(rsf).Options.Count());
        }

        [Fact]
        public void SystemNamesFollowTheNamingRule()
        {
            Assert.True(RobInstallManagerUtility.IsValidSystemName("Cell_1-a.b"));
            // The space is refused; the valid name shows that letters, digits, underscore, hyphen
            // and dot are allowed.
            Assert.False(RobInstallManagerUtility.IsValidSystemName("bad name"));
            // 57 characters is too long; these cases return false.
            Assert.False(RobInstallManagerUtility.IsValidSystemName(new string('a', 57)));
            // A trailing dot and an empty name throw InvalidSystemNameException instead of
            // returning false.
            Assert.Throws<InvalidSystemNameException>(() => RobInstallManagerUtility.IsValidSystemName("name."));
            Assert.Throws<InvalidSystemNameException>(() => RobInstallManagerUtility.IsValidSystemName(""));
        }
    }
}
