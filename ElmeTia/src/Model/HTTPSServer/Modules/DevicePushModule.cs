using System.IO;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Post push requests to a device.
    /// </summary>
    public class DevicePushModule : MachineConnectionPushModule
    {
        /// <summary>
        /// Uploads handled here go to a device; the pushDestination parameter is used as the device
        /// ID.
        /// </summary>
        public DevicePushModule(IESRequestHandler esEventHandler, IHTTPRequestAuthenticator requestAuthenticator) : base(esEventHandler, requestAuthenticator) { }

        /// <summary>
        /// The returned task ID becomes the response body with status Accepted.
        /// </summary>
        protected override string HandleFilePushedToMachineConnection(MemoryStream fileContents, string fileName, string deviceID, DesignConversionOptions fileOptions)
            => esEventHandler.HandleFilePushedToDevice(fileContents, fileName, deviceID, fileOptions);
    }
}
