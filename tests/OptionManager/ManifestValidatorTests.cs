/*
 * Signs manifests built by TestManifest with a test certificate through DSCreator.SignXML and runs
 * ProductManifestValidator over them. Passing means no exception, rule breaks throw
 * InvalidProductManifestException, and a path without the .rmf extension throws ArgumentException.
 * A last test checks Utility.Clone.
 */
using System;
using System.IO;
using System.Xml;
using OptionManager;
using SoldeVex;
using Xunit;

namespace Tests.OptionManager
{
    public class ManifestValidatorTests
    {
        private readonly string folder = TestManifest.NewFolder();

        /// <summary>
        /// Builds the manifest with the given id and body, signs it into &lt;id&gt;.rmf in this
        /// instance's folder and returns that path.
        /// </summary>
        private string Signed(string id, string body)
        {
            var doc = new XmlDocument();
            doc.LoadXml(TestManifest.Xml(id, "Weld", "2.1.0", "AddIn", body));
            string path = Path.Combine(folder, id + ".rmf");
            DSCreator.SignXML(doc, path, Tests.SoldeVex.TestCert.Make("Manifest signer"), null, null, FileType.Pub);
            return path;
        }

        [Fact]
        public void SignedManifestValidatesAndChangedOneIsRefused()
        {
            string path = Signed("IRC.weld", TestManifest.Body);

            ProductManifestValidator.ValidateProductManifest(path);

            // Changing one attribute value after signing is enough for the validator to refuse the
            // file.
            File.WriteAllText(path, File.ReadAllText(path).Replace("MinVersion=\"6.10\"", "MinVersion=\"6.11\""));
            Assert.Throws<InvalidProductManifestException>(() => ProductManifestValidator.ValidateProductManifest(path));
        }

        [Fact]
        public void ManifestsBreakingTheRulesAreRefused()
        {
            // Another publisher's id needs a signer allowed to sign it.
            Assert.Throws<InvalidProductManifestException>(() => ProductManifestValidator.ValidateProductManifest(Signed("dravevio.weld", "")));
            // An unsigned manifest is refused.
            Assert.Throws<InvalidProductManifestException>(() => ProductManifestValidator.ValidateProductManifest(
                TestManifest.Write(folder, "u.rmf", TestManifest.Xml("dravevio.u", "U", "1.0", "AddIn"))));
            // A dependency with MaxVersion but no MinVersion is refused, and so is one whose
            // MinVersion 7.0 lies above its MaxVersion 6.10.
            Assert.Throws<InvalidProductManifestException>(() => ProductManifestValidator.ValidateProductManifest(
                Signed("IRC.nomin", "<ProductDependency Name=\"Base\" MaxVersion=\"7.0\"/>")));
            Assert.Throws<InvalidProductManifestException>(() => ProductManifestValidator.ValidateProductManifest(
                Signed("IRC.range", "<ProductDependency Name=\"Base\" MinVersion=\"7.0\" MaxVersion=\"6.10\"/>")));
            Assert.Throws<ArgumentException>(() => ProductManifestValidator.ValidateProductManifest(
                TestManifest.Write(folder, "m.txt", TestManifest.Xml("IRC.m", "M", "1.0", "AddIn"))));
        }

        [Fact]
        public void CloneCopiesThroughBinaryFormatter()
        {
            var queue = new System.Collections.Generic.Queue<string>(new[] { "a", "b" });
            // The dequeue on the source after cloning leaves the copy with both items, so Clone
            // returns a separate object.
            var copy = Utility.Clone(queue);
            queue.Dequeue();
            Assert.Equal(new[] { "a", "b" }, copy);
        }
    }
}
