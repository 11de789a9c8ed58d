/*
 * Design-time main window data exposing a sample machine connections view model for the designer.
 */
using ElmeTia.Model;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeMainWindowViewModel : DesignTimeViewModel
    {
        public IViewModel ManageMachineConnectionsViewModel { get; } = new DesignTimeManageMachineConnectionsViewModel();
    }
}
