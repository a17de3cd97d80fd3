namespace OptionManager
{
    /// <summary>
    /// An option selected for one robot.
    /// </summary>
    public class RobotOption : Option
    {
        /// <summary>
        /// Robot number the option is selected for.
        /// </summary>
        public int RobotIndex { get; set; }

        /// <summary>
        /// OptionID of the robot option this option needs to be selected first.
        /// </summary>
        public string RobotOptionID { get; set; }

        public RobotOption() { }

        /// <summary>
        /// Equal when the type, the OptionID (ignoring case) and the robot index match; the Path is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            RobotOption other = (RobotOption)obj;
            return string.Equals(OptionID, other.OptionID, System.StringComparison.OrdinalIgnoreCase) && RobotIndex == other.RobotIndex;
        }

        public override int GetHashCode()
        {
            return OptionID.ToLowerInvariant().GetHashCode() ^ RobotIndex;
        }
    }
}
