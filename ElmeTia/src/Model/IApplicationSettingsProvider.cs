/*
 * Settings contract that ApplicationSettingsProvider implements, so code can depend on this
 * interface instead of the concrete class. Properties with only a getter cannot be written through
 * it.
 */
using System;
using System.Configuration;


namespace ElmeTia.Model
{
    public interface IApplicationSettingsProvider
    {
        void Upgrade();

        string SelectedAdapterDescription { get; set; }

        bool UseDefaultProxySettings { get; set; }

        bool UseProxyServer { get; set; }

        string ProxyAddress { get; set; }

        int ProxyPort { get; set; }

        int HTTPTimeoutMs { get; }

        int DiscoveryPort { get; }

        int SFTPOperationTimeoutMs { get; }

        int MountInterval { get; }

        int RemountInterval { get; }

        int HeartbeatTimeout { get; }

        int ServerPort { get; }

        int SecureServerPort { get; }

        bool UpgradeRequired { get; set; }

        string AppVersion { get; set; }

        string DBKey { get; set; }

        bool DesignQueueDeleteOnPull { get; set; }

        string WindowPlacement { get; set; }
        
        int SerialInitAttempts { get; }

        int HappyListeningPort { get; }

        /// <summary>
        /// In ApplicationSettingsProvider, raised after any of the four proxy setters has saved.
        /// </summary>
        event EventHandler ProxySettingsChangedEvent;
    }
}
