namespace SoldeVex
{
    /// <summary>
    /// Kind of file that DSCreator signs; written as the type attribute of the signature element
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Private file
        /// </summary>
        Priv,

        /// <summary>
        /// Public file
        /// </summary>
        Pub
    }
}
