/*
 * Provides editable copies of a connected machine's name, brand, model, head and needle counts and
 * rotation flag, taken from the machine view model at construction. It also creates an output file
 * type list for the machine, choosing the connection type from the machine view model's concrete
 * class. Dispose destroys that list. Edits change only these copies, never MachineVM.
 */
using ElmeTia.Model;
using ElmeTia.Model.Product;

namespace ElmeTia.ViewModel
{
    public class MachineInfoViewModel : ObservableObject, IMachineInfoViewModel
    {
        private string _machineName;
        private string _machineModel;
        private string _machineBrand;
        private int _headsCount;
        private int _needlesCount;
        private bool _rotateDesign;
        private readonly IViewModelFactory viewModelFactory;
        private readonly IProdDiff prodDiff;

        public IMachineConnectionViewModel MachineVM { get; }

        public string MachineName
        {
            get => _machineName;
            set => SetProperty(ref _machineName, value, nameof(MachineName));
        }

        public bool RotateDesign
        {
            get => _rotateDesign;
            set => SetProperty(ref _rotateDesign, value, nameof(RotateDesign));
        }

        public string MachineBrand
        {
            get => _machineBrand;
            set => SetProperty(ref _machineBrand, value, nameof(MachineBrand));
        }

        public string MachineModel
        {
            get => _machineModel;
            set => SetProperty(ref _machineModel, value, nameof(MachineModel));
        }

        public int HeadsCount
        {
            get => _headsCount;
            set => SetProperty(ref _headsCount, value, nameof(HeadsCount));
        }

        public int NeedlesCount
        {
            get => _needlesCount;
            set => SetProperty(ref _needlesCount, value, nameof(NeedlesCount));
        }

        public bool CommercialMachinesSupported => prodDiff.HasFeature(ProductFeature.FEATURE_EMBROIDERY_CONNECT_COMMERCIAL_MACHINES);

        public IOutputFileTypeListViewModel OutputFileTypeListViewModel { get; }

        public MachineInfoViewModel(IMachineConnectionViewModel machineVM, IViewModelFactory viewModelFactory, IProdDiff prodDiff)
        {
            this.viewModelFactory = viewModelFactory;
            this.prodDiff = prodDiff;
            MachineVM = machineVM;

            // Any machine view model that is not a HappyMachineViewModel is treated as a Brother
            // machine. Example: a BrotherMachineViewModel keeps BrotherMachine, and a
            // HappyMachineViewModel switches to HappyMachine.
            var machineType = MachineConnectionType.BrotherMachine;
            if (machineVM is BrotherMachineViewModel)
            {
                machineType = MachineConnectionType.BrotherMachine;
            }
            if (machineVM is HappyMachineViewModel)
            {
                machineType = MachineConnectionType.HappyMachine;
            }
            OutputFileTypeListViewModel = viewModelFactory.CreateOutputFileTypeListViewModel(machineType, machineVM.OutputFileType);

            // Values are copied once, so later changes on MachineVM are not reflected here.
            MachineName = MachineVM.Name;
            RotateDesign = MachineVM.RotateDesign;
            MachineBrand = MachineVM.MachineBrand;
            MachineModel = MachineVM.MachineModel;
            HeadsCount = MachineVM.HeadsCount;
            NeedlesCount = MachineVM.NeedlesCount;
        }

        public void Dispose()
        {
            // The list was created by this instance through the factory, so this instance destroys
            // it.
            viewModelFactory.Destroy(OutputFileTypeListViewModel);
        }
    }
}
