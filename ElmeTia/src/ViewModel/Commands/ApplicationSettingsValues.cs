namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// Passed by <see cref="ApplicationSettingsViewModel"/>, used by <see cref="Commands.ApplyApplicationSettingsCommand"/> 
    /// </summary>
    public class ApplicationSettingsValues
    {
        /// <summary>
        /// Adapter used by <see cref="Model.DeviceManager">DeviceManager</see>
        /// </summary>
        public NetworkAdapterViewModel Adapter { get; }

        /// <summary>
        /// Whether to use default user network settings
        /// </summary>
        public bool UseDefaultProxySettings { get; }

        /// <summary>
        /// Whether to use a proxy server.
        /// </summary>
        public bool UseProxyServer { get; }

        /// <summary>
        /// Proxy server address
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// Proxy server port
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Initializes all properties.
        /// </summary>
        public ApplicationSettingsValues(NetworkAdapterViewModel adapter,
            bool useDefaultProxySettings,
            bool useProxyServer,
            string address,
            int port)
        {
            // Values are stored as given. The address and port are not checked here and are kept
            // even when UseProxyServer is false.
            Adapter = adapter;
            UseDefaultProxySettings = useDefaultProxySettings;
            UseProxyServer = useProxyServer;
            Address = address;
            Port = port;
        }
    }
}
