/*
 * Observable settings record for one configured machine. Name, IPAddress and NetworkStatus can
 * change and go through SetProperty from ObservableObject. The hardware and output fields are
 * fixed at construction, and With returns a changed copy instead of altering them.
 */
using ElmeTia.ViewModel;
using System.Net;

namespace ElmeTia.Model.Happy
{
    public class HappyMachine : ObservableObject
    {
        private IPAddress _ipAddress;
        private MachineConnectionNetworkStatus _networkStatus;
        private string _name;
        
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string ID { get; private set; }

        public IPAddress IPAddress
        {
            get { return _ipAddress; }
            set { SetProperty(ref _ipAddress, value); }
        }

        public int NeedlesCount { get; private set; }
        public int HeadsCount { get; private set; }
        public string MachineModel { get; private set; }
        public bool RotateDesign { get; private set; }

        public MachineConnectionNetworkStatus NetworkStatus
        {
            get { return _networkStatus; }
            set { SetProperty(ref _networkStatus, value); }
        }

        public OutputFileTypeData OutputFileType { get; private set; }
        
        private HappyMachine()
        {
            IPAddress = null;
            NetworkStatus = MachineConnectionNetworkStatus.Disconnected;
        }

        /// <summary>
        /// Null arguments keep the current values, and Name, ID, NetworkStatus and IPAddress are
        /// always carried over. For example, With(needlesCount: 12) gives a new instance with 12
        /// needles and every other field taken from this one. Passing rotateDesign: false overrides
        /// a current true, because only null means keep.
        /// </summary>
        public HappyMachine With(string machineModel = null, string machineBrand = null, bool? rotateDesign = null, int? headsCount= null, int? needlesCount = null, OutputFileTypeData outputFileType = null) =>
            new HappyMachine(Name, ID, NetworkStatus, IPAddress, needlesCount ?? NeedlesCount,
                headsCount ?? HeadsCount, machineModel ?? MachineModel, rotateDesign ?? RotateDesign, outputFileType ?? OutputFileType);

        public HappyMachine(string name, string id, MachineConnectionNetworkStatus networkStatus, IPAddress ipAddress, int needlesCount, int headsCount, string machineModel, bool rotateDesign, OutputFileTypeData outputFileTypeData)
        {
            Name = name;
            ID = id;
            IPAddress = ipAddress;
            NeedlesCount = needlesCount;
            HeadsCount = headsCount;
            RotateDesign = rotateDesign;
            MachineModel = machineModel;
            NetworkStatus = networkStatus;
            // Stores what Clone returns, not the passed instance itself.
            OutputFileType = outputFileTypeData.Clone();
        }
    }
}
