/*
 * Plain-HTTP GET command: a DeviceHTTPCommand with an empty body that uses the base
 * DeviceHttpClient and sends no request content.
 */
using System.Net.Http;

namespace ElmeTia.Model.DeviceAPI
{
    public class DeviceHTTPGetCommand : DeviceHTTPCommand
    {
        public DeviceHTTPGetCommand(DeviceNetworkConnection connection, string command, IDeviceHttpClientFactory httpClientFactory)
            : base(connection, command, HttpMethod.Get, httpClientFactory)
        {
        }
    }
}
