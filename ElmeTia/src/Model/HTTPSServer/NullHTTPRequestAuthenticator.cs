/*
 * Accepts every request without inspecting it by always returning true.
 */
using Ceen;


namespace ElmeTia.Model.HTTPSServer
{
    public class NullHTTPRequestAuthenticator : IHTTPRequestAuthenticator
    {
        public bool Authenticate(IHttpRequest request)
        {
            return true;
        }
    }
}
