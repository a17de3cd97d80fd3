/*
 * Adds a timestamp counter-signature to a CMS signed message, and later reads and checks it.
 * Timestamp opens a native handle on the message and EncodeTimestampRequest builds a request from
 * that message's signature bytes. RequestTimestamp posts the request Base64-encoded over HTTP and
 * returns the decoded reply. A blob and the certificates from the reply are then fed into the
 * message handle, which is re-encoded into a new SignedCms. GetAndVerifyTimestamp finds the
 * counter-signer carrying a signing time, checks its signature and message digest, and returns
 * that time; the only state held between calls is the server URL.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;

namespace SoldeVex
{
    #region DSTimestamper

    /// <summary>
    /// Can be used to add timestamps to signed verification requests.
    /// </summary>
    public class DSTimestamper
    {
        /// <summary>
        /// The URL of the timestamp server that will provide the timestamp for
        /// the signatures for the electronic send package.
        /// </summary>
        public Uri TimestampServerUrl { get; set; }

        /// <summary>
        /// Creates a new <see cref="DSTimestamper"/> acting against the
        /// given timestamp server URL
        /// </summary>
        /// <param name="timeStampServer">
        /// The URL of the timestamp server that will provide the timestamp for
        /// the signatures for the electronic send package.
        /// </param>
        public DSTimestamper(Uri timeStampServer)
            : base()
        {
            this.TimestampServerUrl = timeStampServer;
        }

        /// <summary>
        /// Timestamps the specified message.
        /// </summary>
        /// <param name="inputMessage">The message to timestamp.</param>
        /// <returns>A timestamped message.</returns>
        public SignedCms Timestamp(SignedCms inputMessage)
        {
            IntPtr ptrInputMessage = IntPtr.Zero;
            IntPtr ptrTimestampResponse = IntPtr.Zero;
            SignedCms timestampedMessage = null;

            try
            {
                // This native handle belongs to this method; it and the response handle are both
                // closed in the finally block, even if a later step throws.
                ptrInputMessage = CryptNative.OpenSignedMessage(inputMessage);

                byte[] input = EncodeTimestampRequest(ptrInputMessage);

                // The server's reply, already Base64-decoded by RequestTimestamp, is opened as a
                // native message so its parts can be read by parameter.
                ptrTimestampResponse = CryptNative.OpenDecodeMessage(RequestTimestamp(input), ConstantTable.GetInt32(0) != 0);
                // A serialized blob from the reply is written into the input message's handle; the
                // certificates are copied separately below, after this update.
                byte[] timestampResponse = CryptNative.SerializeBlob(
                    CryptNative.GetMessageParam(ptrTimestampResponse, (CryptNative.MessageParam)ConstantTable.GetInt32(18)));
                CryptNative.UpdateMessage(ptrInputMessage, timestampResponse);

                // The number of certificates in the reply is read as a 32-bit integer from the
                // returned parameter buffer; it bounds the index used in the loop.
                int certificateCount = BitConverter.ToInt32(
                    CryptNative.GetMessageParam(ptrTimestampResponse, (CryptNative.MessageParam)ConstantTable.GetInt32(19)),
                    ConstantTable.GetInt32(0));
                for (int iterationCounter = ConstantTable.GetInt32(0); iterationCounter < certificateCount; iterationCounter += ConstantTable.GetInt32(1))
                {
                    // Each certificate is fetched by its index and added to the input message
                    // through a control call, so the result carries the certificates from the
                    // reply.
                    byte[] certificate = CryptNative.GetMessageParamSized(ptrTimestampResponse, (CryptNative.MessageParam)ConstantTable.GetInt32(20), iterationCounter);
                    CryptNative.ApplyMessageControl(ptrInputMessage, certificate);
                }

                // The updated message is read back from the handle as encoded bytes; the handle is
                // closed in the finally block, so the bytes must be taken first.
                byte[] newData = CryptNative.GetMessageParam(ptrInputMessage, (CryptNative.MessageParam)ConstantTable.GetInt32(21));
                // The new SignedCms reuses the input's content and detached flag so that a
                // detached signature still has its content after Decode.
                timestampedMessage = new SignedCms(inputMessage.ContentInfo, inputMessage.Detached);
                timestampedMessage.Decode(newData);
            }
            finally
            {
                // Either handle may still be IntPtr.Zero here if an earlier step threw before it
                // was opened.
                CryptNative.CloseMessage(ptrTimestampResponse);
                CryptNative.CloseMessage(ptrInputMessage);
            }

            return timestampedMessage;
        }

        /// <summary>
        /// Builds the timestamp request for the signature of the specified message.
        /// </summary>
        /// <param name="ptrMessage">The handle of the signed message whose signature is timestamped.</param>
        /// <returns>The Base64 encoded timestamp request.</returns>
        private byte[] EncodeTimestampRequest(IntPtr ptrMessage)
        {
            GCHandle hBuffer = new GCHandle();
            byte[] timestampRequest = new byte[ConstantTable.GetInt32(0)];

            try
            {
                // These are the same message-parameter bytes that GetAndVerifyTimestamp later
                // hashes and compares with the timestamp's message digest.
                byte[] signature = CryptNative.GetMessageParam(ptrMessage, (CryptNative.MessageParam)ConstantTable.GetInt32(23));
                // The native structure below points into this array, so it is pinned for the whole
                // call; AddrOfPinnedObject works only on a pinned handle.
                hBuffer = GCHandle.Alloc(signature, (GCHandleType)ConstantTable.GetInt32(9));

                CryptNative.CertificateInfo requestInfo = default(CryptNative.CertificateInfo);
                requestInfo.Identifier = StringTable.lj(35809);
                requestInfo.Value = StringTable.lj(35743);
                requestInfo.Blob.Size = signature.Length;
                requestInfo.Blob.Data = hBuffer.AddrOfPinnedObject();
                requestInfo.Flags = ConstantTable.GetInt32(0);
                requestInfo.Handle = IntPtr.Zero;

                // The encode call must finish before the finally block frees the handle, because
                // Blob.Data refers to the pinned buffer.
                timestampRequest = CryptNative.EncodeObject((CryptNative.EncodingType)ConstantTable.GetInt32(3), requestInfo);
            }
            finally
            {
                if (hBuffer.IsAllocated)
                {
                    hBuffer.Free();
                }
            }

            // The request travels as ASCII Base64 text, matching the Base64 decoding applied to
            // the reply in RequestTimestamp.
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(timestampRequest));
        }

        /// <summary>
        /// Sends the timestamp request to the timestamp server.
        /// </summary>
        /// <param name="b64RequestBytes">The encoded request message.</param>
        /// <returns>The decoded bytes of the timestamp response.</returns>
        private byte[] RequestTimestamp(byte[] b64RequestBytes)
        {
            // GetEntryAssembly is null when there is no managed entry point, so the executing
            // assembly's name is used as the user agent instead.
            Assembly current = Assembly.GetEntryAssembly();
            if (current == null)
            {
                current = Assembly.GetExecutingAssembly();
            }

            HttpWebRequest request = WebRequest.Create(this.TimestampServerUrl) as HttpWebRequest;
            request.UserAgent = current.GetName().Name;
            request.UseDefaultCredentials = ConstantTable.GetInt32(1) != 0;
            request.Method = StringTable.lj(35749);
            request.ContentType = StringTable.lj(35746);
            // Content length is set from the Base64 byte count before the request stream is opened
            // and written.
            request.ContentLength = b64RequestBytes.Length;
            request.Headers.Add(StringTable.lj(35764));
            if (request.Proxy != null)
            {
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            // Errors from opening or writing the request stream happen outside the try block, so
            // they reach the caller without being wrapped.
            Stream messageInput = request.GetRequestStream();
            messageInput.Write(b64RequestBytes, ConstantTable.GetInt32(0), b64RequestBytes.Length);
            messageInput.Close();

            byte[] tsResponseData = new byte[ConstantTable.GetInt32(0)];
            byte[] tsResponse = new byte[ConstantTable.GetInt32(0)];

            try
            {
                HttpWebResponse timestampResponse = request.GetResponse() as HttpWebResponse;
                // A status other than the expected one throws here; the general catch below wraps
                // it into a CryptographicException.
                if ((int)timestampResponse.StatusCode != ConstantTable.GetInt32(26))
                {
                    throw new Exception(String.Format(StringTable.lj(35675), timestampResponse.StatusCode));
                }

                Stream responseStream = timestampResponse.GetResponseStream();
                // The server may send no content length (chunked), so the stream is read to its end.
                MemoryStream responseData = new MemoryStream();
                responseStream.CopyTo(responseData);
                tsResponseData = responseData.ToArray();

                responseStream.Close();
                // A reply that is not valid Base64 raises FormatException, and that handler puts
                // the raw reply text into its message.
                tsResponse = Convert.FromBase64String(Encoding.ASCII.GetString(tsResponseData));
            }
            catch (WebException e)
            {
                // GetResponse throws WebException for error statuses; when there is no HTTP
                // response at all, an empty description is used.
                HttpWebResponse response = e.Response as HttpWebResponse;
                throw new CryptographicException(
                    String.Format(StringTable.lj(35693), response != null ? response.StatusDescription : String.Empty),
                    e);
            }
            catch (FormatException)
            {
                throw new CryptographicException(String.Format(StringTable.lj(35632), Encoding.ASCII.GetString(tsResponseData)));
            }
            catch (Exception e)
            {
                throw new CryptographicException(String.Format(StringTable.lj(35574), e.Message), e);
            }

            return tsResponse;
        }

        /// <summary>
        /// Gets the timestamp found on the specified signed message and verifies the signature.
        /// </summary>
        /// <param name="inputMessage">The message containing the timestap.</param>
        /// <returns>The timestamp.</returns>
        public static DateTime GetAndVerifyTimestamp(SignedCms inputMessage)
        {
            // Delegates with a chain-validation flag computed from the constant table.
            return DSTimestamper.GetAndVerifyTimestamp(inputMessage, ConstantTable.GetInt32(0) != 0);
        }

        /// <summary>
        /// Gets the timestamp found on the specified signed message and verifies the signature.
        /// </summary>
        /// <param name="inputMessage">The message containing the timestap.</param>
        /// <param name="validateCertificateChain">If true, the certificate chain will be validated.</param>
        /// <returns>The timestamp.</returns>
        public static DateTime GetAndVerifyTimestamp(SignedCms inputMessage, bool validateCertificateChain)
        {
            DateTime timestamp = DateTime.Now;
            // The timestamp is taken to be the first counter-signer of the indexed signer that has
            // a PKCS #9 signing-time attribute (OID 1.2.840.113549.1.9.5).
            SignerInfo signer = inputMessage.SignerInfos[ConstantTable.GetInt32(0)].CounterSignerInfos.Cast<SignerInfo>().FirstOrDefault(csi => csi.SignedAttributes.Cast<CryptographicAttributeObject>().Any(csa => csa.Oid.Value == "1.2.840.113549.1.9.5"));
            if (signer == null)
            {
                throw new DSVerificationFailedException("The signature has no timestamp");
            }
            if (signer != null)
            {
                try
                {
                    // CheckSignature's argument means "verify signature only"; when it is false,
                    // the certificate chain is built and checked as well.
                    signer.CheckSignature((validateCertificateChain ? 1 : 0) == ConstantTable.GetInt32(0));
                    // This reads the counter-signer's PKCS #9 message-digest attribute; if it is
                    // missing, the null use below throws and is wrapped into
                    // DSVerificationFailedException.
                    Pkcs9MessageDigest messageDigest =
                        signer
                        .SignedAttributes
                        .Cast<CryptographicAttributeObject>()
                        .Where(csa => csa.Oid.Value == "1.2.840.113549.1.9.4")
                        .Select(csa => csa.Values.OfType<Pkcs9MessageDigest>().FirstOrDefault())
                        .FirstOrDefault();

                    IntPtr ptrInputMessage = IntPtr.Zero;
                    byte[] b64Signature = new byte[ConstantTable.GetInt32(0)];
                    try
                    {
                        ptrInputMessage = CryptNative.OpenSignedMessage(inputMessage);
                        b64Signature = CryptNative.GetMessageParam(ptrInputMessage, (CryptNative.MessageParam)ConstantTable.GetInt32(23));
                    }
                    finally
                    {
                        CryptNative.CloseMessage(ptrInputMessage);
                    }

                    // HashAlgorithm.Create returns null for an unknown name, which also ends in a
                    // wrapped DSVerificationFailedException.
                    using (HashAlgorithm hasher = HashAlgorithm.Create(signer.DigestAlgorithm.FriendlyName))
                    {
                        hasher.Initialize();
                        // The digest of the message's signature bytes must equal the value the
                        // counter-signer signed; this ties the timestamp to this signature.
                        if (!DSUtility.CompareBytes(hasher.ComputeHash(b64Signature), messageDigest.MessageDigest))
                        {
                            throw new InvalidDataException(StringTable.lj(35463));
                        }
                    }

                    Pkcs9SigningTime signingTime =
                        signer
                        .SignedAttributes
                        .Cast<CryptographicAttributeObject>()
                        .Where(csa => csa.Oid.Value == "1.2.840.113549.1.9.5")
                        .Select(csa => csa.Values.OfType<Pkcs9SigningTime>().FirstOrDefault())
                        .FirstOrDefault();
                    // The signing time is converted to local time before it is returned.
                    timestamp = signingTime.SigningTime.ToLocalTime();
                }
                catch (Exception e)
                {
                    // Every failure inside the try block is rethrown as
                    // DSVerificationFailedException with the original message and inner exception.
                    throw new DSVerificationFailedException(e.Message, e);
                }
            }
            return timestamp;
        }
    }

    #endregion
}
