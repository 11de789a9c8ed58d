using System;
using System.Windows.Input;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Main window view model. Implemented by the abstract MainWindowViewModel, so only members
    /// shared by the advanced and simple variants belong here.
    /// </summary>
    public interface IMainWindowViewModel : IViewModel, IDisposable
    {
        string ApplicationVersion { get; }

        IManageMachineConnectionsViewModel ManageMachineConnectionsViewModel { get; }

        ICommand InitializeWindowCommand { get; }

        ICommand CloseCommand { get; }

        ICommand TestWindowCommand { get; }

        ICommand DeviceSearchCommand { get; }
    }
}
