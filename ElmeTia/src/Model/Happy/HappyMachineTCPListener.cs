/*
 * Accepts TCP connections on the configured port and identifies each peer as a Happy machine
 * before handing the open client to ConnectionInitiated subscribers. StartListening binds the
 * listener and moves the blocking accept loop to the thread pool. Each accepted socket gets
 * keep-alive and is sent the initiate command, and it must answer with a reply of the expected
 * length. The name, the model and the MAC address resolved from the peer IP are taken from that
 * reply. Peers that fail identification are closed here, and identified clients are left open for
 * the subscribers.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ElmeTia.Logging;
using ElmeTia.Utilities;
using DraneZa;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Pairs the identified machine with its still-open socket; Client is null when the mock
    /// listener raises the event.
    /// </summary>
    public class ConnectionInitiatedEventArgs : EventArgs
    {
        public DiscoveredHappyMachine DiscoveredMachine { get; }
        public TcpClient Client { get; }

        public ConnectionInitiatedEventArgs(DiscoveredHappyMachine discoveredMachine, TcpClient client)
        {
            DiscoveredMachine = discoveredMachine;
            Client = client;
        }
    }

    public class HappyMachineTCPListener : IHappyMachineTCPListener
    {
        public event EventHandler<ConnectionInitiatedEventArgs> ConnectionInitiated;
        /// <summary>
        /// Read timeout in milliseconds, used only during identification.
        /// </summary>
        private const int timeoutInMilliseconds = 2000;
        private readonly TcpListener listener;
        private readonly IMACAddressResolver macAddressResolver;
        private int port;

        public HappyMachineTCPListener(IMACAddressResolver macAddressResolver, IApplicationSettingsProvider settingsProvider)
        {
            this.macAddressResolver = macAddressResolver;
            port = settingsProvider.HappyListeningPort;
            // Binds all local interfaces, and port is kept separately only for the error message.
            listener = new TcpListener(IPAddress.Any, settingsProvider.HappyListeningPort);
        }

        public void Dispose()
        {
            listener.Stop();
        }

        /// <summary>
        /// A bind failure with error code 10048 is reported through the port-in-use message and
        /// returns without starting the accept loop. Other exceptions from Start propagate.
        /// </summary>
        public void StartListening(CancellationToken token)
        {
            try
            {
                listener.Start();
            }
            catch (SocketException ex) when (ex.ErrorCode == 10048)
            {
                MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_HAPPY_PORT_ALREADY_IN_USE, port), ResManager.GetString(StrKeys.IDS_HAPPY_PORT_ALREADY_IN_USE_TITLE));
                return;
            }

            Task.Run(() => { Listen(token); });
        }

        /// <summary>
        /// The token is only checked between accepts, so a blocked AcceptTcpClient waits for the
        /// next connection or for Dispose to stop the listener.
        /// </summary>
        private void Listen(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                TcpClient client = null;

                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (InvalidOperationException ex)
                {
                    // Once the listener has been stopped, AcceptTcpClient throws
                    // InvalidOperationException, which ends the loop. Other accept failures are
                    // logged and retried.
                    Log.Exception(ex, "Listener is no longer listening.");
                    return;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "Could not accept TcpClient from listener.");
                    continue;
                }

                // Keep-alive lets the operating system detect peers that vanish while their
                // connection sits idle.
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

                try
                {
                    // Identification runs on the accept thread, and any failure, including a
                    // wrong-length reply or a read timeout, closes the socket.
                    var machineDetails = GetMachineDetails(client);
                    ConnectionInitiated?.Invoke(this, new ConnectionInitiatedEventArgs(machineDetails, client));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, $"TCP packet received from {((IPEndPoint)client.Client.RemoteEndPoint).Address} was not from a Happy machine or could not be deciphered.");
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Expects exactly initialCommandResponseLength bytes from a single read, and anything else
        /// throws. Extra bytes are drained so they are not mistaken for a later reply.
        /// </summary>
        private DiscoveredHappyMachine GetMachineDetails(TcpClient client)
        {
            var machineIP = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
            var stream = client.GetStream();
            // A peer that never replies fails identification instead of holding up the accept loop.
            stream.ReadTimeout = timeoutInMilliseconds;
            stream.Write(HappyMachineConstants.initiateCommandData, 0, HappyMachineConstants.initiateCommandData.Length);

            var buffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];
            var bytesRead = stream.Read(buffer, 0, buffer.Length);

            if (bytesRead != HappyMachineConstants.initialCommandResponseLength)
            {
                throw new InvalidOperationException("Could not get machine details.");
            }

            var discardBuffer = new byte[buffer.Length];
            while (stream.DataAvailable)
            {
                bytesRead = stream.Read(discardBuffer, 0, discardBuffer.Length);
            }

            // Byte 32 selects the model from HappyMachineTypeToModel. The 17 ASCII bytes starting
            // at offset 45 are trimmed into the name, and byte 31 is passed as the last
            // constructor argument.
            var modelID = buffer[32];

            string model = "";
            HappyMachineConstants.HappyMachineTypeToModel.TryGetValue(modelID, out model);

            return new DiscoveredHappyMachine(System.Text.Encoding.ASCII.GetString(buffer, 45, 17).Trim(),
                                              macAddressResolver.GetMacAddressIPv4(machineIP),
                                              machineIP,
                                              model,
                                              buffer[31]);
        }
    }
}
