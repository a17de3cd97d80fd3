namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// This class is used to represent distribution identity
    /// This contains Name and Version Information of Distribution
    /// </summary>
    public class DistributionId
    {
        /// <summary>
        /// Distribution Name (i.e. RobotStudio_x64_Base_RW
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Product version in [Major].[Minor].[Build].[Revision] format
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Constructs a DistributionId with Distribution name specified
        /// </summary>
        /// <param name="distName">The name of the distribution.</param>
        public DistributionId(string distName):this(distName, null)
        {
        }

        /// <summary>
        /// Constructs a DistributionId with Distribution name and Distribution version specified
        /// </summary>
        /// <param name="distName">The name of the distribution.</param>
        /// <param name="distVersion">The version of the distribution.</param>
        public DistributionId(string distName, string distVersion)
        {
            // Neither value is checked, so name and version may be null or empty, and both remain
            // publicly settable afterwards.
            Name = distName;
            Version = distVersion;
        }

        ///<summary>
        /// Returns string representation of Distribution Identity - Name+"_"+Version.
        ///</summary>
        ///<returns>
        /// Returns string Name+"_"+Version.
        ///</returns>
        public override string ToString()
        {
            // A null part prints as empty text; name "Dist" with no version gives "Dist_", and
            // with version "2.1" gives "Dist_2.1".
            return Name + "_" + Version;
        }

    }
}
