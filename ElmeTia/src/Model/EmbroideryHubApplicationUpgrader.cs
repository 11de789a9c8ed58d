using System;
using ElmeTia.Logging;

namespace ElmeTia.Model
{
    /// <summary>
    /// The program's upgrader. The base class carries the settings forward; the database needs
    /// nothing here, because DatabaseContext migrates it whenever it is opened.
    /// </summary>
    public class EmbroideryHubApplicationUpgrader : ApplicationUpgrader
    {
        public EmbroideryHubApplicationUpgrader(IApplicationSettingsProvider appSettings)
            : base(typeof(EmbroideryHubApplicationUpgrader).Assembly.GetName().Version, appSettings)
        {
        }

        protected override void PreservePreviousVersionData(Version previousVersion)
        {
            Log.Info($"Upgraded from version {previousVersion?.ToString() ?? "unknown"}.");
        }
    }
}
