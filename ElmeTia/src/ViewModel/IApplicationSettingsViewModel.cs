using System;
using System.Collections.ObjectModel;
using ElmeTia.ViewModel.Commands;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Proxy and network adapter settings window. ApplyCommand takes the values built by the view
    /// and reports whether they were applied.
    /// </summary>
    public interface IApplicationSettingsViewModel : IViewModel, IDisposable
    {
        CallbackRelayCommand<ApplicationSettingsValues, bool> ApplyCommand { get; }

        bool WindowCloseTrigger { get; }

        bool UseDefaultProxySettings { get; set; }

        bool UseProxyServer { get; set; }

        string Address { get; set; }

        int Port { get; set; }

        ObservableCollection<NetworkAdapterViewModel> NetworkAdapters { get; }

        NetworkAdapterViewModel SelectedAdapter { get; set; }
    }
}
