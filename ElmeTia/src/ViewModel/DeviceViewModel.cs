/*
 * Wraps a DeviceModel for the view layer. Nearly every property reads straight through to Model on
 * each get, so values follow the model with no copies kept here, and IsSelected is the only state
 * of its own. The constructor subscribes ModelPropertyChanged to the model's PropertyChanged, and
 * Dispose removes that subscription. GetAvailableNetworks asks the device for nearby Wi-Fi
 * networks under a wait cursor and turns HTTP failures into an error box and an empty result.
 */
using System.Collections.Generic;
using ElmeTia.Utilities;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model;

namespace ElmeTia.ViewModel
{
    public partial class DeviceViewModel : ObservableObject, IDeviceViewModel
    {
        private readonly IWaitCursorFactory waitCursorFactory;
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        #region Public Properties

        /// <summary>
        /// Must be non-null when passed in, since the constructor subscribes to its PropertyChanged
        /// event at once.
        /// </summary>
        public DeviceModel Model { get; protected set; }

        public string ID
        {
            get { return Model.ID; }
        }

        public string FirmwareVersion
        {
            get { return Model.FirmwareVersion; }
        }

        public string NetworkSSID
        {
            get { return Model.NetworkSSID; }
        }

        public WifiAuth SecurityType
        {
            get { return Model.SecurityType; }
        }

        public MachineConnectionNetworkStatus NetworkStatus
        {
            get { return Model.NetworkStatus; }
        }

        public bool IsLegal
        {
            get { return Model.IsLegal; }
        }

        public string MachineStatus
        {
            get { return Model.MachineStatus; }
        }

        public int MemorySize
        {
            get { return Model.MemorySize; }
        }

        public double StorageUsed
        {
            get { return Model.StorageUsed; }
        }

        public USBEmulationProfile EmulationProfile
        {
            get { return Model.EmulationProfile; }
        }

        public string Name
        {
            get { return Model.Name; }
        }

        public OutputFileTypeData OutputFileType
        {
            get { return Model.OutputFileType; }
        }

        public bool AutoDeletionEnabled
        {
            get { return Model.AutoDeletionEnabled; }
        }

        public bool AutoDeletionOnPull
        {
            get { return Model.AutoDeletionOnPull; }
        }

        public bool RotateDesign
        {
            get { return Model.RotateDesign; }
        }

        public string OutputFolder
        {
            get { return Model.OutputFolder; }
        }

        public bool SerialEnabled
        {
            get { return Model.SerialEnabled; }
        }

        public int HeadsCount
        {
            get { return Model.HeadsCount; }
        }

        public int NeedlesCount
        {
            get { return Model.NeedlesCount; }
        }

        public string MachineModel
        {
            get { return Model.MachineModel; }
        }

        public string MachineBrand
        {
            get { return Model.MachineBrand; }
        }

        public IDeviceSerialConnection SerialConnection
        {
            get { return Model.SerialConnection; }
        }

        public DeviceNetworkConnection NetworkConnection
        {
            get { return Model.NetworkConnection; }
        }

        #endregion

        #region Public functions

        public DeviceViewModel(DeviceModel model, IWaitCursorFactory waitCursorFactory)
        {
            this.waitCursorFactory = waitCursorFactory;
            Model = model;
            IsSelected = false;
            
            // The model's event keeps a reference to this view model until Dispose unsubscribes
            // it.
            Model.PropertyChanged += ModelPropertyChanged;
        }

        public void Dispose()
        {
            Model.PropertyChanged -= ModelPropertyChanged;
        }

        /// <summary>
        /// Sends a request to the device asking the devices to return a list of nearby networks that
        /// the node can connect on.
        /// </summary>
        public IEnumerable<WifiNetworkData> GetAvailableNetworks(IDeviceCommandFactory commandFactory)
        {
            try
            {
                // The using block disposes the wait cursor whether the block returns normally or
                // throws.
                using (waitCursorFactory.CreateWaitCursor())
                {
                    // Builds the get-networks command for this model, executes it and returns the
                    // network list from the response body.
                    return commandFactory.MakeGetWifiNetworks(Model).Execute<GetWifiNetworksData>(true).Body.wifiNetworks;
                }
            }
            catch (HttpException e)
            {
                // A 503 response shows the localized unavailable text; any other status is shown
                // as its number, for example 404 becomes "404".
                string error = (e.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable) ?
                    DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_DEVICE_CONNECTION_UNAVAILABLE) :
                    ((int)e.StatusCode).ToString();

                // The message is formatted with the device ID and that error text. Only
                // HttpException is caught here, so other exceptions still reach the caller.
                Utilities.MessageBox.ShowError(DraneZa.ResManager.GetFormattedString(DraneZa.StrKeys.IDS_GENERIC_COMMUNICATION_FAILURE, new object[] { ID, error }));
                // After the error box, callers get an empty list rather than an exception.
                return new List<WifiNetworkData>();
            }
        }
        #endregion        
    }
}
