/*
 * Switches DeviceHTTPCommand to an HTTPS client by overriding GetHttpClient to create a
 * DeviceHttpsClient for the connection. Everything else comes from the base, including retries,
 * error mapping and the api/<Command> request. The shorter constructor fills Body with an empty
 * object.
 */
using ElmeTia.Model.Security;
using System;
using System.Net.Http;

namespace ElmeTia.Model.DeviceAPI
{
    public class DeviceHTTPSCommand : DeviceHTTPCommand
    {

        public DeviceHTTPSCommand(DeviceNetworkConnection connection, string command, HttpMethod operation, IDeviceHttpClientFactory httpClientFactory)
            : this(connection, command, operation, new {}, httpClientFactory) { }

        public DeviceHTTPSCommand(DeviceNetworkConnection connection, string command, HttpMethod operation, object body, IDeviceHttpClientFactory httpClientFactory)
            : base(connection, command, operation, body, httpClientFactory)
        {
            this.connection = connection ?? throw new ArgumentNullException("connection");
        }

        protected override IDeviceHttpClient GetHttpClient()
        {
            return httpClientFactory.Create<DeviceHttpsClient>(connection);
        }
    }
}
