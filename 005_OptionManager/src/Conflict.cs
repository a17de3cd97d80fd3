using System.Collections.Generic;

namespace OptionManager
{
    /// <summary>
    /// Conflict rule, read from a manifest Conflicts section.
    /// </summary>
    public class Conflict
    {
        /// <summary>
        /// Feature identity the rule belongs to; "*" for a rule without an owner.
        /// </summary>
        public string FeatureId { get; internal set; }

        /// <summary>
        /// Features that conflict with the owner.
        /// </summary>
        public ICollection<string> ConflictFeatures { get; internal set; }

        /// <summary>
        /// The list starts empty.
        /// </summary>
        public Conflict()
        {
            ConflictFeatures = new List<string>();
        }
    }
}
