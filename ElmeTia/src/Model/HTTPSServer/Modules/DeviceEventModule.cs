using ElmeTia.Logging;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle Http Post requests for device events.
    /// </summary>
    public abstract class DeviceEventModule : HttpModuleBase
    {
        public DeviceEventModule(IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator) { }

        /// <summary>
        /// Gets the body string from a request.
        /// </summary>
        /// <param name="request">The request to get the body string from.</param>
        /// <returns>The body string from the request.</returns>
        protected static async Task<string> GetBodyStringFromRequest(Ceen.IHttpRequest request)
        {
            // All device event endpoints share this check, so a request with any other method gets
            // 405 before its body is read.
            if (new HttpMethod(request.Method) != HttpMethod.Post)
                throw new HttpException(HttpStatusCode.MethodNotAllowed, "Device requests must be POST");

            // When a Content-Type header is present, the charset is taken from it; without one the
            // body is decoded as UTF-8.
            System.Text.Encoding encoding = !String.IsNullOrEmpty(request.ContentType) ?
                            Ceen.RequestUtility.GetEncodingForContentType(request)
                            : System.Text.Encoding.UTF8;

            return await Ceen.RequestUtility.ReadAllAsStringAsync(request.Body, encoding);
        }

        /// <summary>
        /// Gets the IP4 address of an <see cref="EndPoint"/> or null if IP6 used.
        /// </summary>
        /// <param name="endpoint">The endpoint to get the IP4 address of.</param>
        /// <returns>The IP4 address of the endpoint if available.</returns>
        protected static string GetIPv4StringFromEndpoint(EndPoint endpoint)
        {
            // We are only accepting ipv4.
            if (endpoint is IPEndPoint ipEndpoint && ipEndpoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                return ipEndpoint.Address.ToString();
            // Callers get null for IPv6 or non-IP endpoints and must cope with a missing address.
            return null;
        }    
    }
}
