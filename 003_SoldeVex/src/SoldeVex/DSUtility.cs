using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace SoldeVex
{

    /// <summary>
    /// Utility Class for common functions
    /// </summary>
    public static class DSUtility
    {
        /// <summary>
        /// Gets the signing certificates
        /// that have their private key available
        /// and the certificate is within validity period
        /// from the Local User store
        /// </summary>
        /// <returns>List of certificates or empty list if
        /// no signing certificates is found</returns>
        public static X509Certificate2[] GetSigningCertificatesFromStore()
        {
            // "MY" is the current user's personal store.
            return GetSigningCertificatesFromStore("MY", false);
        }

        /// <summary>
        /// Gets the signing certificates
        /// that have their private key available
        /// and the certificate is within validity period
        /// from the given certificate store
        /// </summary>
        /// <param name="storeName">Name of the Certificate store to search</param>
        /// <param name="useMachineStore">Should search from machine store or local user store</param>
        /// <returns>List of certificates or empty list if
        /// no signing certificates is found</returns>
        public static X509Certificate2[] GetSigningCertificatesFromStore(string storeName, bool useMachineStore)
        {
            X509Store keyStore = null;
            X509Certificate2[] foundCerts = new X509Certificate2[0];
            try
            {
                // Open the desired store.
                keyStore = new X509Store(storeName, useMachineStore ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);

                // Read the certificates
                keyStore.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);

                // Fetch the certificates that have private key and they are within their validaty period NOW (as defined by the local windows 'timezone')
                foundCerts = keyStore.Certificates.OfType<X509Certificate2>().Where(cert => cert.HasPrivateKey && DateTime.Now.CompareTo(cert.NotBefore) >= 0 && DateTime.Now.CompareTo(cert.NotAfter) <= 0).ToArray();
            }
            finally
            {
                // The store is closed even when opening or filtering throws. The exception still
                // reaches the caller.
                if (keyStore != null)
                {
                    keyStore.Close();
                }
            }

            return foundCerts;
        }

        /// <summary>
        /// Gets the XML Digest
        /// </summary>
        /// <param name="xmlData">XML Data for digest calculation</param>
        /// <returns>SHA1 Digest</returns>
        public static byte[] GetXMLDigest(XmlDocument xmlData)
        {
            // Any change to what is appended, or in what order, changes every digest, and digests
            // made earlier will no longer match.
            StringBuilder nameValuePairs = new StringBuilder();

            // The document must have a root element. With no root, the traversal is handed null.
            ReadXmlElements(xmlData.DocumentElement, nameValuePairs);

            SHA1 hash = SHA1.Create();
            hash.Initialize();
            return hash.ComputeHash(Encoding.UTF8.GetBytes(nameValuePairs.ToString()));
        }

        /// <summary>
        /// Gets the RPK hash
        /// </summary>
        /// <param name="rpkFilePath">RPK file path</param>
        /// <returns>SHA1 hash of the RPK file</returns>
        public static string GetRPKDigest(string rpkFilePath)
        {
            byte[] hashValue;
            // FileShare.Read lets other readers open the file while it is hashed but keeps writers
            // out.
            using (FileStream rpkFileStream = new FileStream(rpkFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                SHA1 sha1 = SHA1.Create();
                sha1.Initialize();
                hashValue = sha1.ComputeHash(rpkFileStream);
            }
            // This gives 40 uppercase hex characters for a SHA1 hash.
            return hashValue.AsHexString();
        }

        /// <summary>
        /// Performs the PEM (Privacy Enhanced Mail) style encoding
        /// of the given byte array
        /// </summary>
        /// <param name="pkcs7">Data to be encoded</param>
        /// <returns>PEM encoded data as string</returns>
        public static string PEMEncode(byte[] pkcs7)
        {
            // RFC 7468 defines the textual encoding of cryptographic data structures (textual encoding specified in RFC 7468) 
            const string BEGIN = "-----BEGIN CMS-----";
            const string END = "-----END CMS-----";

            StringBuilder signedFile = new StringBuilder();
            signedFile.AppendLine(BEGIN);

            string base64Data = Convert.ToBase64String(pkcs7);
            for (int i = 0, n = 0; i < base64Data.Length; i++)
            {
                signedFile.Append(base64Data[i]);

                // For example, 100 base64 characters become one line of 69 and one of 31.
                if (++n == 69) // Max 69 characters per line
                {
                    signedFile.AppendLine();
                    n = 0;
                }
            }

            // When the data length is an exact multiple of 69, the loop has already ended the
            // line, so no blank line is added before END. Empty input puts END right after the
            // BEGIN line.
            if (signedFile[signedFile.Length - 1] != '\n')
            {
                signedFile.AppendLine();
            }
            signedFile.Append(END);
            return signedFile.ToString();
        }

        /// <summary>
        /// Decodes the PEM (Privacy Enhanced Mail) file specified
        /// by the contents in the input parameter
        /// </summary>
        /// <param name="pemData">Data of PEM encoded certificate/s to decode</param>
        /// <returns>Decoded certificate/s as binary</returns>
        public static byte[] PEMDecode(string pemData)
        {
            // RFC 7468 defines the textual encoding of cryptographic data structures (textual encoding specified in RFC 7468) 

            StringReader pemContentReader = new StringReader(pemData);

            StringBuilder base64 = new StringBuilder();

            // Read the content pkcs7 (textual encoding specified in RFC 7468):
            string pemln = pemContentReader.ReadLine();

            // The BEGIN marker must be on the very first line. Any leading text is rejected.
            if (pemln == null || !pemln.Contains(DSConstants.RFC_7468_BEGIN))
            {
                throw new DSVerificationFailedException("The PEM file was in wrong format: BEGIN detected second time");
            }

            bool b64Complete = false;
            while (!b64Complete)
            {
                pemln = pemContentReader.ReadLine();

                // A missing END marker is accepted, and decoding stops at the end of input.
                // Anything after the first END is ignored.
                if (pemln == null || pemln.Contains(DSConstants.RFC_7468_END))
                {
                    b64Complete = true;
                }
                else
                {
                    base64.Append(pemln);
                }
            }
            // Throws FormatException if the collected lines are not valid base64.
            return Convert.FromBase64String(base64.ToString());
        }

        /// <summary>
        /// Verifies the DER (Distinguished Encoding Rules) length encoding.
        /// View RFC 7468 (Textual Encodings of PKIX, PKCS, and CMS Structures)
        /// for more information
        /// </summary>
        /// <param name="input">Signature data read from CMS-File</param>
        /// <returns>DER decoded standard UTF-8 string</returns>
        public static string Utf8DerDecode(byte[] input)
        {
            // This DER encoded UTF-8 string should be in format defined by RFC 7468 (Textual Encodings of PKIX, PKCS, and CMS Structures): TAG:LENGTH:VALUE V V V V ...
            
            if (input.Length > 7)
            {
                byte tag = input[0];
                const int TAG_UTF8 = 0xC;
                if (tag.Equals(TAG_UTF8))
                {
                    int pos = 1;
                    // The short form gives the length in one byte (0x00–0x7F). The long form gives
                    // the count of length bytes in the low bits. For example, 0C 82 01 2C gives
                    // sizeBytes 2, size 0x012C = 300 and pos 4.
                    int size = input[pos];
                    if ((size & 0x80) != 0)
                    {
                        int sizeBytes = size & 0x7F;
                        if (sizeBytes > 4)
                        {
                            throw new System.ArgumentOutOfRangeException("Too big DER length");
                        }
                        else
                        {
                            size = 0;
                            for (int i = 0; i < sizeBytes; i++)
                            {
                                size = (size << 8) + input[pos + i + 1];
                            }
                        }
                        pos += 1 + sizeBytes;
                    }
                    else
                    {
                        ++pos;
                    }
                    // The length is clamped to the bytes actually present, so truncated input
                    // decodes what there is instead of reading past the end.
                    size = Math.Min(size, input.Length - pos);
                    return System.Text.Encoding.UTF8.GetString(input, pos, size);
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Compares the given to byte arrays and returns true if 
        /// contents are similar - false otherwise
        /// </summary>
        /// <param name="a">First byte array</param>
        /// <param name="b">Second byte[] to compare the first with</param>
        /// <returns>true if same, false if different</returns>
        public static bool CompareBytes(byte[] a, byte[] b)
        {            
            // Two empty arrays compare as equal.
            if (a.Length != b.Length)
            {
                return false;
            }

            for (long i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Converts the given byte array into
        /// hexadecimal String representation
        /// </summary>
        /// <param name="bytes">Byte Array to convert</param>
        /// <returns>Converted string of the bytes</returns>
        public static string AsHexString(this byte[] bytes)
        {
            // For example, { 0x0A, 0xFF } gives "0AFF". An empty array gives an empty string.
            return String.Join("", from i in bytes select i.ToString("X2"));
        }

        /// <summary>
        /// Utility method to recursively go through the XML nodes
        /// from the given starting point to construct
        /// the sequence of element names, attribute name=value pairs
        /// and text values in the document.
        /// </summary>
        /// <param name="currentNode">Current XML Node from where the processing is to be started</param>
        /// <param name="nameValueSequence">StringBuilder instance to concatenate the XML elements with their corresponding Text values</param>
        private static void ReadXmlElements(XmlNode currentNode, StringBuilder nameValueSequence)
        {
            switch (currentNode.NodeType)
            {
                // Text is trimmed, so indentation and line breaks around values do not change the
                // digest. Node types not listed here, such as comments, add nothing.
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                    nameValueSequence.Append(currentNode.Value.Trim());
                    break;
                case XmlNodeType.Attribute:
                    nameValueSequence.AppendFormat("{0}={1}", currentNode.Name, currentNode.Value.Trim());
                    break;
                case XmlNodeType.Element:
                    // A Signature element directly under the root is skipped so that the digest
                    // covers only the signed content and not the signature added to it. Signature
                    // elements deeper in the tree are still included.
                    if (currentNode.Name == XmlSignedXMLGenerator.Signature_NodeName && currentNode.ParentNode.Equals(currentNode.OwnerDocument.DocumentElement))
                    {
                        break;
                    }

                    // The root element's own name and attributes never enter the digest. Only its
                    // children do.
                    if (!currentNode.Equals(currentNode.OwnerDocument.DocumentElement))
                    {
                        nameValueSequence.Append(currentNode.Name);

                        foreach (XmlNode attrNode in currentNode.Attributes)
                        {
                            ReadXmlElements(attrNode, nameValueSequence);
                        }
                    }

                    foreach (XmlNode childNode in currentNode.ChildNodes)
                    {
                        ReadXmlElements(childNode, nameValueSequence);
                    }
                    break;
            }
        }
    }
}
