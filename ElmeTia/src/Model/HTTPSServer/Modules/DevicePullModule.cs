/*
 * Handles a device pull request. The multipart form body must carry a deviceID and a
 * CRLF-separated list of fileNames; these go to the request handler, whose returned string is sent
 * back with 202 Accepted.
 */
using HttpMultipartParser;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Post pull requests from a device.
    /// </summary>
    public class DevicePullModule : HttpModuleBase
    {
        private readonly IESRequestHandler esEventHandler;

        public DevicePullModule(IESRequestHandler esEventHandler, IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator) => this.esEventHandler = esEventHandler;

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
        {
            // Parts whose content type matches "octet-stream" are treated as files rather than
            // parameters, and the body is read as UTF-8 with a 4096-byte buffer.
            var parser = MultipartFormDataParser.Parse(request.Body, System.Text.Encoding.UTF8, 4096, new string[] { "octet-stream" });
            var deviceID = parser.GetParameterValue("deviceID");
            // For example, "a.pes\r\n\r\nb.dst" gives two names because empty lines are dropped; a
            // value made only of line breaks gives an empty array, which is rejected below.
            var fileNames = parser.GetParameterValue("fileNames")?.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries) ?? null;

            // The HttpException becomes a 422 response in the base class's HandleAsync, and the
            // message lists whatever values were received.
            if (string.IsNullOrEmpty(deviceID) || fileNames == null || fileNames.Count() == 0)
                throw new HttpException(HttpStatusCodeEx.UnprocessableEntity, $"A parameter is missing. Expected arguments listed:\ndeviceID={deviceID}\nfileNames={string.Join(",", fileNames ?? new string[] { })}");

            return Task.FromResult((esEventHandler.HandleFilePulledFromDevice(deviceID, fileNames), Ceen.HttpStatusCode.Accepted));
        }
    }
}
