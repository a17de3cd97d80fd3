using System.Collections.Generic;

namespace OptionManager
{
    /// <summary>
    /// Dependency rule of one feature, read from the manifest's Dependencies section.
    /// </summary>
    public class Dependency
    {
        /// <summary>
        /// Feature identity the rule belongs to.
        /// </summary>
        public string FeatureId { get; set; }

        /// <summary>
        /// Features that must all be selected with the feature (RequiredFeature).
        /// </summary>
        public ICollection<string> DependencyAndFeatures { get; internal set; }

        /// <summary>
        /// Features of which one must be selected with the feature (OptionalDependency).
        /// </summary>
        public ICollection<string> DependencyORFeatures { get; internal set; }

        /// <summary>
        /// Both lists start empty so a feature with no rules can be read without checking for null.
        /// </summary>
        public Dependency()
        {
            DependencyAndFeatures = new List<string>();
            DependencyORFeatures = new List<string>();
        }
    }
}
