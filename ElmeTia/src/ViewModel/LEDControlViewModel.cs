/*
 * Backs an LED test panel. The view chooses one LED type, one mode, an RGB color and on/off
 * timings, and two async commands either send that setting to a device through the LED manager or
 * restore the device's previous LED configuration. LEDTypeViewModel and LEDModeViewModel wrap an
 * enum value with a selection flag, so the lists can be bound as choice groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElmeTia.Model;
using ElmeTia.Logging;
using ElmeTia.ViewModel.Commands;
using System.Windows.Input;
using System.Drawing;

namespace ElmeTia.ViewModel
{
    public class LEDTypeViewModel
    {
        public LEDType Type { get; }

        public bool IsSelected { get; set; }

        public LEDTypeViewModel(LEDType type, bool isSelected = false)
        {
            Type = type;
            IsSelected = isSelected;
        }
    }

    public class LEDModeViewModel
    {
        public LEDMode Mode { get; }

        public bool IsSelected { get; set; }

        public LEDModeViewModel(LEDMode mode, bool isSelected = false)
        {
            Mode = mode;
            IsSelected = isSelected;
        }
    }

    public sealed class LEDControlViewModel : ObservableObject, ILEDControlViewModel
    {
        private readonly ILEDManager ledManager;

        #region Commands

        private ICommand _setLEDsCommand,
                         _rollbackLEDsCommand;

        #endregion

        public int Red { get; set; }

        public int Blue { get; set; }

        public int Green { get; set; }

        public int OnTime { get; set; }

        public int OffTime { get; set; }

        public List<LEDTypeViewModel> LEDTypes { get; private set; }

        public List<LEDModeViewModel> LEDModes { get; private set; }

        #region Commands
        /// <summary>
        /// The command is created on first access and then reused. Its argument is the target
        /// device, and it is enabled only when that device has a network or serial connection.
        /// </summary>
        public ICommand SetLEDsCommand =>
            _setLEDsCommand ?? (_setLEDsCommand = new RelayCommandAsync<DeviceModel>(SetLEDs, DeviceHasConnection, DefaultCommandExceptionHandler));

        /// <summary>
        /// Enabled only when the device is connected and the LED manager reports a previous
        /// configuration it can reapply for that device.
        /// </summary>
        public ICommand RollbackLEDsCommand =>
            _rollbackLEDsCommand ?? (_rollbackLEDsCommand = new RelayCommandAsync<DeviceModel>(RollbackLEDs, CanRollback, DefaultCommandExceptionHandler));

        #endregion Commands

        #region Constructors

        public LEDControlViewModel()
        {
            InitDefaults();
        }

        public LEDControlViewModel(ILEDManager ledManager)
        {
            this.ledManager = ledManager;
            InitDefaults();
        }               

        #endregion Constructors

        #region Methods

        private bool DeviceHasConnection(DeviceModel device)
        {
            return device != null && (device.NetworkConnection != null || device.SerialConnection != null);
        }

        private bool CanRollback(DeviceModel device)
        {
            return DeviceHasConnection(device) && ledManager.CanApplyPreviousConfig(device);
        }

        /// <summary>
        /// Starting values are full white (255, 255, 255) and 500 for both on and off time, with
        /// Status as the selected type and on as the selected mode, so SetLEDs finds a selection on
        /// first use.
        /// </summary>
        private void InitDefaults()
        {
            Red = 255;
            Green = 255;
            Blue = 255;

            OnTime = 500;
            OffTime = 500;

            LEDTypes = new List<LEDTypeViewModel>
            {
                new LEDTypeViewModel(LEDType.Status, true),
                new LEDTypeViewModel(LEDType.Power),
                new LEDTypeViewModel(LEDType.Network)
            };

            LEDModes = new List<LEDModeViewModel>
            {
                new LEDModeViewModel(LEDMode.on, true),
                new LEDModeViewModel(LEDMode.off),
                new LEDModeViewModel(LEDMode.flash)
            };
        }

        private async Task SetLEDs(DeviceModel device)
        {
            // First takes the first entry whose IsSelected is true, and throws
            // InvalidOperationException if none is selected.
            LEDMode selectedMode = LEDModes.First(mode => mode.IsSelected).Mode;
            LEDType selectedType = LEDTypes.First(type => type.IsSelected).Type;

            // The three-argument Color.FromArgb uses full alpha and throws ArgumentException for
            // any channel outside 0 to 255. For example, Red = 300 fails here before the manager
            // is called.
            await ledManager.SetLEDAsync(device, selectedType, selectedMode, Color.FromArgb(Red, Green, Blue), OnTime, OffTime);
        }

        private async Task RollbackLEDs(DeviceModel device)
        {
            await ledManager.ApplyPreviousConfigAsync(device);
        }

        private void DefaultCommandExceptionHandler(Exception ex)
        {
            // The exception is logged and then rethrown, not swallowed.
            Log.Exception(ex);
            throw ex;
        }

        #endregion Methods
    }
}
