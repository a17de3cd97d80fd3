using System.Collections.Generic;

namespace OptionManager
{
    /// <summary>
    /// The options selected so far, system options and robot options apart.
    /// </summary>
    public class SelectedOption
    {
        private readonly List<SystemOption> sysOptions = new List<SystemOption>();
        private readonly List<RobotOption> robotOptions = new List<RobotOption>();

        /// <summary>
        /// The one shared selection.
        /// </summary>
        public static SelectedOption Selections { get; } = new SelectedOption();

        public IEnumerable<SystemOption> GetSysOptions() { return sysOptions; }

        public IEnumerable<RobotOption> GetRobotOptions() { return robotOptions; }

        public void AddSysOption(SystemOption option) { sysOptions.Add(option); }

        public void RemoveSysOption(SystemOption option) { sysOptions.Remove(option); }

        public void AddRobotOption(RobotOption option) { robotOptions.Add(option); }

        public void RemoveRobotOption(RobotOption option) { robotOptions.Remove(option); }

        /// <summary>
        /// Clears both lists; the object stays usable.
        /// </summary>
        public void Dispose()
        {
            sysOptions.Clear();
            robotOptions.Clear();
        }
    }
}
