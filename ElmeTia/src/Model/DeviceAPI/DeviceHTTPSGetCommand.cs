/*
 * HTTPS GET command with an empty body and no request content, sent to api/<Command>.
 */
using System.Net.Http;

namespace ElmeTia.Model.DeviceAPI
{
    public class DeviceHTTPSGetCommand : DeviceHTTPSCommand
    {
        public DeviceHTTPSGetCommand(DeviceNetworkConnection connection, string command, IDeviceHttpClientFactory httpClientFactory)
            : base(connection, command, HttpMethod.Get, httpClientFactory)
        {
        }
    }
}
