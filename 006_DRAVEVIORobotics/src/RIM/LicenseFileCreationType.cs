namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Chooses between encrypted and plain license file output.
    /// </summary>
    public enum LicenseFileCreationType
    {
        /// <summary>
        /// license file will be encrypted
        /// </summary>
        Encoded,
        /// <summary>
        /// license file will not be encrypted
        /// </summary>
        Plain
    }
}
