namespace OptionManager
{
    /// <summary>
    /// Predicate: the feature id starts with FeatureIdPrefixText.
    /// </summary>
    internal class FeatureIdStartsWithMatcher
    {
        internal string FeatureIdPrefixText { get; set; }

        internal bool MatchesFeatureIdPrefixText(Feature item)
        {
            return item.FeatureId.StartsWith(FeatureIdPrefixText);
        }
    }
}
