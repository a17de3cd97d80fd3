namespace OptionManager
{
    /// <summary>
    /// Predicate: the option id starts with OptionIdPrefix.
    /// </summary>
    internal class OptionIdPrefixFilter
    {
        internal string OptionIdPrefix { get; set; }

        internal bool MatchesOptionIdPrefix(Option item)
        {
            return item.OptionID.StartsWith(OptionIdPrefix);
        }
    }
}
