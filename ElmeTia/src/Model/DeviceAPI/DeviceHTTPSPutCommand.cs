/*
 * HTTPS PUT command; it overrides GetHttpRequest to attach Body as UTF-8 application/json content
 * built by ToJSONString, which is its only difference from the base request.
 */
using System.Net.Http;

namespace ElmeTia.Model.DeviceAPI
{
    public class DeviceHTTPSPutCommand : DeviceHTTPSCommand
    {
        public DeviceHTTPSPutCommand(DeviceNetworkConnection connection, string command, object body, IDeviceHttpClientFactory httpClientFactory)
            : base(connection, command, HttpMethod.Put, body, httpClientFactory)
        {
        }

        protected override HttpRequestMessage GetHttpRequest()
        {
            return new HttpRequestMessage(Operation, $"api/{Command}")
            {
                Content = new StringContent(ToJSONString(), System.Text.Encoding.UTF8, "application/json")
            };
        }
    }
}
