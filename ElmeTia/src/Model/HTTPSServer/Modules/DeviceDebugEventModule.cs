using ElmeTia.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle Http Post requests for debug status events in the device.
    /// </summary>
    public class DeviceDebugEventModule : DeviceEventModule
    {
        /// <summary>
        /// The event manager to pass all device events to.
        /// </summary>
        private readonly IDeviceListenerEventManager deviceEventManager;

        /// <summary>
        /// Debug events follow the same path as business events but go to HandleDebugEvent.
        /// </summary>
        public DeviceDebugEventModule(IDeviceListenerEventManager deviceEventManager, IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator) => this.deviceEventManager = deviceEventManager;

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override async Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
        {
            // Non-POST requests get 405 from GetBodyStringFromRequest before any event is raised.
            string bodyString = await GetBodyStringFromRequest(request);
            // The address passed on is null for non-IPv4 senders.
            deviceEventManager.HandleDebugEvent(bodyString, GetIPv4StringFromEndpoint(request.RemoteEndPoint));
            // A null result means the response carries status 200 and no body.
            return (null, Ceen.HttpStatusCode.OK);
        }
    }
}
