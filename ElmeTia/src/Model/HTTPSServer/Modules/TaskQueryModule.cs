/*
 * Answers a transfer task query. The taskGUID from the query string goes to the request handler,
 * and the handler's string is returned as a plain-text 200 response.
 */
using System.Linq;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Get transfer task querying requests from a client.
    /// </summary>
    public class TaskQueryModule : HttpModuleBase
    {
        private readonly IESRequestHandler esEventHandler;

        public TaskQueryModule(IESRequestHandler esEventHandler, IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator) => this.esEventHandler = esEventHandler;

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
        {
            // Any query key at all passes; only a request without query parameters gets 422.
            if (!request.QueryString.Keys.Any())
                return Task.FromResult(((string)null, Ceen.HttpStatusCode.UnprocessableEntity));

            return Task.FromResult((esEventHandler.HandleTransferTaskQuery(request.QueryString["taskGUID"]), Ceen.HttpStatusCode.OK));
        }
    }
}
