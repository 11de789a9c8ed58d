using System.IO;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Post push requests to a happy machine.
    /// </summary>
    public class HappyMachinePushModule : MachineConnectionPushModule
    {
        /// <summary>
        /// Uploads handled here are passed on as pushes to a happy machine, using the machine ID
        /// from the pushDestination parameter.
        /// </summary>
        public HappyMachinePushModule(IESRequestHandler esEventHandler, IHTTPRequestAuthenticator requestAuthenticator) : base(esEventHandler, requestAuthenticator) { }

        /// <summary>
        /// The returned task ID is sent back as the response body with status Accepted.
        /// </summary>
        protected override string HandleFilePushedToMachineConnection(MemoryStream fileContents, string fileName, string machineID, DesignConversionOptions fileOptions)
            => esEventHandler.HandleFilePushedToHappyMachine(fileContents, fileName, machineID, fileOptions);
    }
}
