namespace OptionManager
{
    /// <summary>
    /// Predicate: the feature id equals FirstFeatureId or SecondFeatureId.
    /// </summary>
    internal class FeatureIdPairFilter
    {
        internal string FirstFeatureId { get; set; }

        internal string SecondFeatureId { get; set; }

        internal bool MatchesEitherFeatureId(Feature item)
        {
            return item.FeatureId == FirstFeatureId || item.FeatureId == SecondFeatureId;
        }
    }
}
