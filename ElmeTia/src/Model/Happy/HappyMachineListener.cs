/*
 * Accepts TCP connections on the configured port on all interfaces, turns each one into a client
 * through the factory and raises ConnectionInitiated with it. StartListening starts the listener,
 * then runs a blocking accept loop on a thread-pool task and returns at once. Dispose stops the
 * listener, which ends the loop. If the port is already taken, the user sees a message box instead
 * of an exception.
 */
using ElmeTia.Logging;
using ElmeTia.Utilities;
using DraneZa;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Listen for incoming Happy machine connections
    /// </summary>
    public class HappyMachineListener : IHappyMachineListener, IDisposable
    {
        private readonly TcpListener listener;
        private readonly IHappyMachineClientFactory happyMachineClientFactory;
        private readonly int port;

        public event EventHandler<IHappyMachineClient> ConnectionInitiated;

        public HappyMachineListener(IApplicationSettingsProvider settingsProvider,
                                    IHappyMachineClientFactory happyMachineClientFactory)
        {
            this.happyMachineClientFactory = happyMachineClientFactory;
            port = settingsProvider.HappyListeningPort;
            listener = new TcpListener(IPAddress.Any, settingsProvider.HappyListeningPort);
        }

        public void Dispose()
        {
            listener.Stop();
        }

        public void StartListening(CancellationToken token)
        {
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                // This is the socket error the code handles as the port being in use, as the
                // message it shows says; on this path no accept loop is started.
                if (ex.ErrorCode == 10048)
                {
                    MessageBox.ShowError(
                        ResManager.GetFormattedString(StrKeys.IDS_HAPPY_PORT_ALREADY_IN_USE, port),
                        ResManager.GetString(StrKeys.IDS_HAPPY_PORT_ALREADY_IN_USE_TITLE));
                    return;
                }
                // Other socket errors are rethrown to the caller.
                throw;
            }

            Task.Run(() => Listen(token));
        }

        private void Listen(CancellationToken token)
        {
            // The token is checked only between accepts, because AcceptTcpClient blocks until a
            // connection arrives or the listener is stopped.
            while (token.IsCancellationRequested == false)
            {
                TcpClient tcpClient = null;
                try
                {
                    tcpClient = listener.AcceptTcpClient();
                }
                catch (InvalidOperationException e)
                {
                    // Accepting on a listener that is not started, for example after Dispose,
                    // throws this, and the loop ends.
                    Log.Exception(e, "Listener is no longer listening.");
                    return;
                }
                catch (Exception e)
                {
                    Log.Exception(e, "Could not accept TcpClient from listener.");
                    // Any other accept error drops just that attempt, and listening goes on.
                    continue;
                }

                try
                {
                    // Exceptions from the factory or from event handlers both land in the catch
                    // below, which logs the remote address and closes the socket.
                    var client = happyMachineClientFactory.Create(tcpClient);
                    ConnectionInitiated?.Invoke(this, client);
                }
                catch (Exception e)
                {
                    Log.Exception(e, $"TCP packet received from {((IPEndPoint)tcpClient.Client.RemoteEndPoint).Address} was not from a Happy machine or could not be deciphered.");
                    tcpClient.Close();
                }
            }
        }
    }
}
