namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// Implementation OF <see cref="IConnectionsModule"/> for v4 clients or lower (should contain Machine, Previous, Downloads, and Uploads info).
    /// </summary>
    public class ConnectionsModuleV4 : ConnectionsModuleV3
    {
        public ConnectionsModuleV4(IHTTPRequestAuthenticator requestAuthenticator, IESRequestHandler esEventHandler) : base(requestAuthenticator, esEventHandler) { }

        /// <summary>
        /// Chooses the v4 connections format, which overrides the v3 choice inherited from the base
        /// class.
        /// </summary>
        protected override string HandleConnections()
            => esEventHandler.HandleConnectionsV4();
    }
}
