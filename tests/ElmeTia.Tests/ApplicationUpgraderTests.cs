/*
 * Checks that EmbroideryHubApplicationUpgrader, given settings flagged for upgrade, carries them
 * forward exactly once across two calls, clears the flag and stores CommonApp.VersionStr as the
 * settings' version.
 */
using ElmeTia.Model;
using ElmeTia.Resources;
using ElmeTia.Tests.Support;
using Xunit;

namespace ElmeTia.Tests
{
    public class ApplicationUpgraderTests
    {
        [Fact]
        public void SettingsAreCarriedForwardOnceAndTheNewVersionIsRecorded()
        {
            var settings = new TestSettings { UpgradeRequired = true, AppVersion = "1.0.0.0" };
            var upgrader = new EmbroideryHubApplicationUpgrader(settings);

            upgrader.ApplicationUpgrade();
            upgrader.ApplicationUpgrade();

            Assert.Equal(1, settings.Upgrades);
            Assert.False(settings.UpgradeRequired);
            Assert.Equal(CommonApp.VersionStr, settings.AppVersion);
        }
    }
}
