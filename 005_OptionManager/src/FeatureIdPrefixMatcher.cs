namespace OptionManager
{
    /// <summary>
    /// Predicate: the feature id starts with FeatureIdPrefixValue.
    /// </summary>
    internal class FeatureIdPrefixMatcher
    {
        internal string FeatureIdPrefixValue { get; set; }

        internal bool MatchesFeatureIdPrefixValue(Feature item)
        {
            return item.FeatureId.StartsWith(FeatureIdPrefixValue);
        }
    }
}
