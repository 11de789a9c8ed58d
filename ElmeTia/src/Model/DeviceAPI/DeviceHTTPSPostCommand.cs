/*
 * HTTPS POST command whose request carries Body as indented JSON, encoded as UTF-8 with content
 * type application/json; the override differs from the base request only by adding that content.
 */
using System.Net.Http;
using System.Text;

namespace ElmeTia.Model.DeviceAPI
{
    public class DeviceHTTPSPostCommand : DeviceHTTPSCommand
    {
        public DeviceHTTPSPostCommand(DeviceNetworkConnection connection, string command, object body, IDeviceHttpClientFactory httpClientFactory)
            : base(connection, command, HttpMethod.Post, body, httpClientFactory)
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
