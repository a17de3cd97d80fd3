using System;

/// <summary>
/// Stand-in for the obfuscator's string table (StringTable.GetString / StringTable.lj), whose
/// encrypted strings are not in the sources. Every member throws: the value is hidden.
/// </summary>
internal static class StringTable
{
    /// <summary>Stands in for a hidden string; always throws.</summary>
    public static string GetString(int index)
    {
        throw new NotSupportedException("StringTable.GetString(" + index + "): the value is hidden by the obfuscator");
    }

    /// <summary>Stands in for a hidden string; always throws.</summary>
    public static string lj(int index)
    {
        throw new NotSupportedException("StringTable.lj(" + index + "): the value is hidden by the obfuscator");
    }
}
