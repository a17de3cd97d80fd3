/*
 * Round-trips licence files through the LicenseManager library. Write builds a two-product
 * licence, signs it with a test certificate through LicenseWriter and returns the file path.
 * LicenseReader and License then read that path. The tests check that fields with XML-special
 * characters come back unchanged, how plain and wildcard feature ids match, how repeated files
 * count toward limits, and that altered licences or product ids outside Ns are refused.
 */
using System.IO;
using System.Linq;
using LicenseManager;
using Tests.SoldeVex;
using Xunit;

namespace Tests.LicenseManager
{
    public class LicenseManagerTests
    {
        /// <summary>
        /// Product ids must lie under this namespace; a licence whose product id lies elsewhere
        /// fails to read.
        /// </summary>
        private const string Ns = "http://licensing.vendor.example/Products/";
        // Without namespaces in the certificate, feature ids must start with the fallback namespace.
        private const string F = Ns + "ALL/";

        /// <summary>
        /// Each call writes a new a.rlf in a fresh temp directory, so two calls give two separate
        /// files with equal content.
        /// </summary>
        private static string Write(string productId = Ns + "Arc")
        {
            // The ampersands and angle brackets check that these fields survive writing and
            // reading unchanged.
            var info = new LicenseInformation { Issuer = "A & B <Co>", SiteId = "S&T <1>", SerialNumber = "12-3456&7", CreationDate = "2026-03-15" };
            var arc = new ProductLicense { ProductName = "Arc", ProductVersion = "1.0", ProductId = productId };
            arc.Features.Add(new ProductLicenseFeatureInfo(F + "Arc/Weld", "Weld"));
            arc.Features.Add(new ProductLicenseFeatureInfo(F + "Arc/Opt/", "Options") { IsWildCard = true });
            var spot = new ProductLicense { ProductName = "Spot", ProductVersion = "2.1", ProductId = Ns + "Spot" };
            // A trailing star marks a wildcard; it is read back as Spot/Gun with IsWildCard true.
            spot.Features.Add(new ProductLicenseFeatureInfo(F + "Spot/Gun*", "Gun"));
            info.Products.Add(arc);
            info.Products.Add(spot);
            string path = Path.Combine(TestCert.TempDir(), "a.rlf");
            LicenseWriter.WriteLicense(path, LicenseFileCreationType.Plain, info, TestCert.Make("Licensor"));
            return path;
        }

        [Fact]
        public void WrittenLicenseIsReadBack()
        {
            LicenseInformation read = LicenseReader.ReadLicense(Write());

            Assert.Equal("A & B <Co>", read.Issuer);
            Assert.Equal("S&T <1>", read.SiteId);
            Assert.Equal("12-3456&7", read.SerialNumber);
            Assert.Equal("2026-03-15", read.CreationDateTime);
            Assert.NotNull(read.Guid);
            Assert.Equal(LicenseInformation.LicenseType.ControllerLicense, read.LicenseFileType);
            Assert.Equal(new[] { "Arc:1.0", "Spot:2.1" }, read.Products.Select(p => p.ProductName + ":" + p.ProductVersion));
            // Feature ids come back in the order written across both products, with each wildcard
            // flag as shown.
            Assert.Equal(new[] { F + "Arc/Weld:False", F + "Arc/Opt/:True", F + "Spot/Gun:True" },
                read.Products.SelectMany(p => p.Features).Select(f => f.Id + ":" + f.IsWildCard));
        }

        [Fact]
        public void WildcardsLicensePrefixedIdsAndPlainFeaturesOnlyTheirOwnId()
        {
            var license = new License();
            license.AddLicense(Write());

            // A wildcard licenses every id that starts with its id, so Arc/Opt/Laser and Spot/Gun2
            // pass. The plain Arc/Weld matches only itself.
            Assert.True(license.HasLicense(F + "Arc/Opt/Laser"));
            Assert.True(license.HasLicense(F + "Spot/Gun2"));
            Assert.True(license.HasLicense(F + "Arc/Weld"));
            Assert.False(license.HasLicense(F + "Arc/Weld2"));
            // Matching starts at the beginning of the id, so a prefix put in front of a licensed
            // id fails.
            Assert.False(license.HasLicense("x" + F + "Arc/Opt/Laser"));
            // An id that no feature covers has a limit of 0.
            Assert.Equal(10, license.GetLicenseLimit(F + "Arc/Opt/Laser"));
            Assert.Equal(0, license.GetLicenseLimit("x" + F + "Arc/Weld"));
        }

        [Fact]
        public void SameFileCountsOnceAndAnotherLicenseCountsAgain()
        {
            var license = new License();
            string path = Write();
            license.AddLicense(path);
            license.AddLicense(path);
            // Adding the same path twice still counts as one licence toward the limit.
            Assert.Equal(1, license.GetLicenseLimit(F + "Arc/Weld"));

            license.AddLicense(Write());
            // A second file with the same content counts again, raising the limit to 2 and the
            // number of held licences to two.
            Assert.Equal(2, license.GetLicenseLimit(F + "Arc/Weld"));
            Assert.Equal(2, license.LicensesInformation.Count());
        }

        [Fact]
        public void ChangedOrForeignLicenseFailsValidation()
        {
            string path = Write();
            // Changing the serial number after signing makes ReadLicense throw
            // LicenseManagerException.
            File.WriteAllText(path, File.ReadAllText(path).Replace("12-3456", "12-3457"));
            Assert.Throws<LicenseManagerException>(() => LicenseReader.ReadLicense(path));

            Assert.Throws<LicenseManagerException>(() => LicenseReader.ReadLicense(Write("http://other.example/Arc")));
        }
    }
}
