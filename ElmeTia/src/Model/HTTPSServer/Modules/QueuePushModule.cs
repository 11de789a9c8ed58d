/*
 * Accepts a file upload into a queue. ReadFileFromHTTPRequest collects the form parameters and the
 * file bytes. They go to the request handler with a modified time, taken from the dateModified
 * parameter when it parses and from the current UTC time otherwise.
 */
using System.Net;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Post push requests into a queue.
    /// </summary>
    public class QueuePushModule : FileUploadModule
    {
        private readonly IESRequestHandler esEventHandler;

        public QueuePushModule(IESRequestHandler esEventHandler, IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator) => this.esEventHandler = esEventHandler;

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
        {
            var fileUpload = ReadFileFromHTTPRequest(request);
            // A null upload means the form carried no file part, and it is answered with 400.
            if (fileUpload != null)
            {
                // Only an HttpException with status Conflict becomes a 409 here. Any other
                // exception reaches the base class, which maps other HttpExceptions to their own
                // status and anything else to 500.
                try
                {
                    esEventHandler.HandleFilePushedToQueue(fileUpload.FileContents, fileUpload.FileName, GetDateTimeFromMultipartData(fileUpload));
                }
                catch (HttpException e) when (e.StatusCode == HttpStatusCode.Conflict)
                {
                    return Task.FromResult(((string)null, Ceen.HttpStatusCode.Conflict));
                }
            }
            else
                return Task.FromResult(((string)null, Ceen.HttpStatusCode.BadRequest));

            // On success no body is written, only the 200 status.
            return Task.FromResult(((string)null, Ceen.HttpStatusCode.OK));
        }
    }
}
