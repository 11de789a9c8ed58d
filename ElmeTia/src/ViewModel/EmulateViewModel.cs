/*
 * Holds the editable emulation, serial and compatibility settings for the selected device, and
 * tracks whether they differ from the last applied state. The constructor reads the device's
 * current profile and flags and copies the emulation flags into private baseline fields.
 * CanApplyChanges compares the live properties with those baselines and with the device model,
 * GetEmulateValues packages the live values, and EmulateUpdated moves the baselines forward once
 * the values have been applied.
 */
using System;
using ElmeTia.Model;
using ElmeTia.ViewModel.Commands.DeviceConfig;

namespace ElmeTia.ViewModel
{
    public sealed class EmulateViewModel : ObservableObject, IEmulateViewModel
    {
        private readonly IDeviceVersionCompatibility versionCompat;

        /// <summary>
        /// These are the baselines for the emulation flags, captured in the constructor and in
        /// EmulateUpdated; _enableEmulation is instead the backing field of ShouldEmulate.
        /// </summary>
        private bool _shouldEmulate,
                     _emulateYEData,
                     _emulateSandisk,
                     _enableEmulation;


        public IDeviceViewModel DeviceVM { get; }
        public bool ShouldEmulate
        {
            get => _enableEmulation;
            set => SetProperty(ref _enableEmulation, value);
        }
        public bool EmulateYEDATA { get; set; }
        public bool EmulateSandisk { get; set; }
        public bool SerialEnabled { get; set; }
        public bool EnableCompatibilityMode { get; set; }

        /// <summary>
        /// This is evaluated from the device model on each read, and no change notification is
        /// raised for it.
        /// </summary>
        public bool CompatibilityModeAvailable => versionCompat.HasHDDCompatibilityOption(DeviceVM.Model);

        public EmulateViewModel(IDeviceSelectionHandler selector, IDeviceVersionCompatibility versionCompat)
        {
            this.versionCompat = versionCompat;
            DeviceVM = selector.SelectedDevice;
            SerialEnabled = DeviceVM.SerialEnabled;

            ShouldEmulate = !DeviceVM.EmulationProfile.IsDefaultEmulationProfile();
            EmulateYEDATA = DeviceVM.EmulationProfile.Equals(USBEmulationProfile.YEDataEmulationProfile);
            EmulateSandisk = DeviceVM.EmulationProfile.Equals(USBEmulationProfile.SanDiskEmulationProfile);

            _emulateSandisk = EmulateSandisk;
            _emulateYEData = EmulateYEDATA;
            _shouldEmulate = ShouldEmulate;
            EnableCompatibilityMode = DeviceVM.Model.EnableCompatibilityMode;

            // if we aren't emulating, the defaults should be the defaults
            if (!ShouldEmulate)
            {
                // This runs after the baselines are copied, so _emulateYEData keeps the device's
                // value. While ShouldEmulate stays false, CanApplyChanges ignores that difference.
                EmulateYEDATA = true;
            }
        }

        public bool CanApplyChanges()
        {
            // Serial and compatibility are compared with the model directly. The emulation type
            // flags count only while emulation is on, so switching between YEDATA and SanDisk with
            // emulation off does not enable applying.
            return DeviceVM.Model.SerialEnabled != SerialEnabled ||
                   DeviceVM.Model.EnableCompatibilityMode != EnableCompatibilityMode ||
                   _shouldEmulate != ShouldEmulate ||
                   (ShouldEmulate &&
                    (_emulateSandisk != EmulateSandisk ||
                     _emulateYEData != EmulateYEDATA));
        }

        public EmulateValues GetEmulateValues()
        {
            // SerialEnabled is passed negated as the fourth argument.
            return new EmulateValues(ShouldEmulate, EmulateYEDATA, EmulateSandisk, !SerialEnabled, EnableCompatibilityMode);
        }

        public void EmulateUpdated()
        {
            _emulateSandisk = EmulateSandisk;
            _emulateYEData = EmulateYEDATA;
            _shouldEmulate = ShouldEmulate;
        }
    }
}
