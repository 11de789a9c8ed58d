using System;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Credentials step of device setup. Network follows the setup context's SelectedNetwork.
    /// </summary>
    public interface IConfigureNetworkViewModel : IViewModel, IDisposable
    {
        NetworkInformationViewModel Network { get; }

        bool CanSubmit { get; }
    }
}
