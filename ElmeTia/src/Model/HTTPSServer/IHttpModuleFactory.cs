namespace ElmeTia.Model.HTTPSServer
{
    /// <summary>
    /// Typed factory for the server modules. Modules from Create are passed back to Destroy.
    /// </summary>
    public interface IHttpModuleFactory
    {
        T Create<T>(IHTTPRequestAuthenticator requestAuthenticator) where T : Ceen.IHttpModule;

        void Destroy(Ceen.IHttpModule module);
    }
}
