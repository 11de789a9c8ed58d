/*
 * Accepts device business events. The base class authenticates the request first; the body is then
 * read as text and passed, with the sender's IPv4 address, to the device event manager, and an
 * empty 200 response is returned.
 */
using ElmeTia.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle Http Post requests for embroidery availability and unexpected device errors.
    /// </summary>
    public class DeviceBusinessEventModule : DeviceEventModule
    {
        private readonly IDeviceListenerEventManager deviceEventManager;

        public DeviceBusinessEventModule(IDeviceListenerEventManager deviceEventManager, IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator) => this.deviceEventManager = deviceEventManager;

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override async Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
        {
            // A request that is not POST throws an HttpException here, which the base class turns
            // into a 405 response.
            string bodyString = await GetBodyStringFromRequest(request);
            // The address argument is null when the remote endpoint is not an IPv4 endpoint.
            deviceEventManager.HandleBusinessEvent(bodyString, GetIPv4StringFromEndpoint(request.RemoteEndPoint));
            // A null result makes the base class write no response body.
            return (null, Ceen.HttpStatusCode.OK);
        }
    }
}
