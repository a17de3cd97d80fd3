using System.Linq;
using SoldeVex;

namespace OptionManager
{
    /// <summary>
    /// Feature token status.
    /// </summary>
    public enum TokenStatus
    {
        /// <summary>
        /// All features should be satisfied.
        /// </summary>
        AndToken = 0,
        /// <summary>
        /// Features are exclusive - only one feature should be satisfied.
        /// </summary>
        OrTokenMutual = 1,
        /// <summary>
        /// Features are independent - alternatives.
        /// </summary>
        OrTokenIndependent = 2,
        /// <summary>
        /// When only one option can be selected from all options based on selected features, there is a conflict
        /// if this option does not contain primary conflict-token-chosen features.
        /// </summary>
        ConflictToken = 3
    }
}
