/*
 * Authenticates a request from its HTTP Basic Authorization header. The header's base64 payload
 * decodes to two further base64 strings, split at the first colon, which give the GUID bytes and
 * the secret bytes. The native interop verifier receives both, along with the API version fixed at
 * construction, and its answer is returned.
 */
using Ceen;
using ElmeTia.Model.Interop;
using System;
using System.Text;

namespace ElmeTia.Model.HTTPSServer
{
    public class BasicAuthHTTPRequestAuthenticator : IHTTPRequestAuthenticator
    {
        private readonly INativeInteropInterface interopInterface;
        private readonly HTTPAPIVersion apiVersion;

        public BasicAuthHTTPRequestAuthenticator(INativeInteropInterface interopInterface, HTTPAPIVersion apiVersion)
        {
            this.interopInterface = interopInterface;
            this.apiVersion = apiVersion;
        }

        public bool Authenticate(IHttpRequest request)
        {
            string unParsedCredentials = request.Headers["Authorization"].Replace("Basic ", "");
            string parsedCredentials = Encoding.ASCII.GetString(Convert.FromBase64String(unParsedCredentials));
            int splitIndex = parsedCredentials.IndexOf(':');
            // With no colon in the decoded text, splitIndex is -1 and Substring throws, so
            // malformed credentials end in an exception rather than a false result.
            byte[] guid = Convert.FromBase64String(parsedCredentials.Substring(0, splitIndex));
            byte[] secret = Convert.FromBase64String(parsedCredentials.Substring(splitIndex + 1, parsedCredentials.Length - splitIndex - 1));
            return interopInterface.VerifyECHTTPCredentials(guid, secret, apiVersion);
        }
    }
}
