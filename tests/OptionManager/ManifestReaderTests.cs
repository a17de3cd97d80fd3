/*
 * Reads product manifests written by TestManifest, from a file path or a MemoryStream, and checks
 * what each section yields. It uses ProductManifestReader as well as the single-section readers
 * MediaInformation and ProductInformation. The header, product dependencies, packages and rules
 * come from the same Body XML that the other OptionManager tests use, so the expected ids and
 * versions here match it. The last test covers input that the readers refuse by throwing
 * OptionManagerException.
 */
using System.IO;
using System.Linq;
using OptionManager;
using Xunit;

namespace Tests.OptionManager
{
    public class ManifestReaderTests
    {
        [Fact]
        public void ReadsHeaderDependenciesMediaAndRules()
        {
            // Body gives two ProductDependency elements, one feature weld.base with two packages,
            // one Dependencies rule for weld.a and one Conflicts set without an id.
            string path = TestManifest.Write(TestManifest.NewFolder(), "weld.rmf", TestManifest.Xml("dravevio.weld", "Weld", "2.1.0", "AddIn", TestManifest.Body));

            ProductManifestReader reader = ProductManifestReader.ProductManifestFileReader(path);

            // ManifestVersion comes from the Compatibility element (Version 2.0), while
            // ProductManifestVersion below comes from the ProductInformation element (1.2).
            Assert.Equal(new System.Version(2, 0), reader.ManifestVersion);
            Assert.Equal("dravevio.weld", reader.ProductInfo.Id);
            Assert.Equal("Weld", reader.ProductInfo.Name);
            Assert.Equal("2.1.0", reader.ProductInfo.Version);
            Assert.Equal("AddIn", reader.ProductInfo.ProductType);
            Assert.Equal("1.2", reader.ProductInfo.ProductManifestVersion);
            Assert.Equal("Test product", reader.ProductInfo.ProductDescription);
            var dependencies = reader.ProductInfo.ProductDependencyInfo.ToList();
            Assert.Equal(2, dependencies.Count);
            Assert.Equal(("Base", "6.10", "6.99"), (dependencies[0].Name, dependencies[0].MinVersion, dependencies[0].MaxVersion));
            // The Platform list "linux,windows" keeps its order, while the Vision dependency has
            // no Platform attribute and gets VC.
            Assert.Equal(new[] { Platform.LINUX, Platform.WINDOWS }, dependencies[0].PlatformTypes);
            Assert.Equal(new[] { Platform.VC }, dependencies[1].PlatformTypes);
            // Features listed under Family feed only the media section, so FeaturesInfo and
            // CategoriesInfo stay empty for this XML.
            Assert.Empty(reader.FeaturesInfo);
            Assert.Empty(reader.CategoriesInfo);

            // One package only for its platform, one (no Dependency) for all platforms.
            Assert.Equal(new[] { "weldnochoice", "weldall" }, reader.MediaInfo.GetPackages(Platform.NoChoice));
            Assert.Equal(new[] { "weldall" }, reader.MediaInfo.GetPackages(Platform.VC));
            // Each package takes the Id of the Feature element that encloses it.
            Assert.All(reader.MediaInfo.MediaContextInfo, c => Assert.Equal("weld.base", c.FeatureId));

            // The rule is declared for weld.a, so the upper-case lookup shows that ids match
            // without regard to case. RequiredFeature entries become the AND list and
            // OptionalDependency entries the OR list.
            Dependency dependency = reader.RulesInfo.GetDependency("WELD.A");
            Assert.Equal(new[] { "weld.b" }, dependency.DependencyAndFeatures);
            Assert.Equal(new[] { "weld.c", "weld.d" }, dependency.DependencyORFeatures);
            // weld.b is only named inside a rule and has no rule of its own.
            Assert.Null(reader.RulesInfo.GetDependency("weld.b"));
            // A conflict set without an owner: each member conflicts with the others.
            Assert.Equal(new[] { "weld.e" }, reader.RulesInfo.GetConflicts("weld.a").ConflictFeatures);
            Assert.Equal(new[] { "weld.a" }, reader.RulesInfo.GetConflicts("weld.e").ConflictFeatures);
        }

        [Fact]
        public void OneStreamFeedsEveryReader()
        {
            var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(TestManifest.Xml("dravevio.weld", "Weld", "2.1.0", "AddIn", TestManifest.Body)));

            // ProductInformation reads the same stream again after this reader, so a reader that
            // leaves the stream positioned at its end breaks the check below.
            ProductManifestReader reader = ProductManifestReader.ProductManifestFileReader(stream);

            Assert.Equal("Weld", ProductInformation.GetProductInformation(stream).Name);
            Assert.Equal(2, reader.MediaInfo.MediaContextInfo.Count());
            Assert.NotNull(reader.RulesInfo.GetDependency("weld.a"));
        }

        [Fact]
        public void OwnedConflictReachesBothSidesAndMediaKeepsItsProduct()
        {
            string folder = TestManifest.NewFolder();
            string owned = TestManifest.Xml("dravevio.a", "A", "1.0", "AddIn",
                "<Conflicts id=\"a.x\"><RequiredFeature id=\"a.y\"/></Conflicts><PlatformType Id=\"a.pkg\" Dependency=\"common,nospawncheckneeded\"/>");
            ProductManifestReader a = ProductManifestReader.ProductManifestFileReader(TestManifest.Write(folder, "a.rmf", owned));
            // b's manifest has a package outside any Feature and is read with MediaInformation
            // alone.
            MediaInformation b = MediaInformation.GetMediaInformation(TestManifest.Write(folder, "b.rmf", TestManifest.Xml("dravevio.b", "B", "1.0", "AddIn", "<PlatformType Id=\"b\"/>")));

            // With an id attribute the Conflicts element owns a.x and lists a.y, and the rule is
            // still found from either side.
            Assert.Equal(new[] { "a.y" }, a.RulesInfo.GetConflicts("a.x").ConflictFeatures);
            Assert.Equal(new[] { "a.x" }, a.RulesInfo.GetConflicts("a.y").ConflictFeatures);
            // Product-level packages carry their product's name.
            Assert.Equal("A", a.MediaInfo.MediaContextInfo.Single().FeatureId);
            // The comma list without spaces maps word by word to Common and NoSpawnCheckNeeded.
            Assert.Equal(new[] { Platform.Common, Platform.NoSpawnCheckNeeded }, a.MediaInfo.MediaContextInfo.Single().PlatformTypes);
            Assert.Equal("B", b.MediaContextInfo.Single().FeatureId);
        }

        [Fact]
        public void IllegalNameAndBadWildcardAreRefused()
        {
            string folder = TestManifest.NewFolder();
            // The '|' in the product name is refused with a message that starts by quoting the
            // name.
            Assert.StartsWith("Name value We|ld", Assert.Throws<OptionManagerException>(() => ProductManifestReader.ProductManifestFileReader(
                TestManifest.Write(folder, "n.rmf", TestManifest.Xml("dravevio.n", "We|ld", "1.0", "AddIn")))).Message);
            // A '*' inside an id, as in w.*.x, is refused as well.
            Assert.Throws<OptionManagerException>(() => ProductManifestReader.ProductManifestFileReader(
                TestManifest.Write(folder, "w.rmf", TestManifest.Xml("dravevio.w", "W", "1.0", "AddIn", "<Conflicts><RequiredFeature id=\"w.*.x\"/></Conflicts>"))));
            // A Dependency word that is not one of the supported ones refuses the media, not a part of it.
            Assert.Throws<OptionManagerException>(() => MediaInformation.GetMediaInformation(
                TestManifest.Write(folder, "p.rmf", TestManifest.Xml("dravevio.p", "P", "1.0", "AddIn", "<PlatformType Id=\"p\" Dependency=\"common, nospawncheckneeded\"/>"))));
        }
    }
}
