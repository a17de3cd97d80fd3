/*
 * Feature ids join the group name minus its first three characters with the item's display name,
 * normalized through NamingRules.GenerateIdentity.
 */
namespace AddOptConverterLib
{
    internal static class RelkeyConverterRelkeyGroupItemExtension
    {
        public static string GetFeatureId(this RelkeyGroupItem item)
        {
            return NamingRules.GenerateIdentity(item.ParentGroup.GroupName.Substring(3) + " " + item.DisplayName);
        }
    }
}
