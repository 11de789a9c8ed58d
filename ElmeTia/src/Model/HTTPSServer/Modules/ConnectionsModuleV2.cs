using ElmeTia.Model.Happy;
using System.Linq;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Get pull requests from a client for v2 clients (should contain Machine info only).
    /// </summary>
    public class ConnectionsModuleV2 : HttpModuleBase, IConnectionsModule
    {
        /// <summary>
        /// The event handler to send events to.
        /// </summary>
        protected readonly IESRequestHandler esEventHandler;

        /// <summary>
        /// Serves the v2 connections view. Subclasses swap in richer views by overriding
        /// HandleConnections, so RunHandlerAsync stays shared.
        /// </summary>
        public ConnectionsModuleV2(IHTTPRequestAuthenticator requestAuthenticator, IESRequestHandler esEventHandler) : base(requestAuthenticator) => this.esEventHandler = esEventHandler;

        /// <summary>
        /// Handles an incoming connections request.
        /// </summary>
        /// <returns>The connections response.</returns>
        protected virtual string HandleConnections()
            => esEventHandler.HandleConnectionsV2();

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
            => Task.FromResult((HandleConnections(), Ceen.HttpStatusCode.OK));
    }
}
