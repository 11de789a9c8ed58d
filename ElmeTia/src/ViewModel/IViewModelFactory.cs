using ElmeTia.Model;
using System.ComponentModel;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Provides an API for the creation of ViewModels
    /// </summary>
    public interface IViewModelFactory
    {
        /// <summary>
        /// Creates an IModalProgressViewModel.
        /// </summary>
        IModalProgressViewModel CreateModalProgressViewModel(DoWorkEventHandler workerAction, bool canCancel, bool isIndeterminate);

        /// <summary>
        /// Creates an IUpdatingProgressViewModel.
        /// </summary>
        IUpdatingProgressViewModel CreateUpdatingProgressViewModel(string updatingDeviceID);

        /// <summary>
        /// Creates an IDeviceViewModel based on the passed in model.
        /// </summary>
        IDeviceViewModel CreateDeviceViewModel(DeviceModel model);

        /// <summary>
        /// Returns the same interface type as IDeviceOptionsViewModel.OutputFileTypeListViewModel.
        /// The default is passed as an OutputFileTypeData, the model type, while the resulting list
        /// exposes OutputFileTypeViewModel items. The result is an IViewModel, so it goes back
        /// through Destroy&lt;T&gt; like the other products of this factory.
        /// </summary>
        IOutputFileTypeListViewModel CreateOutputFileTypeListViewModel(MachineConnectionType machineConnectionType, OutputFileTypeData defaultOutputFileType);

        /// <summary>
        /// Creates the ViewModel that provides the logic for editing the output folder for the provided device.
        /// </summary>
        /// <param name="deviceVM">The device ViewModel.</param>
        /// <returns>Device output folder ViewModel</returns>
        IDeviceOutputFolderViewModel CreateDeviceOutputFolderViewModel(IDeviceViewModel deviceVM);

        /// <summary>
        /// Creates the ViewModel that handles the device setup procedure.
        /// </summary>
        /// <param name="deviceSetupContext">The device setup context.</param>
        /// <returns>The ViewModel that handles the device setup procedure.</returns>
        T CreateDeviceSetupViewModel<T>(IDeviceSetupContext deviceSetupContext) where T : IViewModel;

        /// <summary>
        /// Creates a view model and ties it to the provided machine ViewModel. Used to create ViewModels that
        /// require a machine - such as editing a machine connection or naming a machine.
        /// </summary>
        /// <typeparam name="T">Generic type of device ViewModel</typeparam>
        /// <param name="machineVM">The machine ViewModel</param>
        /// <returns>The created ViewModel</returns>
        T CreateViewModel<T>(IMachineConnectionViewModel machineVM);

        /// <summary>
        /// Destroys the provided ViewModel.
        /// </summary>
        /// <typeparam name="T">Generic type inheriting from IViewModel</typeparam>
        /// <param name="viewModel">The ViewModel to destroy.</param>
        void Destroy<T>(T viewModel) where T : IViewModel;
    }
}
