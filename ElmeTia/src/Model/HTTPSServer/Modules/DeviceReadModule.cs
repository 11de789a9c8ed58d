/*
 * Handles a request to read a device's filesystem. The multipart form body must carry a deviceID,
 * which is passed to the request handler, and the handler's string is returned as the body of a
 * 202 Accepted response.
 */
using ElmeTia.Model.Happy;
using HttpMultipartParser;
using System.Text;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle Http Post requests to read the filesystem contents of a device.
    /// </summary>
    public class DeviceReadModule : HttpModuleBase
    {
        private readonly IESRequestHandler esEventHandler;

       public DeviceReadModule(IESRequestHandler esEventHandler, IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator) => this.esEventHandler = esEventHandler;

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
        {
            // Parts with an "octet-stream" content type are treated as files, so only plain form
            // fields are available as parameters.
            var parser = MultipartFormDataParser.Parse(request.Body, System.Text.Encoding.UTF8, 4096, new string[] { "octet-stream" });
            var deviceID = parser.GetParameterValue("deviceID");
            
            // An empty or absent deviceID raises an HttpException, which the base class maps to a
            // 422 response.
            if (string.IsNullOrEmpty(deviceID))
                throw new HttpException(HttpStatusCodeEx.UnprocessableEntity, $"Missing Argument:\ndeviceID");

            return Task.FromResult((esEventHandler.HandleFileSystemReadFromDevice(deviceID), Ceen.HttpStatusCode.Accepted));
        }
    }
}
