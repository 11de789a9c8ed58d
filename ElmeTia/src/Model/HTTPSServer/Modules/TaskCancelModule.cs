/*
 * Handles a transfer task cancel request. The taskGUID from the query string is passed to the
 * request handler, and 200 is returned with no body.
 */
using ElmeTia.Model.Happy;
using System.Linq;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Get transfer task cancel requests from a client.
    /// </summary>
    public class TaskCancelModule : HttpModuleBase
    {
        private readonly IESRequestHandler esEventHandler;

        public TaskCancelModule(IESRequestHandler esEventHandler, IHTTPRequestAuthenticator requestAuthenticator) : base(requestAuthenticator) => this.esEventHandler = esEventHandler;

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
        {
            // Any query key passes this check, even when taskGUID is absent; only a query string
            // with no keys gets 422.
            if (!request.QueryString.Keys.Any())
                return Task.FromResult(((string)null, Ceen.HttpStatusCode.UnprocessableEntity));

            esEventHandler.HandleCancelTaskQuery(request.QueryString["taskGUID"]);
            // An empty string writes no body, just like null, because the base class skips empty
            // results.
            return Task.FromResult(("", Ceen.HttpStatusCode.OK));
        }
    }
}
