/*
 * BeginBackgroundSearch runs SearchForHubAsync on the thread pool and logs any failure instead of
 * surfacing it. The search binds one UDP socket to a system-chosen port and sends the JSON request
 * from it to every broadcast address and discovery port. It then listens on that same socket until
 * SearchTime runs out. The first reply that parses as a current-version DiscoveryResponse with
 * this hub's server name raises HubLocated.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElmeTia.Logging;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.Model.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ElmeTia.Model
{
    /// <summary>
    /// Finds another running hub: the client side of DiscoveryListener's protocol. The request
    /// carries this process's InstanceID, so only another hub's listener answers it.
    /// </summary>
    public class HubLocator : IHubLocator
    {
        /// <summary>
        /// The wait starts only after every send has finished, so the whole search takes the
        /// sending time plus three seconds.
        /// </summary>
        private static readonly TimeSpan SearchTime = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Used both to write the request and to read replies, so the request's property names are
        /// written in camel case.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        private readonly IApplicationSettingsProvider settings;
        private readonly INetworkAdapterManager adapterManager;
        private readonly string embroideryHubServerName;

        public event EventHandler HubLocated;

        public HubLocator(IApplicationSettingsProvider settings, INetworkAdapterManager adapterManager, INativeInteropInterface interopInterface)
        {
            this.settings = settings;
            this.adapterManager = adapterManager;
            // Read once here; the same name goes into the request and is compared against each
            // reply.
            embroideryHubServerName = interopInterface.GetEmbroideryHubServerName();
        }

        public void BeginBackgroundSearch()
        {
            // The task is not awaited, so a failed search only shows up in the log.
            Task.Run(async () =>
            {
                try
                {
                    await SearchForHubAsync();
                }
                catch (Exception e)
                {
                    Log.Exception(e, "Hub search failed");
                }
            });
        }

        /// <summary>
        /// Broadcasts the request on every adapter to the discovery port (the set one, else each
        /// backup port) and waits SearchTime for a hub of the same server name to answer. Raises
        /// HubLocated and returns true when one does.
        /// </summary>
        public async Task<bool> SearchForHubAsync()
        {
            // Port 0 lets the system pick a free port. Replies come back to that port, so it is
            // read back and put into the request.
            using var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
            int replyPort = ((IPEndPoint)client.Client.LocalEndPoint).Port;
            var request = new DiscoveryRequest(DiscoveryRequestVersion.Current, replyPort, embroideryHubServerName, DiscoveryListener.InstanceID);
            byte[] requestBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request, JsonSettings));
            // A DiscoveryPort of 0 means no port is set. With port P set, only P is tried;
            // otherwise each BackupPorts entry gets a copy.
            int[] discoveryPorts = settings.DiscoveryPort != 0 ? new[] { settings.DiscoveryPort } : DiscoveryListener.BackupPorts;

            // One datagram goes to each address and port pair, e.g. 2 broadcast addresses and 3
            // backup ports give 6 sends. A failed send is logged and skipped, so the other targets
            // still get the request.
            foreach (string address in adapterManager.GetBroadcastAdapterIPs())
            {
                foreach (int discoveryPort in discoveryPorts)
                {
                    try
                    {
                        await client.SendAsync(requestBytes, requestBytes.Length, address, discoveryPort);
                    }
                    catch (SocketException e)
                    {
                        Log.Exception(e, $"Failed to send a hub search to {address}:{discoveryPort}");
                    }
                }
            }

            // Created after the sends, so the timeout covers only the wait for replies.
            using var timeout = new CancellationTokenSource(SearchTime);
            try
            {
                // Replies that do not match are dropped, and the loop keeps waiting until the
                // token cancels.
                while (true)
                {
                    // When the timeout cancels the token, this throws OperationCanceledException,
                    // which is caught below as meaning no hub was found.
                    var reply = await client.ReceiveAsync(timeout.Token);
                    if (IsHubResponse(Encoding.UTF8.GetString(reply.Buffer)))
                    {
                        Log.Info($"Found a running hub at {reply.RemoteEndPoint.Address}");
                        // Raised on a thread-pool thread, so handlers that touch the UI must
                        // marshal; App's handler goes through the dispatcher.
                        HubLocated?.Invoke(this, EventArgs.Empty);
                        return true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        private bool IsHubResponse(string text)
        {
            try
            {
                var response = JsonConvert.DeserializeObject<DiscoveryResponse>(text, JsonSettings);
                // Null covers a body that deserializes to nothing. A reply with another protocol
                // version or server name does not count as a hub.
                return response != null && response.Version == DiscoveryResponseVersion.Current && response.ServerName == embroideryHubServerName;
            }
            catch (JsonException)
            {
                // Malformed JSON counts as no match instead of ending the search.
                return false;
            }
        }
    }
}
