/*
 * View models for network adapter and Wi-Fi settings screens. `NetworkAdapterViewModel` pairs an
 * adapter name and description into one display label. `NetworkInformationViewModel` holds one
 * network's SSID, allowed security types, and credentials. It raises PropertyChanged for each
 * bound field. Changing the security type also notifies the two derived flags that say whether a
 * user name or password is needed.
 */
using System.ComponentModel;
using System.Linq;
using ElmeTia;
using ElmeTia.Model;

namespace ElmeTia.ViewModel
{
    public class NetworkAdapterViewModel
    {
        public string Name { get; }

        public string Description { get; }

        public virtual string DisplayString
        {
            // For example, Name "eth0" and Description "Wired" give "Wired (eth0)". After the
            // parameterless constructor both are null, which yields " ()".
            get { return Description + " (" + Name + ")"; }
        }

        #region Constructor(s)

         public NetworkAdapterViewModel()
        {
        }

        public NetworkAdapterViewModel(string name, string description)
        {
            Name = name;
            Description = description;
        }

        #endregion
    }

    public class NetworkInformationViewModel : ObservableObject
    {
        #region Private Members
        private string _displaySSID;
        /// <summary>
        /// Starts equal to the display SSID but is stored separately, so edits do not change
        /// DisplaySSID.
        /// </summary>
        private string _editableSSID;
        private WifiAuth[] _securityTypes;
        private string _userName;
        private string _password;
        private bool _showPassword;
        private bool _isSelected;
        private WifiAuth _selectedSecurityType;
        private bool _hidden;
        #endregion

        public string DisplaySSID
        {
            get { return _displaySSID; }
            set { SetProperty(ref _displaySSID, value); }
        }

        public string EditableSSID
        {
            get { return _editableSSID; }
            set { SetProperty(ref _editableSSID, value); }
        }

        public WifiAuth[] SecurityTypes
        {
            get { return _securityTypes; }
            set { SetProperty(ref _securityTypes, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public bool ShowPassword
        {
            get { return _showPassword; }
            set { SetProperty(ref _showPassword, value); }
        }

        public bool Hidden
        {
            get { return _hidden; }
            set { SetProperty(ref _hidden, value); }
        }

        /// <summary>
        /// Protected setter: only this class and subclasses can change it; the constructor sets it
        /// to false.
        /// </summary>
        public bool IsCustom { get; protected set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public bool IsSSIDEditable { get; protected set; }

        public bool RequiresUserName => SelectedSecurityType == WifiAuth.WPAEnterprise;

        /// <summary>
        /// True for every security type except None (an open network).
        /// </summary>
        public bool RequiresPassword => SelectedSecurityType != WifiAuth.None;

        public WifiAuth SelectedSecurityType
        {
            get => _selectedSecurityType;
            set
            {
                SetProperty(ref _selectedSecurityType, value);
                // Raised on every set, even when SetProperty found no change, because both flags
                // derive from this value.
                RaisePropertyChangedEvent(nameof(RequiresUserName));
                RaisePropertyChangedEvent(nameof(RequiresPassword));
            }
        }

        #region Constructor(s)


        public NetworkInformationViewModel(string ssid, WifiAuth[] securityTypes)
        {
            // An empty list is replaced by a one-element array holding the enum's default value,
            // so First below always has an element; a null argument throws here.
            if (!securityTypes.Any())
                SecurityTypes = new WifiAuth[1];
            else
                SecurityTypes = securityTypes;

            // Uses the setter so the dependent flags are notified as well.
            SelectedSecurityType = SecurityTypes.First();

            DisplaySSID = ssid;
            EditableSSID = ssid;
            UserName = string.Empty;
            Password = string.Empty;
            ShowPassword = false;
            IsSelected = false;
            IsSSIDEditable = false;
            Hidden = false;
            IsCustom = false;
        }

        /// <summary>
        /// Wraps a single security type in an array and delegates to the main constructor.
        /// </summary>
        public NetworkInformationViewModel(string ssid, WifiAuth securityType) : this(ssid, new WifiAuth[] { securityType })
        {
        }

        #endregion
    }
}
