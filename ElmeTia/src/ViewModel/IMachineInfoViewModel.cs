using System;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Editable copy of a machine's details, created with IViewModelFactory.CreateViewModel from
    /// the machine view model.
    /// </summary>
    public interface IMachineInfoViewModel : IViewModel, IDisposable
    {
        IMachineConnectionViewModel MachineVM { get; }

        string MachineName { get; set; }

        bool RotateDesign { get; set; }

        string MachineBrand { get; set; }

        string MachineModel { get; set; }

        int HeadsCount { get; set; }

        int NeedlesCount { get; set; }

        bool CommercialMachinesSupported { get; }

        IOutputFileTypeListViewModel OutputFileTypeListViewModel { get; }
    }
}
