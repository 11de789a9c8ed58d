/*
 * Holds the observable state of one device, including firmware, Wi-Fi, machine, storage, USB
 * emulation and output settings, plus its network and serial connection objects. Most setters hand
 * the new value and the property name to SetProperty from ObservableObject. A few setters do more.
 * Setting NetworkConnection also sets NetworkStatus, and setting IsLegal to false calls
 * SetOffline. SetOffline drops the network connection, marks the machine "Stopped" and clears the
 * LED history. The ID constructor relies on this to start every new device offline.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.ViewModel;

namespace ElmeTia.Model
{
	public class DeviceModel : ObservableObject
	{
		private string _firmwareVersion;

		private FirmwareVariant _firmwareVariant;

		private string _networkSSID;

		private WifiAuth _securityType;

		private MachineConnectionNetworkStatus _networkStatus;

		private bool _isLegal;

		/// <summary>
		/// Backs the Name property; it holds no connection object.
		/// </summary>
		private string _machineConnection;

		private OutputFileTypeData _outputFileType;

		private string _machineStatus;

		private int _memorySize;

		private double _storageUsed;

		private int _memoryAvailable;

		private bool _autoDeletionEnabled;

		/// <summary>
		/// Nullable, so it can hold no value as well as true or false.
		/// </summary>
		private bool? _queuedAutoDeletionEnabledValue;

		private USBEmulationProfile _emulationProfile;

		private bool _enableCompatibilityMode;

		private bool _autoDeletionOnPull;

		private string _outputFolder;

		private bool _serialEnabled;

		private string _machineModel;

		private int _headsCount;

		private int _needlesCount;

		private string _machineBrand;

		private DeviceNetworkConnection _networkConnection;

		private IDeviceSerialConnection _serialConnection;

		public string ID { get; set; }

		public string FirmwareVersion
		{
			get
			{
				return _firmwareVersion;
			}
			set
			{
				SetProperty(ref _firmwareVersion, value, "FirmwareVersion");
			}
		}

		public FirmwareVariant FirmwareVariant
		{
			get
			{
				return _firmwareVariant;
			}
			set
			{
				SetProperty(ref _firmwareVariant, value, "FirmwareVariant");
			}
		}

		public string NetworkSSID
		{
			get
			{
				return _networkSSID;
			}
			set
			{
				SetProperty(ref _networkSSID, value, "NetworkSSID");
			}
		}

		public WifiAuth SecurityType
		{
			get
			{
				return _securityType;
			}
			set
			{
				SetProperty(ref _securityType, value, "SecurityType");
			}
		}

		public MachineConnectionNetworkStatus NetworkStatus
		{
			get
			{
				return _networkStatus;
			}
			set
			{
				SetProperty(ref _networkStatus, value, "NetworkStatus");
			}
		}

		public string MachineStatus
		{
			get
			{
				return _machineStatus;
			}
			set
			{
				SetProperty(ref _machineStatus, value, "MachineStatus");
			}
		}

		public int MemorySize
		{
			get
			{
				return _memorySize;
			}
			set
			{
				SetProperty(ref _memorySize, value, "MemorySize");
			}
		}

		public int HeadsCount
		{
			get
			{
				return _headsCount;
			}
			set
			{
				SetProperty(ref _headsCount, value, "HeadsCount");
			}
		}

		public int NeedlesCount
		{
			get
			{
				return _needlesCount;
			}
			set
			{
				SetProperty(ref _needlesCount, value, "NeedlesCount");
			}
		}

		public string MachineModel
		{
			get
			{
				return _machineModel;
			}
			set
			{
				SetProperty(ref _machineModel, value, "MachineModel");
			}
		}

		public string MachineBrand
		{
			get
			{
				return _machineBrand;
			}
			set
			{
				SetProperty(ref _machineBrand, value, "MachineBrand");
			}
		}

		public int MemoryAvailable
		{
			get
			{
				return _memoryAvailable;
			}
			set
			{
				SetProperty(ref _memoryAvailable, value, "MemoryAvailable");
			}
		}

		public double StorageUsed
		{
			get
			{
				return _storageUsed;
			}
			set
			{
				SetProperty(ref _storageUsed, value, "StorageUsed");
			}
		}

		public bool AutoDeletionEnabled
		{
			get
			{
				return _autoDeletionEnabled;
			}
			set
			{
				SetProperty(ref _autoDeletionEnabled, value, "AutoDeletionEnabled");
			}
		}

		public USBEmulationProfile EmulationProfile
		{
			get
			{
				return _emulationProfile;
			}
			set
			{
				SetProperty(ref _emulationProfile, value, "EmulationProfile");
			}
		}

		public bool EnableCompatibilityMode
		{
			get
			{
				return _enableCompatibilityMode;
			}
			set
			{
				SetProperty(ref _enableCompatibilityMode, value, "EnableCompatibilityMode");
			}
		}

		public bool SerialEnabled
		{
			get
			{
				return _serialEnabled;
			}
			set
			{
				SetProperty(ref _serialEnabled, value, "SerialEnabled");
			}
		}

		public bool IsLegal
		{
			get
			{
				return _isLegal;
			}
			set
			{
				SetProperty(ref _isLegal, value, "IsLegal");
				// The value is stored first and SetOffline runs afterwards. Each assignment of
				// false calls it, even when the device is already not legal; true triggers nothing
				// more.
				if (!value)
				{
					SetOffline();
				}
			}
		}

		public bool? QueuedAutoDeletionEnabledValue
		{
			get
			{
				return _queuedAutoDeletionEnabledValue;
			}
			set
			{
				SetProperty(ref _queuedAutoDeletionEnabledValue, value, "QueuedAutoDeletionEnabledValue");
			}
		}

		public string Name
		{
			get
			{
				return _machineConnection;
			}
			set
			{
				SetProperty(ref _machineConnection, value, "Name");
			}
		}

		public bool AutoDeletionOnPull
		{
			get
			{
				return _autoDeletionOnPull;
			}
			set
			{
				SetProperty(ref _autoDeletionOnPull, value, "AutoDeletionOnPull");
			}
		}

		/// <summary>
		/// This and the other auto-properties below bypass SetProperty, so changing them raises no
		/// notification through it.
		/// </summary>
		public bool RotateDesign { get; set; }

		public OutputFileTypeData OutputFileType
		{
			get
			{
				return _outputFileType;
			}
			set
			{
				SetProperty(ref _outputFileType, value, "OutputFileType");
			}
		}

		public bool IsUpdating { get; set; }

		public string OutputFolder
		{
			get
			{
				return _outputFolder;
			}
			set
			{
				SetProperty(ref _outputFolder, value, "OutputFolder");
			}
		}

		public string BasicAuthPassword { get; set; }

		public LEDConfigHistory LEDConfigHistory { get; set; }

		public IDeviceSerialConnection SerialConnection
		{
			get
			{
				return _serialConnection;
			}
			set
			{
				SetProperty(ref _serialConnection, value, "SerialConnection");
			}
		}

		public DeviceNetworkConnection NetworkConnection
		{
			get
			{
				return _networkConnection;
			}
			set
			{
				// Status is set before the connection is stored: null gives NotReady, and any
				// connection object gives Ready.
				NetworkStatus = ((value == null) ? MachineConnectionNetworkStatus.NotReady : MachineConnectionNetworkStatus.Ready);
				SetProperty(ref _networkConnection, value, "NetworkConnection");
			}
		}

		/// <summary>
		/// Only the LED history is created here; ID, EmulationProfile and OutputFileType stay null.
		/// </summary>
		public DeviceModel()
		{
			LEDConfigHistory = new LEDConfigHistory();
		}

		public DeviceModel(string ID)
		{
			this.ID = ID;
			// This must come before IsLegal = false. That setter calls SetOffline, which clears
			// LEDConfigHistory and would fail on a null history.
			LEDConfigHistory = new LEDConfigHistory();
			IsLegal = false;
			FirmwareVariant = FirmwareVariant.Unknown;
			// Each device gets its own copy instead of sharing the static default instance.
			EmulationProfile = USBEmulationProfile.DefaultEmulationProfile.Clone();
			OutputFileType = OutputFileTypeData.Empty.Clone();
			SetOffline();
		}

		/// <summary>
		/// Assigning null goes through the NetworkConnection setter, so NetworkStatus also becomes
		/// NotReady. Clear empties both the stack and Current.
		/// </summary>
		public void SetOffline()
		{
			NetworkConnection = null;
			MachineStatus = "Stopped";
			LEDConfigHistory.Clear();
		}
	}
}
