/*
 * Wi-Fi settings view model with apply checks and a hook for when the network list opens.
 */
namespace ElmeTia.ViewModel
{
    public interface IWifiSettingsViewModel : IViewModel
    {
        bool CanApplyChanges();

        bool ApplyChanges();

        void OnNetworkListOpened();
    }
}
