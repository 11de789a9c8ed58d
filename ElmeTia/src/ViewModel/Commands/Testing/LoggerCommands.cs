/*
 * Two async commands that send logger requests to a device through the command factory and log the
 * device's reply. UpdateLoggerValues pairs the target device with the logger configuration to
 * send.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using System;
using System.Threading.Tasks;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class UpdateLoggerValues
    {
        public DeviceModel Device { get; }
        public LoggerConfigData LoggerConfigData { get; }

        public UpdateLoggerValues(DeviceModel device,
                                    LoggerConfigData loggerConfigData)
        {
            Device = device;
            LoggerConfigData = loggerConfigData;
        }
    }

    public class UpdateLoggerCommand : RelayCommandAsync<UpdateLoggerValues>
    {
        private readonly IDeviceCommandFactory commandFactory;

        public UpdateLoggerCommand(IDeviceCommandFactory commandFactory)
        {
            this.commandFactory = commandFactory;
            canExecute = CanUpdateLogger;
            execute = UpdateLogger;
        }

        private bool CanUpdateLogger(UpdateLoggerValues values)
        {
            // Only the values object and its Device are checked; a null LoggerConfigData is passed
            // on to the factory as it is.
            return (values != null && values.Device != null);
        }

        private async Task UpdateLogger(UpdateLoggerValues values)
        {
            try
            {
                // The device reply is logged at info level. Any exception is
                // logged and swallowed, so callers never see a failure.
                Log.Info((await commandFactory.MakeUpdateLogger(values.Device, values.LoggerConfigData).ExecuteAsync()).ToString());
            }
            catch(Exception ex)
            {
                Log.Exception(ex, "");
            }
        }
    }

    public class ResetLoggerCommand : RelayCommandAsync<DeviceModel>
    {
        private readonly IDeviceCommandFactory commandFactory;
        public ResetLoggerCommand(IDeviceCommandFactory commandFactory)
        {
            this.commandFactory = commandFactory;
            // This command takes the DeviceModel directly, so HasParam is its only guard.
            canExecute = HasParam;
            execute = ResetLogger;
        }

        private async Task ResetLogger(DeviceModel device)
        {
            try
            {
                // The reset reply is converted with ToString before logging, so the log shows
                // whatever text that type produces.
                Log.Info((await commandFactory.MakeResetLogger(device).ExecuteAsync()).ToString());
            }
            catch(Exception ex)
            {
                Log.Exception(ex, "");
            }
        }
    }
}
