using SoldeVex;

namespace OptionManager
{
    /// <summary>
    /// Feature platform.
    /// </summary>
    public enum Platform
    {
        /// <summary>
        /// Virtual controller.
        /// </summary>
        VC = 0,
        /// <summary>
        /// Robot controller.
        /// </summary>
        RC = 1,
        /// <summary>
        /// Robot controller simulation.
        /// </summary>
        RCSimulation = 2,
        /// <summary>
        /// Any platform.
        /// </summary>
        All = 3
    }
}
