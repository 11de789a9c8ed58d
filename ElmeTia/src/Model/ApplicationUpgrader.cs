using System;
using ElmeTia.Logging;
using ElmeTia.Model.Database;

namespace ElmeTia.Model
{
    /// <summary>
    /// Common functionality for handling application upgrade.
    /// </summary>
    public abstract class ApplicationUpgrader : IApplicationUpgrader
    {
        private readonly Version currentVersion;
        private readonly IApplicationSettingsProvider appSettings;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="currentVersion">Current app version.</param>
        /// <param name="appSettings">Application settings provider.</param>
        public ApplicationUpgrader(Version currentVersion, IApplicationSettingsProvider appSettings)
        {
            this.currentVersion = currentVersion;
            this.appSettings = appSettings;
        }
        
        /// <summary>
        /// Perform the application upgrade
        /// </summary>
        public void ApplicationUpgrade()
        {
            // UpgradeRequired is cleared only at the end, so this block runs once after each
            // settings upgrade.
            if (appSettings.UpgradeRequired)
            {
                Log.Info("Performing application settings upgrade.");
                // AppVersion is read after Upgrade, so it reflects the value Upgrade carried over
                // rather than this version's default.
                appSettings.Upgrade();

                // A missing or unparsable version leaves previousVersion null, which
                // PreservePreviousVersionData must accept.
                Version.TryParse(appSettings.AppVersion, out var previousVersion);
                try
                {
                    // A migration failure is logged but the new version is still recorded below,
                    // so migration is not retried.
                    PreservePreviousVersionData(previousVersion);
                }
                catch (Exception e)
                {
                    Log.Exception(e, "Failed to migrate previous database.");
                }
                
                appSettings.AppVersion = currentVersion.ToString();
                appSettings.UpgradeRequired = false;
            }
        }

        /// <summary>
        /// Preserve or migrate data from the previous version where applicable.
        /// </summary>
        /// <param name="previousVersion"></param>
        protected abstract void PreservePreviousVersionData(Version previousVersion);
    }
}
