using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SoldeVex
{
    /// <summary>
    /// Reads and verifies the signatures that DSCreator writes
    /// </summary>
    public static class DSVerifier
    {
        /// <summary>
        /// Description signed by the second (licensing) signer, which tells it from the first
        /// </summary>
        internal const string SecondSignerDescription = "second signer";

        /// <summary>
        /// Verifies the signature of the XML file
        /// </summary>
        /// <param name="path">Path of the signed XML file</param>
        public static void VerifyXMLSignature(string path)
        {
            VerifyXMLSignature(Load(path));
        }

        /// <summary>
        /// Verifies every signer of the document's signature against the document's XML digest,
        /// and a timestamp where the signature has one
        /// </summary>
        /// <param name="xmlDoc">Signed XML document</param>
        /// <exception cref="DSVerificationFailedException">Unsigned, unreadable or changed document</exception>
        public static void VerifyXMLSignature(XmlDocument xmlDoc)
        {
            SignedCms signature = GetXMLSignature(xmlDoc);
            if (signature == null)
            {
                throw new DSVerificationFailedException("The XML document is not signed");
            }

            try
            {
                signature.CheckSignature(true);
            }
            catch (CryptographicException e)
            {
                throw new DSVerificationFailedException("The XML signature does not match the document: " + e.Message, e);
            }

            if (signature.SignerInfos[0].CounterSignerInfos.Count > 0)
            {
                DSTimestamper.GetAndVerifyTimestamp(signature);
            }
        }

        /// <summary>
        /// Gets the signature of the XML file
        /// </summary>
        /// <param name="path">Path of the XML file</param>
        /// <returns>The signature, or null when the file is not signed</returns>
        public static SignedCms GetXMLSignature(string path)
        {
            return GetXMLSignature(Load(path));
        }

        /// <summary>
        /// Gets the signature of the XML document, set up for checking against its XML digest
        /// </summary>
        /// <param name="xmlDoc">XML document</param>
        /// <returns>The signature, or null when the document is not signed</returns>
        public static SignedCms GetXMLSignature(XmlDocument xmlDoc)
        {
            XmlElement signatureElement = xmlDoc.DocumentElement[XmlSignedXMLGenerator.Signature_NodeName];
            if (signatureElement == null)
            {
                return null;
            }

            SignedCms signature = new SignedCms(new ContentInfo(DSUtility.GetXMLDigest(xmlDoc)), true);
            try
            {
                signature.Decode(DSUtility.PEMDecode(signatureElement.InnerText));
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException)
            {
                throw new DSVerificationFailedException("The XML signature cannot be read: " + e.Message, e);
            }
            return signature;
        }

        /// <summary>
        /// Gets the feature-id namespaces that a signer's certificate allows: the UTF-8 other-name
        /// entries of its subject alternative name extension
        /// </summary>
        /// <param name="signature">Signature read by GetXMLSignature</param>
        /// <param name="secondSigner">false for the signing certificate, true for the second
        /// (licensing) certificate</param>
        /// <returns>The namespaces separated by ';', or null when that signer or its extension is absent</returns>
        public static string GetAllowedNamespacesFromSignature(SignedCms signature, bool secondSigner)
        {
            SignerInfo signer = signature?.SignerInfos.Cast<SignerInfo>().FirstOrDefault(info => info.SignedAttributes.Cast<CryptographicAttributeObject>()
                .Any(attribute => attribute.Oid.Value == new Pkcs9DocumentDescription().Oid.Value) == secondSigner);
            if (signer == null || signer.Certificate == null)
            {
                return null;
            }

            X509Extension[] extensions = signer.Certificate.Extensions.OfType<X509SubjectAlternativeNameExtension>().ToArray();
            if (extensions.Length == 0)
            {
                return null;
            }

            return string.Join(";", extensions
                .SelectMany(extension => new DecodedExtension(extension).Entries)
                .Where(entry => entry.Value != null)
                .Select(entry => DSUtility.Utf8DerDecode(entry.Value.Bytes))
                .Where(text => text.Length > 0));
        }

        /// <summary>
        /// Loads an XML file without resolving external entities
        /// </summary>
        private static XmlDocument Load(string path)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            return xmlDoc;
        }
    }
}
