namespace SoldeVex
{
    /// <summary>
    /// Constants shared by the signing and verification code
    /// </summary>
    public static class DSConstants
    {
        /// <summary>
        /// Header line of a PEM encoded CMS signature (RFC 7468)
        /// </summary>
        public const string RFC_7468_BEGIN = "-----BEGIN CMS-----";

        /// <summary>
        /// Footer line of a PEM encoded CMS signature (RFC 7468)
        /// </summary>
        public const string RFC_7468_END = "-----END CMS-----";
    }
}
