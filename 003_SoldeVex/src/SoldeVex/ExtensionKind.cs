namespace SoldeVex
{
    /// <summary>
    /// Kind of a decoded alternative-name entry (ExtensionEntry.Kind). Its values come from the
    /// hidden constant table (DecodedExtension), so no member is named here.
    /// </summary>
    internal enum ExtensionKind
    {
    }
}
