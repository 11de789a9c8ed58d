/*
 * Wraps one DiscoveredBrotherMachine as a row in the setup list that raises change notifications.
 * The constructor copies brand, model and needle count from the model into notifying fields and
 * fixes heads at 1. Name and ID are read from the model on each access, and the ID is its MAC
 * address. The output file type passed in is only the starting choice; setting OutputFileTypeVM
 * later notifies bound views.
 */
using ElmeTia.Model.Brother;
using ElmeTia.ViewModel;
namespace ElmeTia.ViewModel
{
    public class DiscoveredBrotherMachineViewModel : ObservableObject, IDiscoveredMachineViewModel
    {
        private string _machineBrand;
        private string _machineModel;
        private int _headsCount;
        private int _needlesCount;

        private bool _rotateDesign;
        private OutputFileTypeViewModel _outputFileTypeVM;

        public string MachineBrand
        {
            get { return _machineBrand; }
            set { SetProperty(ref _machineBrand, value, "MachineBrand"); }
        }

        public string MachineModel
        {
            get { return _machineModel; }
            set { SetProperty(ref _machineModel, value, "MachineModel"); }
        }

        public int HeadsCount
        {
            get { return _headsCount; }
            set { SetProperty(ref _headsCount, value, "HeadsCount"); }
        }

        public int NeedlesCount
        {
            get { return _needlesCount; }
            set { SetProperty(ref _needlesCount, value, "NeedlesCount"); }
        }

        public bool RotateDesign
        {
            get { return _rotateDesign; }
            set { SetProperty(ref _rotateDesign, value, "RotateDesign"); }
        }

        public OutputFileTypeViewModel OutputFileTypeVM
        {
            get { return _outputFileTypeVM; }
            set { SetProperty(ref _outputFileTypeVM, value, "OutputFileTypeVM"); }
        }
        /// <summary>
        /// No field backs these two members and they raise no notification, so they always show the
        /// model given to the constructor; an updated machine gets a new view model instead.
        /// </summary>
        public string MachineName { get { return Model.Name; } }
        public string ID { get { return Model.MACAddress; } }
        public DiscoveredBrotherMachine Model { get; }

        public DiscoveredBrotherMachineViewModel(DiscoveredBrotherMachine model, OutputFileTypeViewModel outputFileTypeVM)
        {
            Model = model;
            HeadsCount = 1;                 // we can only have one head for basic/single needle machines
            NeedlesCount = Model.NeedlesCount;
            MachineBrand = Model.MachineBrand;
            MachineModel = Model.MachineModel;
            OutputFileTypeVM = outputFileTypeVM;
        }
    }
}
