using Ceen;

namespace ElmeTia.Model.HTTPSServer
{
    /// <summary>
    /// Decides whether an HTTP(S) request may be handled by a module.
    /// </summary>
    public interface IHTTPRequestAuthenticator
    {
        bool Authenticate(IHttpRequest request);
    }
}
