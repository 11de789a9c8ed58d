/*
 * Same row shape as DiscoveredBrotherMachineViewModel, but for a DiscoveredHappyMachine: the brand
 * is a fixed literal, and only the model name and the needle count are copied from the model.
 * Heads is set to 1 on construction, though its setter stays public and notifying.
 */
using ElmeTia.Model.Happy;
using ElmeTia.ViewModel;
namespace ElmeTia.ViewModel
{
    public class DiscoveredHappyMachineViewModel : ObservableObject, IDiscoveredMachineViewModel
    {
        private string _machineModel;
        private int _headsCount;
        private int _needlesCount;
        private bool _rotateDesign;
        private OutputFileTypeViewModel _outputFileTypeVM;
        public string MachineBrand { get => "Happy"; }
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
        public string MachineName { get { return Model.Name; } }
        /// <summary>
        /// MAC address of the model; MachineSetupViewModel compares it with configured machine IDs
        /// and with existing rows to skip duplicates.
        /// </summary>
        public string ID { get { return Model.MACAddress; } }
        public DiscoveredHappyMachine Model { get; }

        /// <summary>
        /// The starting file type is whatever the matching list has selected when the row is built,
        /// not a default for this machine.
        /// </summary>
        public DiscoveredHappyMachineViewModel(DiscoveredHappyMachine model, OutputFileTypeViewModel outputFileTypeVM)
        {
            Model = model;
            HeadsCount = 1;                 // all the Happy machines are one head
            NeedlesCount = Model.NeedlesCount;
            MachineModel = Model.MachineModel;
            OutputFileTypeVM = outputFileTypeVM;
        }
    }
}
