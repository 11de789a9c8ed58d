namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// Implementation OF <see cref="IConnectionsModule"/> for v3 clients or lower (should contain Machine, Previous and Downloads info).
    /// </summary>
    public class ConnectionsModuleV3 : ConnectionsModuleV2
    {
        public ConnectionsModuleV3(IHTTPRequestAuthenticator requestAuthenticator, IESRequestHandler esEventHandler) : base(requestAuthenticator, esEventHandler) { }

        /// <summary>
        /// Chooses the v3 connections format instead of the v2 one.
        /// </summary>
        protected override string HandleConnections()
            => esEventHandler.HandleConnectionsV3();
    }
}
