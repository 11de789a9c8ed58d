using System.Drawing;
using System.Threading.Tasks;
using ElmeTia.Model;

namespace ElmeTia.Tests.Support
{
    /// <summary>
    /// Stands for the program's LEDManager until it is in the build: every LED change reports
    /// success.
    /// </summary>
    public class LEDManagerDouble : ILEDManager
    {
        public bool SetStatusLED(DeviceModel device, LEDMode mode, Color color, int onTime = 500, int offTime = 500) => true;

        public Task<bool> SetStatusLEDAsync(DeviceModel device, LEDMode mode, Color color, int onTime, int offTime) => Task.FromResult(true);

        public bool SetStatusErrorLED(DeviceModel device, LEDMode mode, Color color, int onTime = 500, int offTime = 500) => true;

        public Task<bool> SetLEDAsync(DeviceModel device, LEDType type, LEDMode mode, Color color, int onTime, int offTime) => Task.FromResult(true);

        public bool CanApplyPreviousConfig(DeviceModel device) => true;

        public bool ApplyPreviousConfig(DeviceModel device) => true;

        public Task<bool> ApplyPreviousConfigAsync(DeviceModel device) => Task.FromResult(true);
    }
}
