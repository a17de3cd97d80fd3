using SoldeVex;

namespace OptionManager
{
    /// <summary>
    /// Feature type.
    /// </summary>
    public enum FeatureType
    {
        /// <summary>
        /// System feature.
        /// </summary>
        System = 0,
        /// <summary>
        /// Robot feature.
        /// </summary>
        Robot = 1,
        /// <summary>
        /// Language feature; no feature read from a manifest is classified so.
        /// </summary>
        Language = 2,
        /// <summary>
        /// Product-id feature; no feature read from a manifest is classified so.
        /// </summary>
        Product = 3,
        /// <summary>
        /// Feature implementing other features; no feature read from a manifest is classified so.
        /// </summary>
        FeatureImplements = 4
    }
}
