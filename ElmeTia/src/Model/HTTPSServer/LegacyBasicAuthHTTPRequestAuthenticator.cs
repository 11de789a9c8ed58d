/*
 * Basic-auth check identical to its base class, with the API version fixed to VER_01.
 */
using Ceen;
using ElmeTia.Model.Interop;

namespace ElmeTia.Model.HTTPSServer
{
    public class LegacyBasicAuthHTTPRequestAuthenticator : BasicAuthHTTPRequestAuthenticator
    {
        public LegacyBasicAuthHTTPRequestAuthenticator(INativeInteropInterface interopInterface)
            : base(interopInterface, HTTPAPIVersion.VER_01)
        {
        }
    }
}
