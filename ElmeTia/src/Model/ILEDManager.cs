using System.Drawing;
using System.Threading.Tasks;

namespace ElmeTia.Model
{
    /// <summary>
    /// Sets a device's LEDs and restores the configuration that was there before.
    /// </summary>
    public interface ILEDManager
    {
        /// <summary>
        /// Returns false when the LED could not be set.
        /// </summary>
        bool SetStatusLED(DeviceModel device, LEDMode mode, Color color, int onTime = 500, int offTime = 500);

        Task<bool> SetStatusLEDAsync(DeviceModel device, LEDMode mode, Color color, int onTime, int offTime);

        /// <summary>
        /// Shows an error on the status LED, which reverts after a while.
        /// </summary>
        bool SetStatusErrorLED(DeviceModel device, LEDMode mode, Color color, int onTime = 500, int offTime = 500);

        Task<bool> SetLEDAsync(DeviceModel device, LEDType type, LEDMode mode, Color color, int onTime, int offTime);

        bool CanApplyPreviousConfig(DeviceModel device);

        /// <summary>
        /// Restores the LED configuration in use before the last change.
        /// </summary>
        bool ApplyPreviousConfig(DeviceModel device);

        Task<bool> ApplyPreviousConfigAsync(DeviceModel device);
    }
}
