using System.Linq;
using OptionManager;
using Xunit;

namespace Tests.OptionManager
{
    // RoboticsOption keeps the selected options in static state that every new instance clears.
    [Collection("RoboticsOption")]
    public class SelectionResolverTests
    {
        // t ORs x; x ORs y1..y4; y1 ANDs c; c ORs p, q; y2 ORs z1, z2; y3 ORs z3; z3 ANDs c;
        // y4 ORs z4; z4 ORs w1, w2; a ANDs y2, c; e ANDs f, h; f ANDs g; g ANDs y2; h ANDs c;
        // e2 ANDs f2; f2 ANDs g2; g2 ANDs y2, c.
        private const string Rules = "<Dependencies>" +
            "<Feature id=\"sr.t\"><OptionalDependency id=\"sr.x\"/></Feature>" +
            "<Feature id=\"sr.x\"><OptionalDependency id=\"sr.y1\"/><OptionalDependency id=\"sr.y2\"/><OptionalDependency id=\"sr.y3\"/><OptionalDependency id=\"sr.y4\"/></Feature>" +
            "<Feature id=\"sr.y1\"><RequiredFeature id=\"sr.c\"/></Feature>" +
            "<Feature id=\"sr.c\"><OptionalDependency id=\"sr.p\"/><OptionalDependency id=\"sr.q\"/></Feature>" +
            "<Feature id=\"sr.y2\"><OptionalDependency id=\"sr.z1\"/><OptionalDependency id=\"sr.z2\"/></Feature>" +
            "<Feature id=\"sr.y3\"><OptionalDependency id=\"sr.z3\"/></Feature>" +
            "<Feature id=\"sr.z3\"><RequiredFeature id=\"sr.c\"/></Feature>" +
            "<Feature id=\"sr.y4\"><OptionalDependency id=\"sr.z4\"/></Feature>" +
            "<Feature id=\"sr.z4\"><OptionalDependency id=\"sr.w1\"/><OptionalDependency id=\"sr.w2\"/></Feature>" +
            "<Feature id=\"sr.a\"><RequiredFeature id=\"sr.y2\"/><RequiredFeature id=\"sr.c\"/></Feature>" +
            "<Feature id=\"sr.e\"><RequiredFeature id=\"sr.f\"/><RequiredFeature id=\"sr.h\"/></Feature>" +
            "<Feature id=\"sr.f\"><RequiredFeature id=\"sr.g\"/></Feature>" +
            "<Feature id=\"sr.g\"><RequiredFeature id=\"sr.y2\"/></Feature>" +
            "<Feature id=\"sr.h\"><RequiredFeature id=\"sr.c\"/></Feature>" +
            "<Feature id=\"sr.e2\"><RequiredFeature id=\"sr.f2\"/></Feature>" +
            "<Feature id=\"sr.f2\"><RequiredFeature id=\"sr.g2\"/></Feature>" +
            "<Feature id=\"sr.g2\"><RequiredFeature id=\"sr.y2\"/><RequiredFeature id=\"sr.c\"/></Feature>" +
            "</Dependencies>";

        private static RoboticsOption NewOption()
        {
            var option = new RoboticsOption();
            option.AddProduct(TestManifest.Write(TestManifest.NewFolder(), "sr.rmf", TestManifest.Xml("sr", "Sr", "1.0", "AddIn", Rules)));
            foreach (string id in "t x y1 y2 y3 y4 c p q z1 z2 z3 z4 w1 w2 a e f g h e2 f2 g2".Split(' '))
            {
                TestManifest.AddFeature(option, 0, "sr." + id, FeatureType.System);
            }
            return option;
        }

        /// <summary>The selections offered for the feature, each from the first pushed to the last.</summary>
        private static string[] Selections(RoboticsOption option, string id)
        {
            return SelectionResolver.BuildSelections(option, option.GetDependency(id, 0), 0).DependencySelections
                .Select(s => string.Join(" ", s.Selection.Reverse().Select(f => f.FeatureId.Substring(3)))).ToArray();
        }

        [Fact]
        public void NestedOrRulesGiveOneChoicePerSelection()
        {
            Assert.Equal(new[]
            {
                "t x y1 c", "t x y1 c p", "t x y1 c q",
                "t x y2 z1", "t x y2 z2",
                "t x y3 z3 c", "t x y3 z3 c p", "t x y3 z3 c q",
                "t x y4 z4 w1", "t x y4 z4 w2",
            }, Selections(NewOption(), "sr.t"));
        }

        [Fact]
        public void AndClosureTakesOneChoiceOfEveryOrRule()
        {
            RoboticsOption option = NewOption();
            foreach (string closure in new[] { "a y2 c", "e f g y2 h c", "e2 f2 g2 y2 c" })
            {
                string[] selections = Selections(option, "sr." + closure.Split(' ')[0]);
                foreach (string choices in new[] { "z1 p", "z1 q", "z2 p", "z2 q" })
                {
                    Assert.Contains(closure + " " + choices, selections);
                }
                Assert.All(selections, s => Assert.StartsWith(closure, s));
                Assert.DoesNotContain(selections, s => s.Contains("z1") && s.Contains("z2") || s.Contains(" p") && s.Contains(" q"));
            }
        }
    }
}
