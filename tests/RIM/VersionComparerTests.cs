/*
 * Tests VersionComparer through its properties, set from the two strings given to the constructor,
 * and through the static Compare. Strings that parse as semantic versions follow semantic rules,
 * others are read as System.Version, and a string that is neither throws.
 */
using DRAVEVIO.Robotics.RIM;
using Xunit;

namespace Tests.RIM
{
    public class VersionComparerTests
    {
        [Fact]
        public void ComparesSemanticAndPlainVersions()
        {
            // Fields compare as numbers: 3 is less than 10, though as text "10" would sort first.
            Assert.True(new VersionComparer("1.2.3", "1.2.10").VersionLessThan);
            // A pre-release sorts before its release.
            Assert.True(new VersionComparer("1.0.0-alpha", "1.0.0").VersionLessThan);
            // Neither string is semantic; 10 against 9 in the second field decides before the
            // extra fields count.
            Assert.True(new VersionComparer("6.10", "6.9.5.1").VersionGreaterThan);
            Assert.Throws<InValidProductOrLicenseVersionException>(() => new VersionComparer("x.y", "1.0"));
        }

        [Fact]
        public void PatchIsComparedWithTheThirdFieldOfAPlainVersion()
        {
            // "6.10.01" is no semantic version, so it is read as System.Version 6.10.1.0.
            Assert.Equal(0, VersionComparer.Compare("6.10.1", "6.10.01"));
            Assert.True(VersionComparer.Compare("1.2.3", "1.2.0.3") > 0);
        }

        [Fact]
        public void MajorVersionIncrementedNeedsNoPreRelease()
        {
            // A plain step from 1.0.0 to 2.0.0 gives false.
            Assert.False(new VersionComparer("1.0.0", "2.0.0").MajorVersionIncremented);
            // Only the pre-release identifiers differ here, a.3.x against a.5.x, and the property
            // is true.
            Assert.True(new VersionComparer("1.0.0-a.3.x", "1.0.0-a.5.x").MajorVersionIncremented);
        }
    }
}
