using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Class represents semantic versioning. Also supports parsing of normal <see cref="Version"/>>
    /// </summary>
    /// <remarks>
    /// Reference <seealso href="http://semver.org/"/> for more details on semantic versioning.
    /// </remarks>
    public class SemanticVersion : ICloneable, IComparable, IComparable<SemanticVersion>, IEquatable<SemanticVersion>, IComparable<Version>
    {
        /// <summary>
        /// Stays 0 until the first GetHashCode call. When a string hashes to 0 it is recomputed on
        /// each call, and the result stays the same.
        /// </summary>
        private int m_hashcode; // cached hashcode, used by GetHashCode()

        /// <summary>
        /// Gets the major version.
        /// </summary>
        /// <value>
        /// The major version.
        /// </value>
        public int Major { get; private set; }

        /// <summary>
        /// Gets the minor version.
        /// </summary>
        /// <value>
        /// The minor version.
        /// </value>
        public int Minor { get; private set; }

        /// <summary>
        /// Gets the patch version.
        /// </summary>
        /// <value>
        /// The patch version.
        /// </value>
        public int Patch { get; private set; }

        /// <summary>
        /// Gets the pre-release version.
        /// </summary>
        /// <value>
        /// The pre-release version.
        /// </value>
        public string PreRelease { get; private set; }

        /// <summary>
        /// Gets the build version.
        /// </summary>
        /// <value>
        /// The build version.
        /// </value>
        public string Build { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is pre-release.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is pre-release; otherwise, <c>false</c>.
        /// </value>
        public bool IsPreRelease => !string.IsNullOrEmpty(PreRelease);

        #region operators for SemanticVersion comparison

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(SemanticVersion v1, SemanticVersion v2)
        {
            if (v1 is null)
                return v2 is null;
            // Equals also returns false for a null v2, so a non-null v1 never equals null.
            return v1.Equals(v2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(SemanticVersion v1, SemanticVersion v2)
        {
            return !(v1 == v2);
        }

        /// <summary>
        /// Implements the operator &gt;.
        /// </summary>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator >(SemanticVersion v1, SemanticVersion v2)
        {
            // A null left side is never greater. Null sorts below every instance, because
            // CompareTo(null) returns 1.
            if (v1 is null)
                return false;
            return v1.CompareTo(v2) > 0;
        }

        /// <summary>
        /// Implements the operator &lt;.
        /// </summary>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator <(SemanticVersion v1, SemanticVersion v2)
        {
            // Swaps the operands so a null v1 reaches CompareTo(null) on v2 and counts as smaller.
            // A null v2 is never greater than anything.
            if (v2 is null)
                return false;
            return v2.CompareTo(v1) > 0;
        }

        /// <summary>
        /// Implements the operator &gt;=.
        /// </summary>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator >=(SemanticVersion v1, SemanticVersion v2)
        {
            // When both sides are null this returns true through ==, even though > returned false.
            return v1 > v2 || v1 == v2;
        }
        
        /// <summary>
        /// Implements the operator &lt;=.
        /// </summary>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator <=(SemanticVersion v1, SemanticVersion v2)
        {
            return v1 < v2 || v1 == v2;
        }
        #endregion

        /// <summary>
        /// Parses the specified <see cref="SemanticVersion"/>.
        /// </summary>
        /// <param name="input">The string input.</param>
        /// <returns>A <see cref="SemanticVersion"/> instance or <c>null</c> if invalid</returns>
        public static SemanticVersion Parse(string input)
        {
            // Unlike the doc text, this never returns null. It throws ArgumentNullException or
            // FormatException, as the string constructor does.
            return new SemanticVersion(input);
        }

        /// <summary>
        /// Tries to parse the specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="result">The semantic version.</param>
        /// <returns>True if parsing was successful, false otherwise.</returns>
        public static bool TryParse(string input, out SemanticVersion result)
        {
            if (string.IsNullOrEmpty(input))
            {
                result = null;
                return false;
            }

            try
            {
                result = new SemanticVersion(input);
                return true;
            }
            catch (Exception)
            {
                // On a parse failure, result is 0.0.0 and not null. Callers must check the return
                // value and not test result for null.
                result = new SemanticVersion(0, 0, 0);
                return false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticVersion"/> class.
        /// </summary>
        /// <remarks>
        /// All version numbers are assigned to 0. Note, 0.0.0 is a valid version as per semantic versioning rules.
        /// </remarks>
        public SemanticVersion()
            :this(0, 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticVersion"/> class.
        /// </summary>
        /// <param name="major">The major version.</param>
        /// <param name="minor">The minor version.</param>
        /// <param name="patch">The patch version.</param>
        public SemanticVersion(int major, int minor, int patch)
            :this(major, minor, patch, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticVersion"/> class.
        /// </summary>
        /// <param name="major">The major version.</param>
        /// <param name="minor">The minor version.</param>
        /// <param name="patch">The patch version.</param>
        /// <param name="preRelease">The pre-release version.</param>
        /// <param name="build">The build version.</param>
        public SemanticVersion(int major, int minor, int patch, string preRelease, string build)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            PreRelease = preRelease;
            Build = build;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticVersion"/> class.
        /// </summary>
        /// <param name="version">The string representation of the semantic version.</param>
        /// <exception cref="FormatException">The version is invalid and could not be parsed as a semantic version.</exception>
        public SemanticVersion(string version)
        {
            if(version is null)
                throw new ArgumentNullException("version");

            // The pattern has no anchors, so it matches the first x.y.z found anywhere in the
            // input. For example, "v1.2.3 beta" gives 1.2.3 and ignores the rest.
            var regex = new Regex(@"(?<Major>\d+)" + @"\." + @"(?<Minor>\d+)" + @"\." + @"(?<Patch>\d+)" +
                                  @"(-(?<PreRelease>[0-9A-Za-z\-\.]+))?" + @"(\+(?<Build>[0-9A-Za-z\-\.]+))?");
            var match = regex.Match(version);

            if(!match.Success)
                throw new FormatException(string.Format("'{0}' is not a valid semantic version", version));

            // int.Parse throws OverflowException when a digit run goes past int.MaxValue, even
            // though the regex matched.
            Major = int.Parse(match.Groups["Major"].Value);
            Minor = int.Parse(match.Groups["Minor"].Value);
            Patch = int.Parse(match.Groups["Patch"].Value);
            // An absent group is stored as null and not as an empty string, so IsPreRelease and
            // ToString treat it as missing.
            PreRelease = match.Groups["PreRelease"].Success ? match.Groups["PreRelease"].Value : null;
            Build = match.Groups["Build"].Success ? match.Groups["Build"].Value : null;
        }

        /// <summary>
        /// Converts the value of <see cref="SemanticVersion"/> to its equivalent string representation.
        /// </summary>
        /// <returns>
        /// The semantic version string.
        /// </returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Build is written after PreRelease, so "1.2.3-rc.1+42" round-trips through the string
            // constructor.
            sb.AppendFormat("{0}.{1}.{2}", Major, Minor, Patch);
            if (!string.IsNullOrEmpty(PreRelease))
            {
                sb.AppendFormat("-{0}", PreRelease);
            }

            if (!string.IsNullOrEmpty(Build))
            {
                sb.AppendFormat("+{0}", Build);
            }

            return sb.ToString();
        }

        #region IComparable Methods
         /// <summary>
         /// Compares the <see cref="SemanticVersion"/> to the specified object.
         /// </summary>
         /// <param name="obj">The object.</param>
         /// <returns>
         /// 1 if current instance is greater, -1 if smaller, 0 if equal
         /// </returns>
         /// <exception cref="T:System.ArgumentException">Version number is not of type 'SemanticVersion' or 'Version'.</exception>
         public int CompareTo(object obj)
        {
            // Every instance sorts above null, which matches CompareTo(SemanticVersion null).
            if(obj is null)
                return 1;
            if(obj is SemanticVersion)
                return CompareTo(obj as SemanticVersion);
            if(obj is Version)
                return CompareTo(obj as Version);

             throw new ArgumentException(
                 string.Format("Can't compare a SemanticVersion against an object of type {0}", obj.GetType().Name),
                 "obj");
        }

        /// <summary>
        /// Compares the <see cref="SemanticVersion" /> to the specified <see cref="SemanticVersion" />.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// 1 if current instance is greater, -1 if smaller, 0 if equal
        /// </returns>
        public int CompareTo(SemanticVersion other)
        {
            if(other is null)
                return 1;

            // Normal versioning
            if(Major < other.Major)
                return -1;
            if(Major > other.Major)
                return 1;

            if(Minor < other.Minor)
                return -1;
            if(Minor > other.Minor)
                return 1;

            if(Patch < other.Patch)
                return -1;
            if(Patch > other.Patch)
                return 1;

            // Now worry about pre-release
            if(IsPreRelease && !other.IsPreRelease)
                return -1;
            // A release is above its own pre-releases. For example, 1.0.0 > 1.0.0-alpha.
            if(!IsPreRelease && other.IsPreRelease)
                return 1;

            // Both are not prerelease
            if(PreRelease == other.PreRelease)
                return 0;

            // Both are prerelease versions, difficult comparison
            var aPreParts = PreRelease.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var bPreParts = other.PreRelease.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            var aIsNum = false;
            var bIsNum = false;

            // only need to iterate through smallest collection since larger collection is only difference if all other items are identical
            for(var i = 0; i < Math.Min(aPreParts.Length, bPreParts.Length); i++)
            {
                // Identical segments are skipped. Only the first differing segment decides the
                // order.
                if(aPreParts[i] == bPreParts[i])
                    continue;

                // A segment counts as numeric only if int.TryParse accepts it. An overflowing
                // digit run is compared as text.
                aIsNum = int.TryParse(aPreParts[i], out var aValue);
                bIsNum = int.TryParse(bPreParts[i], out var bValue);

                // Numeric versus string comparison per 3.4.4
                if(aIsNum && !bIsNum)
                    return -1;
                if(!aIsNum && bIsNum)
                    return 1;
                if(aIsNum && bIsNum)
                    return NormalizeReturnValue(aValue - bValue);

                // Identifiers are compared in ASCII sort order (ordinal). The result is not
                // normalized to -1/0/1.
                return string.CompareOrdinal(aPreParts[i], bPreParts[i]);
            }

            // With a common prefix, more segments means greater. For example, alpha.1 > alpha
            // gives 2 - 1, which becomes 1.
            return NormalizeReturnValue(aPreParts.Length - bPreParts.Length);
        }

        /// <summary>
        /// Compares the <see cref="SemanticVersion" /> to the specified Version.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// 1 if current instance is greater, -1 if smaller, 0 if equal
        /// </returns>
        /// <remarks>
        /// Default <see cref="Version"/> doesn't implement pre-release versioning, 
        /// so if the current version is a pre-release it will always be smaller unless the Major/Minor/Build are smaller.
        /// </remarks>
        public int CompareTo(Version other)
        {
            if(other is null)
                return 1;

            // normal versioning
            if(Major < other.Major)
                return -1;
            if(Major > other.Major)
                return 1;

            if(Minor < other.Minor)
                return -1;
            if(Minor > other.Minor)
                return 1;

            // Patch is compared with Version.Build (the 3rd field). An unset Build (-1) counts as 0.
            var otherBuild = other.Build >= 0 ? other.Build : 0;
            // A Build string that is not an integer, or is null, becomes -1. That turns off the
            // final Build-vs-Version.Revision check.
            if(!int.TryParse(Build, out var build))
                build = -1;

            if(Patch < otherBuild)
                return -1;
            if(Patch > otherBuild)
                return 1;

            // normalize the build
            if(build >= 0 && other.Revision >= 0)
                return NormalizeReturnValue(build - other.Revision);

            // If either Build is missing, the versions are equal once Major, Minor and
            // Patch-vs-Build match.
            return 0;
        }

        private int NormalizeReturnValue(int value)
        {
            if(value < 0) 
                return -1;
            if(value > 0) 
                return 1;
            return 0;
        }
        #endregion

        #region System.Object Method Overrides
        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            if(m_hashcode == 0)
            {
                // Build is left out of the hash because it is also ignored by CompareTo and
                // therefore by Equals.
                m_hashcode = string.Format("{0}.{1}.{2}-{3}", Major, Minor, Patch, IsPreRelease ? PreRelease : "")
                    .GetHashCode();
            }

            return m_hashcode;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A Version argument always returns false here, even though CompareTo(Version) can
            // return 0.
            return (obj is SemanticVersion) && this.CompareTo(obj as SemanticVersion) == 0;
        }
        #endregion

        #region IEquatable Methods
        /// <summary>
        /// Determines whether the specified <see cref="SemanticVersion" /> is equal to the current <see cref="SemanticVersion" />.
        /// </summary>
        /// <param name="other">The other version to compare.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="SemanticVersion" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        bool IEquatable<SemanticVersion>.Equals(SemanticVersion other)
        {
            return this.CompareTo(other) == 0;
        }
        #endregion

        #region ICloneable
        /// <summary>
        /// Creates a new <see cref="SemanticVersion"/> and initializes with the same values as this instance.
        /// </summary>
        /// <returns>New <see cref="SemanticVersion"/> with the same values as this instance.</returns>
        object ICloneable.Clone()
        {
            // The strings are shared references. String is immutable, so the copy cannot change
            // the original.
            return new SemanticVersion(Major, Minor, Patch, PreRelease, Build);
        }
        #endregion
    }
}
