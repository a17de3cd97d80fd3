/*
 * Tests product manifests and distribution folders that RimData builds on disk. RimData.Manifest
 * signs an XML product manifest with a test certificate and can re-encode it, while
 * RimData.Package and RimData.Rpk supply a package listing and the package file it names. The
 * tests pass these folders to ProductDistributionFinder, to
 * ProductDistributionValidator.ValidateRpks and to ProductInformation. They check which manifests
 * are accepted, how package digests are matched and how products compare for equality.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DRAVEVIO.Robotics.RIM;
using SoldeVex;
using Tests.SoldeVex;
using Xunit;

namespace Tests.RIM
{
    /// <summary>Signed product manifests and distribution folders made in the test.</summary>
    internal static class RimData
    {
        /// <summary>
        /// Writes &lt;dir&gt;/&lt;name&gt;.rmf. With digestsChecked the file is UTF-16 big-endian, so its
        /// first byte is 0xFE, the kind whose package digests the validator checks.
        /// </summary>
        public static string Manifest(string dir, string id, string name, string version, string inner = "", bool digestsChecked = false)
        {
            Directory.CreateDirectory(dir);
            var doc = new XmlDocument();
            // The inner markup goes after Description inside Product; Type is the literal AddIn
            // whatever name is given.
            doc.LoadXml($"<Product Id='{id}' Name='{name}' Version='{version}' VersionName='{name}' CompanyUrl='' CreationDate='2026-01-02' " +
                $"Publisher='Pub' Copyright='C' Type='AddIn'><ProductInformation ManifestVersion='1.1'/><Description>{name}</Description>{inner}</Product>");
            // The file is named after name, not id.
            string path = Path.Combine(dir, name + ".rmf");
            DSCreator.SignXML(doc, path, TestCert.Make("Publisher"), null, null, FileType.Pub);
            if (digestsChecked)
            {
                // Only the encoding changes; the text read back is written again unchanged, after
                // signing.
                File.WriteAllText(path, File.ReadAllText(path), Encoding.BigEndianUnicode);
            }
            return path;
        }

        /// <summary>
        /// One feature, media, holding one package; the digest is inserted as given.
        /// </summary>
        public static string Package(string id, string digest) =>
            $"<Family><Features><Feature Id='media'><Package Id='{id}' Digest='{digest}'/></Feature></Features></Family>";

        public static string Rpk(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            // The content includes the name, so each package file differs from the others.
            File.WriteAllText(path, "package " + name);
            return path;
        }
    }

    public class ProductDistributionTests
    {
        [Fact]
        public void FinderListsValidDistributionsAndSkipsRefusedOnes()
        {
            string root = TestCert.TempDir();
            // Written to the parent of the search folder; the last assertion expects products to
            // carry its Title and DisplayVersion as Dist_2.0.
            File.WriteAllText(Path.Combine(root, "manifest.xml"), "<Distribution><Title>Dist</Title><DisplayVersion>2.0</DisplayVersion></Distribution>");
            string search = Path.Combine(root, "search");
            RimData.Manifest(Path.Combine(search, "a"), "IRC.a", "AddA", "1.0.0");
            RimData.Rpk(Path.Combine(search, "a"), "a.rpk");
            RimData.Manifest(Path.Combine(search, "b"), "IRC.b", "AddB", "2.0");
            RimData.Rpk(Path.Combine(search, "b"), "b.rpk");
            // Refused: no rpk; a package whose digest does not match; only a boot server manifest.
            RimData.Manifest(Path.Combine(search, "c"), "IRC.c", "AddC", "1.0");
            // d has its rpk file too, so it is refused only through the digest it lists.
            string d = Path.Combine(search, "d");
            Directory.CreateDirectory(d);
            RimData.Manifest(d, "IRC.d", "AddD", "1.0", RimData.Package("d.rpk", "00"), digestsChecked: true);
            RimData.Rpk(d, "d.rpk");
            // Every manifest has Type AddIn, so e differs from the accepted folders only in its
            // name BootServer, which also names the file BootServer.rmf.
            RimData.Manifest(Path.Combine(search, "e"), "IRC.e", "BootServer", "1.0");
            RimData.Rpk(Path.Combine(search, "e"), "e.rpk");
            // Refused by 005's manifest validator: an open add-in id; a manifest changed after signing.
            RimData.Manifest(Path.Combine(search, "f"), "open.f", "AddF", "1.0");
            RimData.Rpk(Path.Combine(search, "f"), "f.rpk");
            string g = RimData.Manifest(Path.Combine(search, "g"), "IRC.g", "AddG", "1.0");
            // The signed file's Description is changed after signing.
            File.WriteAllText(g, File.ReadAllText(g).Replace(">AddG</Description>", ">AddX</Description>"));
            RimData.Rpk(Path.Combine(search, "g"), "g.rpk");

            // Sorted by name so the assertions do not depend on the order in which the finder
            // returns folders.
            var found = ProductDistributionFinder.GetProductDistribution(search).OrderBy(p => p.Name).ToList();
            // ToString joins name and version with an underscore; of the seven folders only a and
            // b remain.
            Assert.Equal(new[] { "AddA_1.0.0", "AddB_2.0" }, found.Select(p => p.ToString()));
            // Location is the folder holding the manifest, not the manifest file.
            Assert.Equal(Path.Combine(search, "a"), found[0].Location);

            // The same search read as ProductInformation leaves out the same five folders.
            var products = ProductDistributionFinder.GetProductInformationFromDistribution(search).OrderBy(p => p.Id).ToList();
            Assert.Equal(new[] { "IRC.a", "IRC.b" }, products.Select(p => p.Id));
            Assert.All(products, p => Assert.Equal("Dist_2.0", p.DistributionIdentity.ToString()));
        }

        [Fact]
        public void PackageDigestsMustMatchTheirFiles()
        {
            string dir = TestCert.TempDir();
            string rpk = RimData.Rpk(dir, "pkg.rpk");
            // good lists the digest DSUtility.GetRPKDigest computes from the rpk, bad lists
            // another string; both manifests sit in subfolders apart from the rpk, which
            // ValidateRpks receives as a list.
            string good = RimData.Manifest(Path.Combine(dir, "good"), "IRC.g", "Good", "1.0", RimData.Package("pkg.rpk", DSUtility.GetRPKDigest(rpk)));
            string bad = RimData.Manifest(Path.Combine(dir, "bad"), "IRC.b", "Bad", "1.0", RimData.Package("pkg.rpk", "0123"));
            FileInfo[] rpks = { new FileInfo(rpk) };

            // Returns without throwing when the listed digest matches.
            ProductDistributionValidator.ValidateRpks(good, rpks);
            // Called directly, ValidateRpks refuses the bad digest though neither manifest is
            // written with digestsChecked.
            Assert.Throws<InvalidProductDistributionException>(() => ProductDistributionValidator.ValidateRpks(bad, rpks));
            // A package the manifest lists but the file list lacks is refused as well.
            Assert.Throws<InvalidProductDistributionException>(() => ProductDistributionValidator.ValidateRpks(good, new FileInfo[0]));
        }

        [Fact]
        public void ProductsOfOneIdAndVersionAreOneInAHashSet()
        {
            string path = RimData.Manifest(TestCert.TempDir(), "IRC.a", "AddA", "1.0");
            var other = new ProductInformation(path) { Publisher = "Other", Copyright = null };
            Assert.Single(new HashSet<ProductInformation> { new ProductInformation(path), other });
        }
    }
}
