using System;

/// <summary>
/// Stand-in for the obfuscator's constant table (ConstantTable.qy): the numbers it returns are hidden
/// and not in this repository, so every call throws.
/// </summary>
internal static class ConstantTable
{
    internal static int qy(int id)
    {
        throw new NotSupportedException("ConstantTable.qy(" + id + "): the value is hidden by the obfuscator and not available.");
    }
}
