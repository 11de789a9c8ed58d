/*
 * Implements IApplicationSettingsProvider with plain auto-properties kept only in memory. The
 * defaults use fixed local ports (18080, 18443, 19100) and millisecond timeouts of a few seconds
 * at most. Tests control the rest themselves: RaiseProxySettingsChanged fires the change event on
 * demand, and Upgrades records how often Upgrade was called.
 */
using System;
using ElmeTia.Model;

namespace ElmeTia.Tests.Support
{
    /// <summary>
    /// Settings held in memory, with short timeouts, so tests leave the user's settings alone.
    /// </summary>
    public class TestSettings : IApplicationSettingsProvider
    {
        /// <summary>
        /// Raised only by RaiseProxySettingsChanged; setting the proxy properties does not fire it,
        /// so a test changes them first and then calls that method.
        /// </summary>
        public event EventHandler ProxySettingsChangedEvent;

        /// <summary>Counts the calls; values stay as they are.</summary>
        public int Upgrades { get; private set; }

        public void Upgrade() => Upgrades++;

        public string SelectedAdapterDescription { get; set; } = "";
        public bool UseDefaultProxySettings { get; set; } = true;
        public bool UseProxyServer { get; set; }
        public string ProxyAddress { get; set; } = "";
        public int ProxyPort { get; set; }
        public int HTTPTimeoutMs { get; set; } = 5000;
        public int DiscoveryPort { get; set; }
        public int SFTPOperationTimeoutMs { get; set; } = 10000;
        public int MountInterval { get; set; } = 10;
        public int RemountInterval { get; set; } = 10;
        public int HeartbeatTimeout { get; set; } = 1000;
        public int ServerPort { get; set; } = 18080;
        public int SecureServerPort { get; set; } = 18443;
        public bool UpgradeRequired { get; set; }
        public string AppVersion { get; set; } = "";
        public string DBKey { get; set; } = "";
        public bool DesignQueueDeleteOnPull { get; set; }
        public string WindowPlacement { get; set; } = "";
        public int SerialInitAttempts { get; set; } = 1;
        public int HappyListeningPort { get; set; } = 19100;

        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        public void RaiseProxySettingsChanged() => ProxySettingsChangedEvent?.Invoke(this, EventArgs.Empty);
    }
}
