/*
 * Pins firmware Version behaviour: parsing with optional modifiers, and keeping unparseable text
 * as an invalid version. It also covers the Fullfills comparison, ordering of pre-releases, value
 * equality, and reading the version from a configuration backup through ConfigurationBackupParser.
 */
using System.IO;
using System.Linq;
using DorroZa.Common;
using Xunit;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.Common
{
    public class VersionTests
    {
        /// <summary>
        /// "x" as the patch reads as 0, and modifiers are shown in lower case, so "RC2" prints as
        /// "-rc2".
        /// </summary>
        [Theory]
        [InlineData("4.16.0", 4, 16, 0, "4.16.0")]
        [InlineData("4.16.0-beta1", 4, 16, 0, "4.16.0-beta1")]
        [InlineData("5.1.12-RC2", 5, 1, 12, "5.1.12-rc2")]
        [InlineData("4.5.x", 4, 5, 0, "4.5.0")]
        public void ParsesFirmwareText(string text, int major, int minor, int patch, string shown)
        {
            var version = Version.Parse(text);

            Assert.True(version.IsValid);
            Assert.Equal(new[] { major, minor, patch }, new[] { version.Major, version.Minor, version.Patch });
            Assert.Equal(shown, version.ToString());
        }

        /// <summary>
        /// Invalid text round-trips unchanged through ToString, and an invalid version fulfils no
        /// requirement, not even 1.0.0.
        /// </summary>
        [Theory]
        [InlineData("5.8.0-r10")]
        [InlineData("5.0.")]
        [InlineData("1.4")]
        public void KeepsTextThatIsNoVersionAndFulfilsNothing(string text)
        {
            var version = Version.Parse(text);

            Assert.False(version.IsValid);
            Assert.Equal(text, version.ToString());
            Assert.False(version.Fullfills(new Version(1, 0, 0)));
        }

        /// <summary>
        /// Parts compare as numbers, so 4.9 is below 4.10; a lower major never fulfils a higher
        /// one; and a beta of 5.1.0 counts as fulfilling 5.1.0 even though it sorts before it.
        /// </summary>
        [Theory]
        [InlineData("4.16.0", "4.15.0", true)]
        [InlineData("4.16.0", "4.16.0", true)]
        [InlineData("4.9.0", "4.10.0", false)]
        [InlineData("4.21.3", "5.0.0", false)]
        [InlineData("5.1.0-beta1", "5.1.0", true)]
        public void FulfilsRequiredRelease(string version, string required, bool expected)
        {
            Assert.Equal(expected, Version.Parse(version).Fullfills(Version.Parse(required)));
        }

        /// <summary>
        /// Within one release, betas sort by number, beta before rc, and every pre-release before
        /// the plain release.
        /// </summary>
        [Fact]
        public void OrdersPreReleasesBeforeTheirRelease()
        {
            var versions = new[] { "4.17.0", "4.16.0", "4.16.0-rc1", "4.16.0-beta2", "4.16.0-beta1", "4.9.3" }.Select(Version.Parse);

            Assert.Equal(new[] { "4.9.3", "4.16.0-beta1", "4.16.0-beta2", "4.16.0-rc1", "4.16.0", "4.17.0" },
                versions.OrderBy(v => v).Select(v => v.ToString()));
        }

        [Fact]
        public void ParsedAndConstructedVersionsAreEqual()
        {
            var constructed = new Version(4, 16, 0, new[] { new VersionModifier(VersionModifier.TypeCode.Beta, 1) });
            var parsed = Version.Parse("4.16.0-beta1");

            Assert.True(parsed == constructed);
            // Equality ignores modifier case, so all three collapse to one under Distinct, which
            // relies on matching hash codes as well as Equals.
            Assert.Single(new[] { parsed, constructed, Version.Parse("4.16.0-BETA1") }.Distinct());
            Assert.True(Version.Parse("4.16.0") != parsed);
        }

        [Fact]
        public void ReadsTheFirmwareVersionOfAConfigurationBackup()
        {
            // A real temporary file, deleted in finally, because the parser reads the backup
            // through FileSystemService.
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "# \\\\/ Velnotix TaldeVik v4.16.0-beta1, built 2019\nhostname sw1\n");
                var parser = new ConfigurationBackupParser(new FileSystemService());

                var version = parser.GetFirmwareVersion(new ConfigurationInfo { File = file });

                Assert.Equal(Version.Parse("4.16.0-beta1"), version);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
