using System;

/// <summary>
/// Stand-in for the obfuscator's string table (StringTable.qv): the strings it returns are hidden
/// and not in this repository, so every call throws.
/// </summary>
internal static class StringTable
{
    internal static string qv(int id)
    {
        throw new NotSupportedException("StringTable.qv(" + id + "): the value is hidden by the obfuscator and not available.");
    }
}
