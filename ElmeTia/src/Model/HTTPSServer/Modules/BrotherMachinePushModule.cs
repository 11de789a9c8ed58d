namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Post push requests to a brother machine.
    /// </summary>
    public class BrotherMachinePushModule : MachineConnectionPushModule
    {
        /// <summary>
        /// Uploads handled here are passed on as pushes to a brother machine, using the machine ID
        /// from the pushDestination parameter.
        /// </summary>
        public BrotherMachinePushModule(IESRequestHandler esEventHandler, IHTTPRequestAuthenticator requestAuthenticator) : base(esEventHandler, requestAuthenticator) { }

        /// <summary>
        /// The returned task ID is sent back as the response body with status Accepted.
        /// </summary>
        protected override string HandleFilePushedToMachineConnection(System.IO.MemoryStream fileContents, string fileName, string machineID, DesignConversionOptions fileOptions)
            => esEventHandler.HandleFilePushedToBrotherMachine(fileContents, fileName, machineID, fileOptions);
    }
}
