/*
 * Declares a runnable discovery listener, three extra HTTP status codes, and version enums for
 * discovery requests and responses.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ElmeTia.Logging;

namespace ElmeTia.Model
{
    public interface IDiscoveryListener
    {
        void Run();
    }

    public enum HttpStatusCodeEx : int
    {
        PayloadTooLarge = 413,  // rfc7231
        UnprocessableEntity = 422, // rfc4918
	    TooEarly = 425,         // rfc8470
    }

    public enum DiscoveryResponseVersion
    {
        Invalid = 0,
        VER_01,
        VER_02,
        End,

        /// <summary>
        /// An alias, so Current and VER_02 are the same value, 2; End is 3.
        /// </summary>
        Current = VER_02,
    }

    public enum DiscoveryRequestVersion
    {
        Invalid = 0,
        VER_01,
        VER_02,
        End,

        Current = VER_02,
    }
}
