namespace OptionManager
{
    /// <summary>
    /// Predicate: the feature id starts with FeatureIdPrefix.
    /// </summary>
    internal class FeatureIdPrefixFilter
    {
        internal string FeatureIdPrefix { get; set; }

        internal bool MatchesFeatureIdPrefix(Feature item)
        {
            return item.FeatureId.StartsWith(FeatureIdPrefix);
        }
    }
}
