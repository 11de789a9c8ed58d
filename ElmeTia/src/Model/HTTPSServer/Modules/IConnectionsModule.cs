namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// Marks the modules that serve a connections route.
    /// </summary>
    public interface IConnectionsModule : Ceen.IHttpModule
    {
    }
}
