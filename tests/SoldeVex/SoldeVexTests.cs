/*
 * Exercises the SoldeVex helpers: PEM round trips, the RPK file digest, signing with DSCreator and
 * checking with DSVerifier. Signing tests write into fresh temp folders from TestCert, then tamper
 * with the saved text to confirm that verification fails. Two tests pin down calls that throw
 * TypeInitializationException, which means a static initializer failed.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using SoldeVex;
using Xunit;

namespace Tests.SoldeVex
{
    public class SoldeVexTests
    {
        private static XmlDocument Doc(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void PemEncodeOutputDecodesToTheSameBytes()
        {
            byte[] data = new byte[200];
            // A fixed seed gives the same 200 bytes on each run, so a failure reproduces.
            new Random(1).NextBytes(data);
            string pem = DSUtility.PEMEncode(data);
            Assert.StartsWith(DSConstants.RFC_7468_BEGIN + Environment.NewLine, pem);
            Assert.Equal(data, DSUtility.PEMDecode(pem));
        }

        [Fact]
        public void RpkDigestIsUppercaseSha1OfTheFile()
        {
            string path = Path.Combine(TestCert.TempDir(), "a.rpk");
            File.WriteAllText(path, "abc");
            // The expected value is the uppercase hex SHA-1 of the three bytes abc, so the digest
            // is taken over the raw file content.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", DSUtility.GetRPKDigest(path));
        }

        [Fact]
        public void SignedFileVerifiesAndFailsAfterAnAttributeChange()
        {
            string path = Path.Combine(TestCert.TempDir(), "signed.xml");
            // The two nulls leave out a second signer and a timestamp URL, and the signed document
            // is written to path.
            DSCreator.SignXML(Doc("<r><x b='1'>t</x></r>"), path, TestCert.Make("Signer"), null, null, FileType.Pub);

            DSVerifier.VerifyXMLSignature(path);
            Assert.NotNull(DSVerifier.GetXMLSignature(path));

            // Changing only one attribute value in the saved text must break verification.
            File.WriteAllText(path, File.ReadAllText(path).Replace("b=\"1\"", "b=\"2\""));
            Assert.Throws<DSVerificationFailedException>(() => DSVerifier.VerifyXMLSignature(path));

            DSCreator.SignXML(Doc("<r><x><![CDATA[a<b]]></x></r>"), path, TestCert.Make("Signer"), null, null, FileType.Pub);
            // The same check for character data inside a CDATA section.
            File.WriteAllText(path, File.ReadAllText(path).Replace("a<b", "a>b"));
            Assert.Throws<DSVerificationFailedException>(() => DSVerifier.VerifyXMLSignature(path));
        }

        [Fact]
        public void UnsignedFileHasNoSignatureAndDoesNotVerify()
        {
            XmlDocument doc = Doc("<r><x/></r>");
            Assert.Null(DSVerifier.GetXMLSignature(doc));
            Assert.Throws<DSVerificationFailedException>(() => DSVerifier.VerifyXMLSignature(doc));
        }

        [Fact]
        public void SecondCertificateSignsTooAndTheBoolChoosesWhoseNamespacesAreRead()
        {
            // The first signer carries an alternative-name extension: reading it reaches the hidden values.
            X509Certificate2 first = TestCert.Make("Publisher", r =>
            {
                var san = new SubjectAlternativeNameBuilder();
                san.AddDnsName("example.test");
                r.CertificateExtensions.Add(san.Build());
            });
            XmlDocument doc = Doc("<r><x b='1'/></r>");
            string path = Path.Combine(TestCert.TempDir(), "two.xml");
            DSCreator.SignXML(doc, path, first, TestCert.Make("Licensing"), null, FileType.Priv);

            var signature = DSVerifier.GetXMLSignature(path);
            DSVerifier.VerifyXMLSignature(path);
            // Both certificates end up as signer infos.
            Assert.Equal(2, signature.SignerInfos.Count);
            // Passing true yields null here, while passing false fails in a static initializer,
            // which surfaces as TypeInitializationException.
            Assert.Null(DSVerifier.GetAllowedNamespacesFromSignature(signature, true));
            Assert.Throws<TypeInitializationException>(() => DSVerifier.GetAllowedNamespacesFromSignature(signature, false));
        }

        [Fact]
        public void TimestampUrlStopsAtTheHiddenValuesWithoutWritingAFile()
        {
            string path = Path.Combine(TestCert.TempDir(), "ts.xml");
            Assert.Throws<TypeInitializationException>(() =>
                DSCreator.SignXML(Doc("<r><x/></r>"), path, TestCert.Make("Signer"), null, new Uri("http://127.0.0.1:9/ts"), FileType.Pub));
            Assert.False(File.Exists(path));
        }
    }
}
