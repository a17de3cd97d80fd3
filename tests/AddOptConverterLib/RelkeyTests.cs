using System.IO;
using System.Linq;
using System.Text;
using AddOptConverterLib;
using DRAVEVIO.Robotics.Packaging;
using Xunit;

namespace Tests.AddOptConverterLib
{
    public class RelkeyTests
    {
        internal const string RelkeyText =
            "# a comment line\n" +
            "title Demo\n" +
            "owner Someone\n" +
            "optTools \"Tools\" Category=Robot\n" +
            "optTools 1,1 \"Alpha\" alpha.dat xsub1\n" +
            "optTools 0,1 \"Beta\" beta.dat\n" +
            "&sub1\n" +
            "subExtra \"Extras\"\n" +
            "subExtra 1,0,f \"Gamma\" gamma.dat\n";

        [Fact]
        public void ReadFrom_ReadsMainGroupSubGroupAndParentLinks()
        {
            string dir = Path.Combine(Path.GetTempPath(), "relkey-read-" + System.Guid.NewGuid());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "demo.relkey");
            File.WriteAllText(path, RelkeyText);

            Relkey relkey = Relkey.ReadFrom(path);

            Assert.Equal("Demo", relkey.Info.Title);
            Assert.Equal("Someone", relkey.Info.Owner);
            var groups = relkey.Groups.ToList();
            Assert.Equal(2, groups.Count);
            RelkeyGroup main = groups[0], sub = groups[1];
            Assert.True(main.IsMainGroup);
            Assert.Equal("Tools", main.DisplayName);
            Assert.Equal("robot.", main.Category);
            Assert.Equal(new[] { "Alpha", "Beta" }, main.Items.Select(i => i.DisplayName));
            Assert.Equal("sub1", main.Items[0].SubGroupRefenceId);
            Assert.True(main.Items[0].Constraints.IsDefaultSelected && main.Items[0].Constraints.IsMutualOption);
            Assert.False(main.Items[1].HasSubGroup);
            Assert.True(sub.IsSubGroup);
            Assert.Equal("sub1", sub.SubGroupId);
            Assert.True(sub.Items[0].Constraints.IsFreeOption);
            Assert.Same(main.Items[0], Assert.Single(sub.ParentItems));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Convert_GivesFeaturesKeyDataDependenciesAndConflict()
        {
            string dir = Path.Combine(Path.GetTempPath(), "relkey-convert-" + System.Guid.NewGuid());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "alpha.dat"), "# data\n-id AlphaKey -key 42\n");
            File.WriteAllText(Path.Combine(dir, "gamma.dat"), "-id GammaDir -key -path some/dir\n");

            ProductManifest manifest = new RelkeyConverter(Relkey.ReadFrom(new MemoryStream(Encoding.ASCII.GetBytes(RelkeyText))), dir).Convert();

            Assert.Equal("Demo", manifest.Product.Name);
            Assert.Equal(new[] { "extra.gamma", "tools.alpha", "tools.beta" }, manifest.Features.Select(f => f.Identity));
            ProductManifestFeature alpha = manifest.Features[1], gamma = manifest.Features[0];
            Assert.True(alpha.RequiresLicense && alpha.IsDefaultSelected && !alpha.IsSelectionLocked);
            Assert.False(gamma.RequiresLicense);
            var alphaData = Assert.Single(alpha.FeatureData);
            Assert.Equal(("AlphaKey", "42"), (alphaData.Key, alphaData.Value));
            Assert.Equal("-path \"some/dir\"", Assert.Single(gamma.FeatureData).Value);
            Assert.Equal(new[] { "extra.gamma>tools.alpha", "tools.alpha>extra.gamma" },
                manifest.Rules.Dependencies.Select(d => d.FeatureId + ">" + string.Join(",", d.AllFeaturesReferencies.Select(r => r.FeatureId))));
            Assert.Equal(new[] { "tools.alpha", "tools.beta" }, Assert.Single(manifest.Rules.Conflicts).FeaturesReferencies.Select(r => r.FeatureId));
            ProductManifestCategory category = Assert.Single(manifest.Categories);
            Assert.Equal("Demo Features", category.Name);
            ProductManifestGroup tools = Assert.Single(category.Groups);
            Assert.Equal(new[] { "tools.alpha", "tools.beta" }, tools.Features.Select(f => f.FeatureId));
            Assert.Equal("extra.gamma", Assert.Single(Assert.Single(tools.Features[0].Groups).Features).FeatureId);
            Directory.Delete(dir, true);
        }
    }
}
