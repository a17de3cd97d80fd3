using System.IO;
using System.Linq;
using AddOptConverterLib;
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
    }
}
