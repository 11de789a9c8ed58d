/*
 * Each property reads the ApplicationSettingsBase indexer under its own name and casts the result
 * to its declared type. The attribute default applies until a user value is stored. Writable
 * properties go through Set, so every assignment saves the whole settings set immediately. The
 * four proxy setters raise ProxySettingsChangedEvent after saving, so listeners read the value
 * that was just saved. Properties with only a getter have no way to be changed through this class.
 */
using System;
using System.Configuration;

namespace ElmeTia.Model
{
    /// <summary>
    /// The program's settings, kept per user by the .NET settings provider. Every change is saved
    /// at once; a change of the proxy settings raises ProxySettingsChangedEvent.
    /// </summary>
    public class ApplicationSettingsProvider : ApplicationSettingsBase, IApplicationSettingsProvider
    {
        /// <summary>
        /// Raised synchronously on the thread that assigned the value. It fires even when the new
        /// value equals the old one, and assigning several proxy fields in a row raises it once per
        /// field.
        /// </summary>
        public event EventHandler ProxySettingsChangedEvent;

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedAdapterDescription
        {
            get { return (string)this[nameof(SelectedAdapterDescription)]; }
            set { Set(nameof(SelectedAdapterDescription), value); }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UseDefaultProxySettings
        {
            get { return (bool)this[nameof(UseDefaultProxySettings)]; }
            set { Set(nameof(UseDefaultProxySettings), value); ProxySettingsChangedEvent?.Invoke(this, EventArgs.Empty); }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseProxyServer
        {
            get { return (bool)this[nameof(UseProxyServer)]; }
            set { Set(nameof(UseProxyServer), value); ProxySettingsChangedEvent?.Invoke(this, EventArgs.Empty); }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyAddress
        {
            get { return (string)this[nameof(ProxyAddress)]; }
            set { Set(nameof(ProxyAddress), value); ProxySettingsChangedEvent?.Invoke(this, EventArgs.Empty); }
        }

        [UserScopedSetting, DefaultSettingValue("8080")]
        public int ProxyPort
        {
            get { return (int)this[nameof(ProxyPort)]; }
            set { Set(nameof(ProxyPort), value); ProxySettingsChangedEvent?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Default 10000; the property has no setter, so only the stored user value can change it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("10000")]
        public int HTTPTimeoutMs
        {
            get { return (int)this[nameof(HTTPTimeoutMs)]; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int DiscoveryPort
        {
            get { return (int)this[nameof(DiscoveryPort)]; }
        }

        [UserScopedSetting, DefaultSettingValue("30000")]
        public int SFTPOperationTimeoutMs
        {
            get { return (int)this[nameof(SFTPOperationTimeoutMs)]; }
        }

        [UserScopedSetting, DefaultSettingValue("2000")]
        public int MountInterval
        {
            get { return (int)this[nameof(MountInterval)]; }
        }

        [UserScopedSetting, DefaultSettingValue("2000")]
        public int RemountInterval
        {
            get { return (int)this[nameof(RemountInterval)]; }
        }

        [UserScopedSetting, DefaultSettingValue("60000")]
        public int HeartbeatTimeout
        {
            get { return (int)this[nameof(HeartbeatTimeout)]; }
        }

        /// <summary>
        /// Shares its default of 8080 with ProxyPort, but the two are separate settings stored
        /// under their own names.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("8080")]
        public int ServerPort
        {
            get { return (int)this[nameof(ServerPort)]; }
        }

        [UserScopedSetting, DefaultSettingValue("8443")]
        public int SecureServerPort
        {
            get { return (int)this[nameof(SecureServerPort)]; }
        }

        /// <summary>
        /// Defaults to True, so a new per-user settings store reports true until something assigns
        /// false.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get { return (bool)this[nameof(UpgradeRequired)]; }
            set { Set(nameof(UpgradeRequired), value); }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string AppVersion
        {
            get { return (string)this[nameof(AppVersion)]; }
            set { Set(nameof(AppVersion), value); }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DBKey
        {
            get { return (string)this[nameof(DBKey)]; }
            set { Set(nameof(DBKey), value); }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DesignQueueDeleteOnPull
        {
            get { return (bool)this[nameof(DesignQueueDeleteOnPull)]; }
            set { Set(nameof(DesignQueueDeleteOnPull), value); }
        }

        /// <summary>
        /// Stored as an opaque string; this class neither parses nor checks what it is given.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string WindowPlacement
        {
            get { return (string)this[nameof(WindowPlacement)]; }
            set { Set(nameof(WindowPlacement), value); }
        }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int SerialInitAttempts
        {
            get { return (int)this[nameof(SerialInitAttempts)]; }
        }

        [UserScopedSetting, DefaultSettingValue("9100")]
        public int HappyListeningPort
        {
            get { return (int)this[nameof(HappyListeningPort)]; }
        }

        /// <summary>
        /// Each call saves the whole settings set through ApplicationSettingsBase.Save, so a burst
        /// of property writes saves once per write. If Save throws, the exception reaches the
        /// setter's caller, and a proxy setter then skips raising its change event.
        /// </summary>
        private void Set(string name, object value)
        {
            this[name] = value;
            Save();
        }
    }
}
