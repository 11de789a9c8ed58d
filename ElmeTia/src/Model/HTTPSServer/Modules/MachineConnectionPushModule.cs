using ElmeTia.Logging;
using HttpMultipartParser;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Post push requests to a machine connection.
    /// </summary>
    public abstract class MachineConnectionPushModule : FileUploadModule
    {
        /// <summary>
        /// The event handler to send events to.
        /// </summary>
        protected readonly IESRequestHandler esEventHandler;

        /// <summary>
        /// Subclasses only choose the handler method; reading the upload and parsing options happen
        /// once in this base.
        /// </summary>
        public MachineConnectionPushModule(IESRequestHandler esEventHandler, IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator)
            => this.esEventHandler = esEventHandler;

        /// <summary>
        /// Handles file pushed to a machine connection.
        /// </summary>
        /// <param name="fileContents">The contents of the file.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="connectionID">The ID of the machine.</param>
        /// <param name="fileOptions">The conversion options to apply to the file.</param>
        /// <returns>The task ID of the request.</returns>
        protected abstract string HandleFilePushedToMachineConnection(System.IO.MemoryStream fileContents, string fileName, string connectionID, DesignConversionOptions fileOptions);

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
        {
            // A request without a file part or without pushDestination gets 422 before any handler
            // runs.
            var fileUpload = ReadFileFromHTTPRequest(request);
            if (fileUpload == null || !fileUpload.PostParams.TryGetValue("pushDestination", out string machineID))
                return Task.FromResult(((string)null, Ceen.HttpStatusCode.UnprocessableEntity));
            // Only ArgumentException is mapped to 422 here; anything else reaches HttpModuleBase
            // and becomes 500 or the HttpException status.
            try
            {
                var options = ParseFileOptions(fileUpload.PostParams);
                return System.Threading.Tasks.Task.FromResult(
                    (HandleFilePushedToMachineConnection(fileUpload.FileContents, fileUpload.FileName, machineID, options), Ceen.HttpStatusCode.Accepted));
            }
            catch (ArgumentException e)
            {
                Log.Exception(e);
                return Task.FromResult(((string)null, Ceen.HttpStatusCode.UnprocessableEntity));
            }
        }

        /// <summary>
        /// Parses the provided file options.
        /// </summary>
        /// <param name="postParams">The post parameters.</param>
        /// <returns>The conversion options to apply to a file uploaded to this module.</returns>
        /// <exception cref="ArgumentException">Thrown when file options are invalid.</exception>
        private DesignConversionOptions ParseFileOptions(Dictionary<string, string> postParams)
        {
            // Both rotateDesign and fileFormat must be present for options to apply. If either is
            // missing, null is returned and no conversion options are passed on.
            var rotationAvailable = postParams.TryGetValue("rotateDesign", out string rotateParam);
            var fileFormatAvailable = postParams.TryGetValue("fileFormat", out string fileFormat);

            if (!rotationAvailable || !fileFormatAvailable)
                return null;

            // bool.TryParse accepts "true" or "false" in any letter case, but not "1" or "yes".
            if (!bool.TryParse(rotateParam, out var shouldRotate))
                throw new ArgumentException($"rotateDesign param is invalid: {rotateParam}");

            if (string.IsNullOrEmpty(fileFormat))
                throw new ArgumentException($"fileFormat param is invalid.");

            // The format is normalised to carry a leading dot, so "pes" and ".pes" both become
            // ".pes".
            if (!fileFormat.StartsWith("."))
                fileFormat = "." + fileFormat;

            return new DesignConversionOptions(fileFormat, shouldRotate);
        }
    }
}
