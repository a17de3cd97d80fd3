using System;
using System.IO;

/// <summary>
/// Stand-in for the obfuscator's resource decompressor (bk.nf), which ResourceDecryptor calls for
/// compressed hidden resources. It is not in the sources; it throws: the value is hidden.
/// </summary>
internal static class bk
{
    /// <summary>Stands in for decompressing a hidden resource; always throws.</summary>
    public static void nf(Stream source, Stream destination)
    {
        throw new NotSupportedException("bk.nf: the decompressed resource is hidden by the obfuscator");
    }
}
