/*
 * HTTPS DELETE command with an empty body; it keeps the base request, which sends no content, to
 * api/<Command>.
 */
using System.Net.Http;

namespace ElmeTia.Model.DeviceAPI
{
    public class DeviceHTTPSDeleteCommand : DeviceHTTPSCommand
    {
        public DeviceHTTPSDeleteCommand(DeviceNetworkConnection connection, string command, IDeviceHttpClientFactory httpClientFactory)
            : base(connection, command, HttpMethod.Delete, httpClientFactory)
        {
        }
    }
}
