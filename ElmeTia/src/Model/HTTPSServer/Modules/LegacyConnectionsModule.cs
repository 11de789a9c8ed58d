using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// A <see cref="Ceen.IHttpModule"/> to handle HTTP Get connection requests when using legacy support for previous versions.
    /// </summary>
    public class LegacyConnectionsModule : HttpModuleBase, IConnectionsModule
    {
        private readonly IESRequestHandler esEventHandler;

        /// <summary>
        /// The request content is never read; every authenticated request gets the legacy
        /// connections text with status 200.
        /// </summary>
        public LegacyConnectionsModule(IHTTPRequestAuthenticator requestAuthenticator, IESRequestHandler esEventHandler) : base (requestAuthenticator) => this.esEventHandler = esEventHandler;

        ///<inheritdoc cref="HttpModuleBase.RunHandlerAsync"/>
        protected override Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request)
            => Task.FromResult((esEventHandler.HandleLegacyConnections(), Ceen.HttpStatusCode.OK));
    }
}
