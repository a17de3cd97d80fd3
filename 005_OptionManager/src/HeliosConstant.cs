namespace OptionManager
{
    /// <summary>
    /// Constants of the Helios feature family.
    /// </summary>
    internal static class HeliosConstant
    {
        /// <summary>
        /// Id prefix of the Helios primary features.
        /// </summary>
        internal const string PrimaryFeatureString = "Helios";
    }
}
