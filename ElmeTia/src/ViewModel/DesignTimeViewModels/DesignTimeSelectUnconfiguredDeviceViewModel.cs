/*
 * Design-time list of two unconfigured devices on COM1 and COM2 that share a firmware version but
 * have different firmware variants.
 */
using ElmeTia.Model;
using System.Collections.Generic;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeSelectUnconfiguredDeviceViewModel : DesignTimeViewModel
    {
        public List<UnconfiguredDeviceData> UnconfiguredDevices { get; }

        public DesignTimeSelectUnconfiguredDeviceViewModel()
        {
            UnconfiguredDevices = new List<UnconfiguredDeviceData>()
            {
                new UnconfiguredDeviceData("COM1", "1234567890", "1.0.0", FirmwareVariant.TC58),
                new UnconfiguredDeviceData("COM2", "8888888888", "1.0.0", FirmwareVariant.S34MS02),
            };
        }
    }
}
