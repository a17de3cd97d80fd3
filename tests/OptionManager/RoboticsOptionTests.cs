/*
 * Drives RoboticsOption through its two selection paths. SelectFeature and SetFeature return an
 * OptionSelectionResult with a SelectionStatus, while SetOption and UnSetOption return a
 * DPResponse whose tokens list AND, OR and conflicting options. Each test first adds product
 * manifests, whose dependency and conflict rules are read from the XML. It then registers the
 * feature ids with TestManifest.AddFeature under the product's reader index, since the rules alone
 * register no features. The last tests cover package lookup by platform and product, product
 * membership of an option, and the version range of product dependencies.
 */
using System.Collections.Generic;
using System.Linq;
using OptionManager;
using Xunit;

namespace Tests.OptionManager
{
    // RoboticsOption keeps the selected options in static state that every new instance clears.
    [Collection("RoboticsOption")]
    public class RoboticsOptionTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes its manifests into its own
        /// temporary folder.
        /// </summary>
        private readonly string folder = TestManifest.NewFolder();

        /// <summary>A Weld product whose conflict rule pairs the weld_tool category with weld.e, and the given system features.</summary>
        private RoboticsOption CategoryConflict(params string[] ids)
        {
            var category = new RoboticsOption();
            // The conflict set names weld_tool_none and never names weld_tool_a or weld_tool_b
            // directly.
            category.AddProduct(TestManifest.Write(folder, "category.rmf", TestManifest.Xml("weld", "Weld", "2.1.0", "AddIn",
                "<Conflicts><RequiredFeature id=\"weld_tool_none\"/><RequiredFeature id=\"weld.e\"/></Conflicts>")));
            foreach (string id in ids)
            {
                TestManifest.AddFeature(category, 0, id, FeatureType.System);
            }
            return category;
        }

        [Fact]
        public void SelectFeatureFollowsRules()
        {
            // Before any product is added the lookup's own error reaches the caller.
            var empty = new RoboticsOption();
            Assert.Throws<OptionManagerException>(() => empty.SelectFeature(new Feature("weld.a", 0)));
            Assert.Throws<OptionManagerException>(() => empty.SetFeature(new Feature("weld.a", 0)));

            var option = new RoboticsOption();
            option.AddProduct(TestManifest.Write(folder, "weld.rmf", TestManifest.Xml("weld", "Weld", "2.1.0", "AddIn", TestManifest.Body)));
            foreach (string id in new[] { "weld.a", "weld.b", "weld.c", "weld.d", "weld.e" })
            {
                TestManifest.AddFeature(option, 0, id, FeatureType.System);
            }
            TestManifest.AddFeature(option, 0, "weld.r", FeatureType.Robot);

            // weld.b has no rule of its own, so selecting it succeeds at once.
            Assert.Equal(SelectionStatus.SelectionOk, option.SelectFeature(new Feature("weld.b", 0)).Status);
            // weld.a requires weld.b and one of weld.c or weld.d, and the result lists both
            // groups. As the final list shows, weld.a still ends up selected.
            OptionSelectionResult dependent = option.SelectFeature(new Feature("weld.a", 0));
            Assert.Equal(SelectionStatus.FoundDependencies, dependent.Status);
            Assert.Equal(new[] { "weld.b" }, dependent.AndFeatures);
            Assert.Equal(new[] { "weld.c", "weld.d" }, dependent.OrFeatures);
            // weld.e shares the ownerless conflict set with weld.a, which is now selected, so
            // weld.e is refused and not added.
            OptionSelectionResult conflicting = option.SelectFeature(new Feature("weld.e", 0));
            Assert.Equal(SelectionStatus.FoundConflicts, conflicting.Status);
            Assert.Equal(new[] { "weld.a" }, conflicting.ConflictFeatures);
            Assert.Equal(SelectionStatus.SelectionOk, option.SelectFeature(new Feature("weld.r", 4)).Status);
            // Selecting weld.b a second time fails.
            Assert.Equal(SelectionStatus.SelectionFail, option.SelectFeature(new Feature("weld.b", 0)).Status);
            // weld.x was never registered: SelectFeature fails and SetFeature reports SelectionOk,
            // yet weld.x is absent from the list checked next.
            Assert.Equal(SelectionStatus.SelectionFail, option.SelectFeature(new Feature("weld.x", 0)).Status);
            Assert.Equal(SelectionStatus.SelectionOk, option.SetFeature(new Feature("weld.x", 0)).Status);
            // The selected list keeps the order of successful selections and pairs each id with
            // its robot number, and neither weld.e nor weld.x is in it.
            Assert.Equal(new[] { ("weld.b", 0), ("weld.a", 0), ("weld.r", 4) }, option.SelectedFeatures.Select(f => (f.FeatureId, f.RobotNumber)));

            // A system feature chosen for a robot is kept once, in the shared list.
            var selection = new DependencySelection(new Stack<Feature>(new[] { new Feature("weld.c", 2) }));
            option.SetFeature(selection);
            option.SetFeature(selection);
            Assert.Single(option.SelectedFeatures, f => f.FeatureId == "weld.c");

            // An entry ending "_none" stands for the features of its category only.
            RoboticsOption category = CategoryConflict("weld_tool_a", "weld.b", "weld.e");
            Assert.Equal(SelectionStatus.SelectionOk, category.SelectFeature(new Feature("weld.b", 0)).Status);
            Assert.Equal(SelectionStatus.SelectionOk, category.SelectFeature(new Feature("weld_tool_a", 0)).Status);
            // weld_tool_none stands here for weld_tool_a, which is reported as weld.e's conflict,
            // while the earlier weld.b is not.
            Assert.Equal(new[] { "weld_tool_a" }, category.SelectFeature(new Feature("weld.e", 0)).ConflictFeatures);
        }

        [Fact]
        public void SetOptionAddsDependenciesAndResolvesConflicts()
        {
            var option = new RoboticsOption();
            option.AddProduct(TestManifest.Write(folder, "weld.rmf", TestManifest.Xml("weld", "Weld", "2.1.0", "AddIn", TestManifest.Body)));
            foreach (string id in new[] { "weld.a", "weld.b", "weld.c", "weld.d", "weld.e" })
            {
                TestManifest.AddFeature(option, 0, id, FeatureType.System);
            }

            // The AND dependency weld.b is selected along with weld.a at once, while the OR choice
            // between weld.c and weld.d is left to the user.
            DPResponse added = option.SetOption(new SystemOption { OptionID = "weld.a" });
            Assert.Equal(ResponseStatus.DPUserChoiceRequired, added.DPResponseState);
            Assert.Equal(new[] { "weld.b" }, added.GetAndToken().GetOptions().Select(o => o.OptionID));
            Assert.Equal(new[] { "weld.c", "weld.d" }, added.GetOrToken().GetOptions().Select(o => o.OptionID));
            Assert.Equal(new[] { "weld.a", "weld.b" }, option.SelectedSystemOptions.Select(o => o.OptionID));

            // weld.e conflicts with weld.a, and after this response no system option stays
            // selected: not weld.a, weld.b or weld.e.
            DPResponse conflicting = option.SetOption(new SystemOption { OptionID = "weld.e" });
            Assert.Equal(ResponseStatus.Conflict, conflicting.DPResponseState);
            Assert.Equal(new[] { "weld.a" }, conflicting.GetConflictToken().GetOptions().Select(o => o.OptionID));
            Assert.Empty(option.SelectedSystemOptions);

            // Rules naming one feature in two cases, and a wildcard rule that matches no feature.
            option.AddProduct(TestManifest.Write(folder, "tool.rmf", TestManifest.Xml("tool", "Tool", "1.0", "AddIn",
                "<Dependencies><Feature id=\"tool.a\"><RequiredFeature id=\"tool.b\"/><RequiredFeature id=\"tool.c\"/></Feature>" +
                "<Feature id=\"tool.c\"><RequiredFeature id=\"tool.B\"/></Feature>" +
                "<Feature id=\"tool.f\"><RequiredFeature id=\"tool.*\"/></Feature></Dependencies>")));
            foreach (string id in new[] { "tool.a", "tool.b", "tool.c", "tool.f" })
            {
                TestManifest.AddFeature(option, 1, id, FeatureType.System);
            }
            DPResponse tool = option.SetOption(new SystemOption { OptionID = "tool.a" });
            // tool.c requires tool.B, which differs from tool.b only in case, and the AND token
            // still holds tool.b once.
            Assert.Equal(new[] { "tool.b", "tool.c" }, tool.GetAndToken().GetOptions().Select(o => o.OptionID));
            Assert.Equal(ResponseStatus.DPUserChoiceNotRequired, option.SetOption(new SystemOption { OptionID = "tool.f" }).DPResponseState);
            // The null-conditional makes a null response fail the comparison instead of throwing,
            // and the unset option also leaves the selected list.
            Assert.Equal(ResponseStatus.NoDP, option.UnSetOption(new SystemOption { OptionID = "tool.f" })?.DPResponseState);
            Assert.DoesNotContain(option.SelectedSystemOptions, o => o.OptionID == "tool.f");

            // An entry ending "_none" stands for every feature of its category, on either side.
            RoboticsOption category = CategoryConflict("weld_tool_a", "weld_tool_b", "weld.e");
            // With no weld_tool feature selected, weld.e has nothing to conflict with.
            Assert.Equal(ResponseStatus.NoDP, category.SetOption(new SystemOption { OptionID = "weld.e" }).DPResponseState);
            // Setting weld_tool_b reports weld.e as its conflict through the weld_tool_none entry.
            DPResponse toolClicked = category.SetOption(new SystemOption { OptionID = "weld_tool_b" });
            Assert.Equal(ResponseStatus.Conflict, toolClicked.DPResponseState);
            Assert.Equal(new[] { "weld.e" }, toolClicked.GetConflictToken().GetOptions().Select(o => o.OptionID));
            // weld_tool_a sets without a conflict, so weld.e did not stay selected after the
            // previous conflict.
            Assert.Equal(ResponseStatus.NoDP, category.SetOption(new SystemOption { OptionID = "weld_tool_a" }).DPResponseState);
            DPResponse toolSelected = category.SetOption(new SystemOption { OptionID = "weld.e" });
            Assert.Equal(ResponseStatus.Conflict, toolSelected.DPResponseState);
            // Only weld_tool_a is listed, so weld_tool_b was not kept after its own conflict
            // either.
            Assert.Equal(new[] { "weld_tool_a" }, toolSelected.GetConflictToken().GetOptions().Select(o => o.OptionID));
        }

        [Fact]
        public void TokenHoldsOneOptionPerId()
        {
            // Two distinct Option objects with the same OptionID give one entry, and removing the
            // first object empties the token.
            var token = new Token();
            var plain = new Option { OptionID = "weld.a" };
            token.AddOption(plain);
            token.AddOption(new Option { OptionID = "weld.a" });
            Assert.Single(token.GetOptions());
            token.RemoveOption(plain);
            Assert.Empty(token.GetOptions());
        }

        [Fact]
        public void PackagesAndOptionsComeFromTheirProduct()
        {
            var option = new RoboticsOption();
            // Two features have a package each, and only weld.base is registered and selected
            // below.
            option.AddProduct(TestManifest.Write(folder, "weld.rmf", TestManifest.Xml("weld", "Weld", "2.1.0", "AddIn",
                "<Family><Features><Feature Id=\"weld.base2\"><Package Id=\"weld2\" Digest=\"d1\"/></Feature>" +
                "<Feature Id=\"weld.base\"><Package Id=\"weldall\" Digest=\"d2\"/></Feature></Features></Family>")));
            TestManifest.AddFeature(option, 0, "weld.base", FeatureType.System);
            Assert.Equal(SelectionStatus.SelectionOk, option.SelectFeature(new Feature("weld.base", 0)).Status);

            // A package without Dependency is common to every platform.
            Assert.Equal("weldall", option.GetRobotPackage("weld.base", Platform.WINDOWS));
            // weld2 belongs to weld.base2, which is not selected, so only weldall is listed.
            Assert.Equal(new[] { "weldall" }, option.GetRobotPackages(Platform.WINDOWS));
            Assert.Equal(new[] { "weldall" }, option.GetRobotPackages(Platform.WINDOWS, new ProductId("weld", "2.1.0")));
            // A ProductId naming the product "weld" keeps its packages, while the truncated "Wel"
            // matches none.
            Assert.Empty(option.GetRobotPackages(Platform.WINDOWS, new ProductId("Wel", "2.1.0")));

            Assert.True(option.IsOptionFromProduct(new ProductId("Weld", "2.1.0"), "weld.base"));
            // The product's version is 2.1.0. With the last argument false a different version is
            // accepted, while the default call throws.
            Assert.True(option.IsOptionFromProduct(new ProductId("Weld", "3.0"), "weld.base", false));
            Assert.Throws<OptionManagerException>(() => option.IsOptionFromProduct(new ProductId("Weld", "3.0"), "weld.base"));
        }

        [Fact]
        public void ProductDependenciesNeedAddedProductsInRange()
        {
            var option = new RoboticsOption();
            option.AddProduct(TestManifest.Write(folder, "weld.rmf", TestManifest.Xml("dravevio.weld", "Weld", "2.1.0", "AddIn", TestManifest.Body)));
            // Base 6.9 is added, but compared as versions 6.9 lies below MinVersion 6.10 (minor 9
            // < 10), so Base is still reported for linux.
            option.AddProduct(TestManifest.Write(folder, "base.rmf", TestManifest.Xml("dravevio.base", "Base", "6.9", "base")));

            // Vision is never added, and its dependency applies only to VC.
            Assert.Equal(new[] { "Vision" }, option.GetProductDependency(Platform.VC).Select(d => d.Name));
            Assert.Equal(new[] { "Base" }, option.GetProductDependency(Platform.LINUX).Select(d => d.Name));

            var inRange = new RoboticsOption();
            inRange.AddProduct(TestManifest.Write(folder, "weld.rmf", TestManifest.Xml("dravevio.weld", "Weld", "2.1.0", "AddIn", TestManifest.Body)));
            // Base 6.99 equals MaxVersion and Vision 1.0 equals MinVersion, so both bounds are
            // inclusive and nothing is reported missing.
            inRange.AddProduct(TestManifest.Write(folder, "base2.rmf", TestManifest.Xml("dravevio.base", "Base", "6.99", "base")));
            inRange.AddProduct(TestManifest.Write(folder, "vision.rmf", TestManifest.Xml("dravevio.vision", "Vision", "1.0", "AddIn")));
            Assert.False(inRange.HasProductDependency(Platform.VC));
            Assert.False(inRange.HasProductDependency(Platform.WINDOWS));
            // Adding a product whose id and version have already been added throws.
            Assert.Throws<OptionManagerException>(() => inRange.AddProduct(TestManifest.Write(folder, "vision2.rmf", TestManifest.Xml("dravevio.vision", "Vision", "1.0", "AddIn"))));
        }
    }
}
