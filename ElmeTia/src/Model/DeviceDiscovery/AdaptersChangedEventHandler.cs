/*
 * Handler shape for INetworkAdapterManager.AdaptersChanged notifications.
 */
namespace ElmeTia.Model.DeviceDiscovery
{
    public delegate void AdaptersChangedEventHandler(object sender, AdaptersChangedEventArgs e);
}
