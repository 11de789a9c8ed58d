/*
 * Sends hand-entered test requests to a device, either over HTTPS through its network connection
 * or over its serial connection. Both commands take a TestDeviceCommandValues holding method,
 * endpoint, body and device, and log the response text. Any exception is logged instead of
 * reaching the caller. Each command is enabled only when its connection exists on the device.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.Debugging;
using ElmeTia.Model.DeviceAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElmeTia.ViewModel.Commands.Testing
{
    /// <summary>
    /// Immutable parameter shared by the HTTPS and serial test commands.
    /// </summary>
    public class TestDeviceCommandValues
    {
        public string HTTPMethod { get; }
        public string APIEndpoint { get; }
        public string CommandBody { get; }
        public DeviceModel Device { get; }

        public TestDeviceCommandValues(string httpMethod, string apiEndpoint, string commandBody, DeviceModel device)
        {
            HTTPMethod = httpMethod;
            APIEndpoint = apiEndpoint;
            CommandBody = commandBody;
            Device = device;
        }
    }

    /// <summary>
    /// Async command that sends the request over the device's network connection.
    /// </summary>
    public class TestECHTTPSCommandCommand : RelayCommandAsync<TestDeviceCommandValues>
    {
        private readonly IDeviceHttpClientFactory httpClientFactory;

        public TestECHTTPSCommandCommand(IDeviceHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;

            canExecute = DeviceIsOnline;
            execute = ExecuteHTTPTestCommandAsync;
        }

        private bool DeviceIsOnline(TestDeviceCommandValues values)
        {
            return values != null && values.Device != null && values.Device.NetworkConnection != null;
        }

        private async Task ExecuteHTTPTestCommandAsync(TestDeviceCommandValues values)
        {
            // The method text becomes an HttpMethod as given, so the HTTPS path is not limited to
            // the four verbs the serial path accepts.
            var command = new DeviceHTTPSTestCommand(values.Device.NetworkConnection, values.APIEndpoint, values.CommandBody,
                new HttpMethod(values.HTTPMethod), httpClientFactory);

            try
            {
                DeviceCommandResponse<object> response = await command.ExecuteAsync();
                Log.Info(response.ToString());
            }
            catch (Exception error)
            {
                Log.Exception(error, "");
            }
        }
    }

    /// <summary>
    /// Synchronous command that sends the request over the device's serial connection.
    /// </summary>
    public class TestDeviceSerialCommandCommand : RelayCommand<TestDeviceCommandValues>
    {
        public TestDeviceSerialCommandCommand()
        {
            canExecute = SerialDeviceAvailable;
            execute = ExecuteSerialTestCommand;
        }

        private bool SerialDeviceAvailable(TestDeviceCommandValues values)
        {
            return values != null && values.Device != null && values.Device.SerialConnection != null;
        }

        private void ExecuteSerialTestCommand(TestDeviceCommandValues values)
        {
            try
            {
                DeviceSerialCommand command;
                // Matching is case-sensitive, so "get" reaches the default branch.
                switch (values.HTTPMethod)
                {
                    // GET with serial command just expects an endpoint, so there's no need to include the command body
                    case "GET":
                        // GET and DELETE take only the endpoint; the command body is ignored.
                        command = new DeviceSerialEncryptedGetCommand(values.Device.SerialConnection, values.APIEndpoint);
                        break;
                    case "DELETE":
                        command = new DeviceSerialEncryptedDeleteCommand(values.Device.SerialConnection, values.APIEndpoint);
                        break;
                    case "POST":
                    case "PUT":
                        // POST and PUT share one command that carries the body and the method.
                        command = new DeviceSerialTestCommand(values.Device.SerialConnection, values.APIEndpoint, values.CommandBody, new HttpMethod(values.HTTPMethod));
                        break;
                    default:
                        // Thrown inside the try, so an unsupported method ends up in the log
                        // rather than at the caller.
                        throw new ArgumentException("bad operation");
                }


                Log.Info(command.Execute().ToString());
            }
            catch (Exception error)
            {
                Log.Exception(error, "");
            }
        }
    }
}
