namespace DRAVEVIO.Robotics.RIM
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A comparer class that can handle version comparison for all product/license versions, according to their format
    /// and support formats
    /// </summary>
    public class VersionComparer
    {
        /// <summary>
        /// Each field holds either a System.Version or a SemanticVersion, decided by Parse.
        /// </summary>
        private readonly IComparable m_ver1;
        private readonly IComparable m_ver2;

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionComparer" /> class.
        /// </summary>
        /// <param name="version1">String version 1.</param>
        /// <param name="version2">String version 2.</param>
        public VersionComparer(string version1, string version2)
        {
            // Parsing is done once here, so a string that cannot be parsed throws from the
            // constructor, not from the comparison properties.
            m_ver1 = Parse(version1);
            m_ver2 = Parse(version2);
        }

        /// <summary>
        /// Indicates whether the current version is equal to another version.
        /// </summary>
        /// <value><c>true</c> if versions are equal; otherwise, <c>false</c>.</value>
        public bool VersionEquality
        {
            get { return Compare(m_ver1, m_ver2) == 0; }
        }

        /// <summary>
        /// Indicates whether the current version is less than to another version.
        /// </summary>
        /// <value><c>true</c> if version one is less than version two; otherwise, <c>false</c>.</value>
        public bool VersionLessThan
        {
            get { return Compare(m_ver1, m_ver2) < 0; }
        }

        /// <summary>
        /// Indicates whether the current version is less than or equal to another version.
        /// </summary>
        /// <value><c>true</c> if version one is less or equal to version two; otherwise, <c>false</c>.</value>
        public bool VersionLessThanOrEqual
        {
            get { return Compare(m_ver1, m_ver2) <= 0; }
        }

        /// <summary>
        /// Indicates whether the current version is greater than to another version.
        /// </summary>
        /// <value><c>true</c> if version one is greater than version two; otherwise, <c>false</c>.</value>
        public bool VersionGreaterThan
        {
            get { return Compare(m_ver1, m_ver2) > 0; }
        }

        /// <summary>
        /// Indicates whether the current version is greater than or equal to another version.
        /// </summary>
        /// <value><c>true</c> if version one is greater or equal to version two; otherwise, <c>false</c>.</value>
        public bool VersionGreaterThanOrEqual
        {
            get { return Compare(m_ver1, m_ver2) >= 0; }
        }

        /// <summary>
        /// Gets a value indicating whether version of first product is incremented by major number.
        /// </summary>
        /// <value><c>true</c> if product version 1 out-numbers product version 2 by a major number; otherwise, <c>false</c>.</value>
        public bool MajorVersionIncremented
        {
            // Despite the name, this is true only when version 1 is lower than version 2 in the
            // second dot-separated pre-release token. Both need at least three tokens. For
            // example, pre-release "a.3.x" against "a.5.x" gives true.
            get
            {
                bool majorVersionIsIncremented = false;
                if (m_ver1 is SemanticVersion && m_ver2 is SemanticVersion)
                {
                    // get major version of the versions,
                    // assume tokens are separated by '.' 
                    // assuming semVer has the format M.m.pp
                    var verOneMajorVersion = (((SemanticVersion)m_ver1).PreRelease ?? string.Empty).Split('.');
                    var verTwoMajorVersion = (((SemanticVersion)m_ver2).PreRelease ?? string.Empty).Split('.');
                    int verOneMajorNumber = -1;
                    int verTwoMajorNumber = -1;
                    bool success1 = false;
                    bool success2 = false;

                    if (verOneMajorVersion.Length > 2)
                    {
                        success1 = int.TryParse(verOneMajorVersion[1], out verOneMajorNumber);
                    }

                    if (verTwoMajorVersion.Length > 2)
                    {
                        success2 = int.TryParse(verTwoMajorVersion[1], out verTwoMajorNumber);
                    }

                    if (success1 && success2 && verOneMajorNumber < verTwoMajorNumber)
                    {
                        majorVersionIsIncremented = true;
                    }
                }

                return majorVersionIsIncremented;
            }
        }

        /// <summary>
        /// Parses the specified version string.
        /// </summary>
        /// <param name="versionString">The version string.</param>
        /// <returns>the version instance, which will be of either of type 'Version' or 'SemanticVersion'</returns>
        /// <exception cref="DRAVEVIO.Robotics.RIM.InValidProductOrLicenseVersionException">Thrown when the version can't be parsed</exception>
        public static IComparable Parse(string versionString)
        {
            if (versionString == null)
            {
                throw new InValidProductOrLicenseVersionException("Given version is invalid");
            }

            IComparable result = null;
            if (versionString.Contains("-") || versionString.Contains("+") || Regex.IsMatch(versionString, "^\\s*(0{1}|[1-9]\\d*)\\.(0{1}|[1-9]\\d*)\\.(0{1}|[1-9]\\d*)\\s*$"))
            {
                // Semantic version M.m.pp format version
                try
                {
                    result = SemanticVersion.Parse(versionString);
                }
                catch (Exception e)
                {
                    throw new InValidProductOrLicenseVersionException($"Error parsing '{versionString}' - {e.Message}", e);
                }
            }
            else
            {
                result = ParseVersion(versionString);
            }

            return result;
        }

        private static Version ParseVersion(string versionString)
        {
            // Accepts one to four numeric parts with surrounding whitespace; missing parts become
            // 0. For example, "6.5" becomes 6.5.0.0. int.Parse throws OverflowException for a part
            // that is too large for int.
            var regExOne = new Regex(@"^\s*(?<Major>\d+)(\.(?<Minor>\d+))?(\.(?<Build>\d+))?(\.(?<Revision>\d+))?\s*$");
            Match match = regExOne.Match(versionString);
            if (!match.Success)
            {
                throw new InValidProductOrLicenseVersionException($"'{versionString}' is not a valid version string");
            }

            return new Version(int.Parse(match.Groups["Major"].Value), match.Groups["Minor"].Success ? int.Parse(match.Groups["Minor"].Value) : 0, match.Groups["Build"].Success ? int.Parse(match.Groups["Build"].Value) : 0, match.Groups["Revision"].Success ? int.Parse(match.Groups["Revision"].Value) : 0);
        }

        /// <summary>
        /// Compare the specified version.
        /// Handles both the supported version types. (I.e System.Version OR SemanticVersion)
        /// </summary>
        /// <param name="version1">The version1.</param>
        /// <param name="version2">The version2.</param>
        /// <returns>less than 0 if version1 less than version2, 0 if version1 same as version2 or greater than 0 if version1 greater than version2</returns>
        /// <exception cref="ArgumentException">Throws an ArgumentException if version1/version2 does not match suppoerted versions</exception>
        public static int Compare(string version1, string version2)
        {
            IComparable v1 = Parse(version1);
            IComparable v2 = Parse(version2);

            return Compare(v1, v2);
        }

        /// <summary>
        /// Compare the specified version.
        /// Handles both the supported version types. (I.e System.Version OR SemanticVersion)
        /// </summary>
        /// <param name="version1">The version1.</param>
        /// <param name="version2">The version2.</param>
        /// <returns>less than 0 if version1 less than version2, 0 if version1 same as version2 or greater than 0 if version1 greater than version2</returns>
        /// <exception cref="ArgumentException">Throws an ArgumentException if version1/version2 does not match suppoerted versions</exception>
        public static int Compare(IComparable version1, IComparable version2)
        {
            // A null version is less than any non-null version
            if (version1 == null)
            {
                return version2 == null ? 0 : -1;
            }

            // 'version1' is not null and 'version2' is null, so 'version1' is greater than 'version2'
            if (version2 == null)
            {
                return 1;
            }

            // Any SemanticVersion on the left is compared with CompareTo, whatever type is on the
            // right.
            if ((version1 is System.Version && version2 is System.Version) || version1 is SemanticVersion)
            {
                return version1.CompareTo(version2);
            }

            if (version1 is System.Version && version2 is SemanticVersion)
            {
                return -(version2.CompareTo(version1));
            }

            // Reached when a System.Version is paired with any type other than Version or
            // SemanticVersion.
            throw new ArgumentException($"Can't compare objects of type '{version1.GetType().Name}' and '{version2.GetType().Name}' as versions");
        }
    }
}
