using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SoldeVex
{
    /// <summary>
    /// Signs XML documents
    /// </summary>
    public static class DSCreator
    {
        /// <summary>
        /// Signs the XML digest of the document (DSUtility.GetXMLDigest) into a CMS signature,
        /// stores it PEM encoded in the signature element under the root and saves the document
        /// </summary>
        /// <param name="xmlDoc">Document to sign; its signature element is replaced</param>
        /// <param name="outputPath">Path the signed document is saved to</param>
        /// <param name="signingCertificate">Certificate, with private key, that signs</param>
        /// <param name="secondCertificate">Optional second (licensing) certificate, with private key,
        /// that signs as second signer of the same signature; null for none</param>
        /// <param name="timestampUrl">Optional timestamp server; null for no timestamp</param>
        /// <param name="fileType">Kind of file signed</param>
        public static void SignXML(XmlDocument xmlDoc, string outputPath, X509Certificate2 signingCertificate, X509Certificate2 secondCertificate, Uri timestampUrl, FileType fileType)
        {
            SignedCms signature = new SignedCms(new ContentInfo(DSUtility.GetXMLDigest(xmlDoc)), true);
            signature.ComputeSignature(new CmsSigner(signingCertificate) { IncludeOption = X509IncludeOption.EndCertOnly });
            if (secondCertificate != null)
            {
                // Signers are stored as a sorted set; the description marks the second one.
                CmsSigner secondSigner = new CmsSigner(secondCertificate) { IncludeOption = X509IncludeOption.EndCertOnly };
                secondSigner.SignedAttributes.Add(new Pkcs9DocumentDescription(DSVerifier.SecondSignerDescription));
                signature.ComputeSignature(secondSigner);
            }

            if (timestampUrl != null)
            {
                signature = new DSTimestamper(timestampUrl).Timestamp(signature);
            }

            XmlElement oldSignature = xmlDoc.DocumentElement[XmlSignedXMLGenerator.Signature_NodeName];
            if (oldSignature != null)
            {
                xmlDoc.DocumentElement.RemoveChild(oldSignature);
            }

            XmlElement signatureElement = xmlDoc.CreateElement(XmlSignedXMLGenerator.Signature_NodeName);
            signatureElement.SetAttribute("type", fileType.ToString());
            signatureElement.InnerText = DSUtility.PEMEncode(signature.Encode());
            xmlDoc.DocumentElement.AppendChild(signatureElement);
            xmlDoc.Save(outputPath);
        }
    }
}
