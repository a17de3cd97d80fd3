namespace SoldeVex
{
    /// <summary>
    /// Names used in signed XML files
    /// </summary>
    public static class XmlSignedXMLGenerator
    {
        /// <summary>
        /// Name of the element under the document root that holds the PEM encoded signature;
        /// the XML digest skips it
        /// </summary>
        public const string Signature_NodeName = "Signature";
    }
}
