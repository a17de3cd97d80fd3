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
        Robot = 1
    }
}
