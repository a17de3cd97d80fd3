namespace OptionManager
{
    /// <summary>
    /// Predicate: the option id equals OptionIdValue.
    /// </summary>
    internal class OptionIdFilter
    {
        internal string OptionIdValue { get; set; }

        internal bool MatchesOptionId(Option item)
        {
            return item.OptionID == OptionIdValue;
        }
    }
}
