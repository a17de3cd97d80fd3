/*
 * Unit tests of RobInstallManagerUtility's install-order helpers and of RnDFeatureFileParser. The
 * Product helper builds products in memory, each with at most one dependency bounded by an
 * optional minimum and maximum version. These products are passed to ResolveProductDependencies,
 * GetInstallationSequence and GetUnInstallationSequence. The feature-file test writes a small XML
 * file to a temp folder and reads it twice, once with the settings filter and once without.
 */
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.RIM;
using Tests.SoldeVex;
using Xunit;

namespace Tests.RIM
{
    public class InstallOrderTests
    {
        /// <summary>
        /// Builds a product whose ProductIdentity carries the same id as Id; when dependsOn is
        /// given it adds one dependency whose Name equals its Id, and a null min or max leaves that
        /// side of the range unset, as in b's dependency on rw, which sets only a minimum.
        /// </summary>
        private static ProductInformation Product(string id, string version, ProductType type = ProductType.AddIn, string dependsOn = null, string min = null, string max = null)
        {
            var product = new ProductInformation { Id = id, ProductIdentity = new ProductId(id, version), ProductType = type };
            if (dependsOn != null)
            {
                product.ProductDependencyInfo.Add(new ProductDependencyInformation { Id = dependsOn, Name = dependsOn, MinVersion = min, MaxVersion = max });
            }
            return product;
        }

        [Fact]
        public void DependenciesResolveWithinTheirVersionRange()
        {
            var rw = Product("rw", "7.1", ProductType.RobotWare);
            var b = Product("b", "2.0", dependsOn: "rw", min: "7.0");
            var a = Product("a", "1.0", dependsOn: "b", min: "1.0", max: "2.0");

            // Each product comes before the one it depends on; b at 2.0 satisfies a's range 1.0 to
            // 2.0, so a maximum equal to the version is accepted.
            Assert.Equal(new[] { "a", "b", "rw" }, RobInstallManagerUtility.ResolveProductDependencies(new[] { rw, a, b }, new ProductInformation[0]).Select(p => p.Id));
            Assert.Equal(new[] { "x", "y" }, RobInstallManagerUtility.ResolveProductDependencies(
                new[] { Product("x", "1.0", dependsOn: "y", min: "1.0"), Product("y", "1.0", dependsOn: "x", min: "1.0") }, new ProductInformation[0]).Select(p => p.Id));
            // With b passed as the second argument, b drops out of the result, yet rw, which only
            // b depends on, is still listed.
            Assert.Equal(new[] { "a", "rw" }, RobInstallManagerUtility.ResolveProductDependencies(new[] { rw, a, b }, new[] { b }).Select(p => p.Id));
            // Here b is 2.1, above a's maximum of 2.0, and no other b is given, so resolution
            // throws.
            Assert.Throws<ProductNotFoundException>(() => RobInstallManagerUtility.ResolveProductDependencies(new[] { a, Product("b", "2.1") }, new ProductInformation[0]));

            // The RobotWare product moves to the front, while a stays before b although a depends
            // on b.
            Assert.Equal(new[] { "rw", "a", "b" }, RobInstallManagerUtility.GetInstallationSequence(new[] { a, rw, b }).Select(p => p.Id));
            // The BootServer product is left out, and rw goes last.
            Assert.Equal(new[] { "a", "b", "rw" }, RobInstallManagerUtility.GetUnInstallationSequence(new[] { rw, a, Product("bs", "1.0", ProductType.BootServer), b }).Select(p => p.Id));
        }

        [Fact]
        public void RnDFileListsFeaturesAndDropsThoseLeftOutOfSettings()
        {
            string path = Path.Combine(TestCert.TempDir(), "rnd.xml");
            File.WriteAllText(path, "<Features><Feature id='f1'/><Feature id='f2' includeInSettings='false'/><Feature id='f3' includeInSettings='x'/></Features>");

            // Without the flag every feature id is listed, in file order.
            Assert.Equal(new[] { "f1", "f2", "f3" }, RnDFeatureFileParser.GetRnDFeatureFileFeatures(path));
            // With the flag only f2, whose includeInSettings is exactly "false", is dropped; f3,
            // set to "x", stays.
            Assert.Equal(new[] { "f1", "f3" }, RnDFeatureFileParser.GetRnDFeatureFileFeatures(path, true));
        }
    }
}
