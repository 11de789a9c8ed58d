// Stand-in for the Rssdp library, written from this program's calls.
// Covers: ISsdpCommunicationsServer and SsdpCommunicationsServer(ISocketFactory): sends SSDP
// messages to 239.255.255.250:1900, receives replies and (while listening) multicast
// notifications, and parses them into SsdpMessage.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Rssdp.Infrastructure
{
    /// <summary>
    /// An SSDP datagram: its start line and headers (names compared without case).
    /// </summary>
    public sealed class SsdpMessage
    {
        private SsdpMessage(string startLine, IDictionary<string, string> headers)
        {
            StartLine = startLine;
            Headers = headers;
        }

        public string StartLine { get; }

        public IDictionary<string, string> Headers { get; }

        /// <summary>
        /// True for "HTTP/1.1 200 OK", the answer to a search.
        /// </summary>
        public bool IsSuccessResponse
        {
            get
            {
                var parts = StartLine.Split(' ');
                return parts.Length >= 2 && parts[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) && parts[1] == "200";
            }
        }

        /// <summary>
        /// The request method ("NOTIFY", "M-SEARCH"), or null for a response.
        /// </summary>
        public string Method
        {
            get
            {
                if (StartLine.StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                int space = StartLine.IndexOf(' ');
                return space > 0 ? StartLine.Substring(0, space) : StartLine;
            }
        }

        public string GetHeader(string name) => Headers.TryGetValue(name, out var value) ? value : null;

        /// <summary>
        /// Reads an HTTP-over-UDP message; null when the datagram is not one.
        /// </summary>
        public static SsdpMessage Parse(byte[] data, int count)
        {
            var lines = Encoding.UTF8.GetString(data, 0, count).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (lines.Length == 0 || string.IsNullOrWhiteSpace(lines[0]))
            {
                return null;
            }

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length && lines[i].Length > 0; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                // A repeated header keeps its first value.
                headers.TryAdd(lines[i].Substring(0, colon).Trim(), lines[i].Substring(colon + 1).Trim());
            }
            return new SsdpMessage(lines[0].Trim(), headers);
        }
    }

    /// <summary>
    /// The transport an <see cref="Rssdp.SsdpDeviceLocator"/> uses.
    /// </summary>
    public interface ISsdpCommunicationsServer : IDisposable
    {
        /// <summary>
        /// Raised on a receiving thread for every SSDP message received.
        /// </summary>
        event EventHandler<SsdpMessage> MessageReceived;

        /// <summary>
        /// Sends to the SSDP group from the unicast socket, which then receives the replies.
        /// </summary>
        Task SendMulticastMessageAsync(string message);

        /// <summary>
        /// Opens the socket on port 1900 that hears notifications. Throws SocketException when it
        /// cannot be bound.
        /// </summary>
        void BeginListeningForBroadcasts();

        void StopListeningForBroadcasts();
    }

    public sealed class SsdpCommunicationsServer : ISsdpCommunicationsServer
    {
        public const string MulticastAddress = "239.255.255.250";
        public const int MulticastPort = 1900;
        private const int MulticastTimeToLive = 4;
        private const int ReceiveBufferSize = 8192;

        private readonly ISocketFactory socketFactory;
        private readonly object socketLock = new object();
        private Socket unicastSocket;
        private Socket multicastSocket;
        private bool disposed;

        public SsdpCommunicationsServer(ISocketFactory socketFactory)
        {
            this.socketFactory = socketFactory ?? throw new ArgumentNullException(nameof(socketFactory));
        }

        public event EventHandler<SsdpMessage> MessageReceived;

        public async Task SendMulticastMessageAsync(string message)
        {
            Socket socket;
            lock (socketLock)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(nameof(SsdpCommunicationsServer));
                }
                if (unicastSocket == null)
                {
                    unicastSocket = socketFactory.CreateUdpSocket(0);
                    _ = ReceiveLoopAsync(unicastSocket);
                }
                socket = unicastSocket;
            }

            var data = Encoding.UTF8.GetBytes(message);
            var group = new IPEndPoint(IPAddress.Parse(MulticastAddress), MulticastPort);
            await socket.SendToAsync(new ArraySegment<byte>(data), SocketFlags.None, group).ConfigureAwait(false);
        }

        public void BeginListeningForBroadcasts()
        {
            lock (socketLock)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(nameof(SsdpCommunicationsServer));
                }
                if (multicastSocket == null)
                {
                    multicastSocket = socketFactory.CreateUdpMulticastSocket(IPAddress.Parse(MulticastAddress), MulticastTimeToLive, MulticastPort);
                    _ = ReceiveLoopAsync(multicastSocket);
                }
            }
        }

        public void StopListeningForBroadcasts()
        {
            lock (socketLock)
            {
                multicastSocket?.Dispose();
                multicastSocket = null;
            }
        }

        public void Dispose()
        {
            lock (socketLock)
            {
                disposed = true;
                multicastSocket?.Dispose();
                multicastSocket = null;
                unicastSocket?.Dispose();
                unicastSocket = null;
            }
        }

        /// <summary>
        /// Receives until the socket is closed. Datagrams that are not SSDP messages are dropped.
        /// </summary>
        private async Task ReceiveLoopAsync(Socket socket)
        {
            var buffer = new byte[ReceiveBufferSize];
            while (true)
            {
                SocketReceiveFromResult result;
                try
                {
                    result = await socket.ReceiveFromAsync(new ArraySegment<byte>(buffer), SocketFlags.None,
                        new IPEndPoint(IPAddress.Any, 0)).ConfigureAwait(false);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset ||
                                                e.SocketErrorCode == SocketError.MessageSize)
                {
                    // An ICMP unreachable for an earlier send, or an oversized datagram.
                    continue;
                }
                catch (SocketException)
                {
                    // The socket was closed under the pending receive.
                    return;
                }

                var message = SsdpMessage.Parse(buffer, result.ReceivedBytes);
                if (message != null)
                {
                    MessageReceived?.Invoke(this, message);
                }
            }
        }
    }
}
