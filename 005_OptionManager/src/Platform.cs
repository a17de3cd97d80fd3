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
        All = 3,
        /// <summary>
        /// Package for every platform (media Dependency "common", or none given).
        /// </summary>
        Common = 4,
        /// <summary>
        /// Package offered without a choice (media Dependency "no_choice").
        /// </summary>
        NoChoice = 5,
        /// <summary>
        /// Package needing no spawn check (media Dependency "nospawncheckneeded").
        /// </summary>
        NoSpawnCheckNeeded = 6,
        /// <summary>
        /// Product dependency platform "windows".
        /// </summary>
        WINDOWS = 7,
        /// <summary>
        /// Product dependency platform "novb".
        /// </summary>
        NOVB = 8,
        /// <summary>
        /// Product dependency platform "linux".
        /// </summary>
        LINUX = 9,
        /// <summary>
        /// Unknown product dependency platform.
        /// </summary>
        None = 10,
        /// <summary>
        /// 64-bit platform (package readers of another version).
        /// </summary>
        X64 = 11
    }
}
