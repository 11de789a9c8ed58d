/*
 * Answers UDP discovery broadcasts so clients can find this server. Run binds a UDP socket, either
 * to the configured port or to the first free backup port, and starts a background loop that
 * receives packets, parses each one as a JSON request or, failing that, as the older
 * newline-separated format, and replies to requests that pass ShouldRespond. Requests in the old
 * format get a short text reply, all others get a JSON reply naming the server and HTTP API
 * version. Replies go from a fresh socket to the sender's address on the port named in the
 * request.
 */
using ElmeTia.Logging;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.Interop;
using ElmeTia.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace ElmeTia.Model
{
    /// <summary>
    /// Property names arrive camel-cased in JSON, for example "port" and "instanceID"-style keys
    /// matched through the camel-case resolver used when parsing.
    /// </summary>
    class DiscoveryRequest
    {
        public DiscoveryRequestVersion Version { get; }
        public int Port { get; }
        public string ServerName { get; }
        public string InstanceID { get; }

        public DiscoveryRequest(DiscoveryRequestVersion version, int port, string serverName, string instanceID)
        {
            Version = version;
            Port = port;
            ServerName = serverName;
            InstanceID = instanceID;
        }
    }

    class DiscoveryResponse
    {
        public DiscoveryResponseVersion Version { get; }
        public string ServerName { get; }
        /// <summary>
        /// A public field, so it is serialized into the JSON reply alongside the two properties.
        /// </summary>
        public HTTPAPIVersion APIVersion;

        public DiscoveryResponse(DiscoveryResponseVersion version, string serverName, HTTPAPIVersion apiVersion)
        {
            Version = version;
            ServerName = serverName;
            APIVersion = apiVersion;
        }
    }

    public class DiscoveryListener : IDiscoveryListener
    {
        private readonly IApplicationSettingsProvider settings;
        private readonly string embroideryHubServerName;
        /// <summary>
        /// Tried in this order when no discovery port is configured.
        /// </summary>
        public static readonly int[] BackupPorts = { 57869, 62334, 59332 };
        /// <summary>
        /// Generated once per process, so requests carrying this same ID are recognised and ignored
        /// by ShouldRespond.
        /// </summary>
        public static readonly string InstanceID = Guid.NewGuid().ToString();
        /// <summary>
        /// Requests carrying this fixed ID are never answered.
        /// </summary>
        public static readonly string LegacyPacketID = "2D965848-922B-42D5-8060-9FC0B3E67FC5";

        private UdpClient listener;

        public DiscoveryListener(IApplicationSettingsProvider settings, INativeInteropInterface interopInterface)
        {
            this.settings = settings;
            this.embroideryHubServerName = interopInterface.GetEmbroideryHubServerName();
        }

        public void Run()
        {
            // Only one socket is bound; the receive loop runs on a pool thread so Run returns at
            // once.
            listener = CreateClient();
            if (listener != null)
            {
                Task.Run(() =>
                {
                    ListenThread();
                });
            }
            else
            {
                
                MessageBox.ShowError(DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_FAILED_BIND_DISCOVERY_LISTENER));
            }
        }

        private void ListenThread()
        {
            try
            {
                // Receive overwrites this endpoint with each sender's address and port, so it only
                // seeds the call.
                IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, ((IPEndPoint)listener.Client.LocalEndPoint).Port);

                Log.Info($"Listening for UDP packets on port {remoteIpEndPoint.Port}");
                while (true)
                {
                    // Blocks until a packet arrives; the loop only ends when an exception escapes
                    // it.
                    byte[] data = listener.Receive(ref remoteIpEndPoint);
                    DiscoveryRequest discoveryRequest = ParseBroadcastPacket(Encoding.UTF8.GetString(data, 0, data.Length));

                    if (ShouldRespond(discoveryRequest))
                    {
                        // A failed reply is logged and the loop goes on listening for the next
                        // packet.
                        try
                        {
                            Respond(remoteIpEndPoint.Address, discoveryRequest);
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e);
                        }
                    }
                }
            }
            catch (SocketException e)
            {
                Log.Exception(e);
            }
            finally
            {
                // The socket is closed whichever way the loop ends, so listening stops for good
                // until Run is called again.
                listener.Close();
            }
        }

        private bool ShouldRespond(DiscoveryRequest request)
        {
            // Legacy packets without a third field have a null ID, which passes both ID checks;
            // the server name must match this machine's hub name exactly.
            return request != null && request.InstanceID != InstanceID && request.InstanceID != LegacyPacketID && request.ServerName == embroideryHubServerName;
        }

        private DiscoveryRequest ParseBroadcastPacket(string packet)
        {
            DiscoveryRequest discoveryRequest = null;

            try
            {
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver() };
                // Newtonsoft fills the get-only properties through the constructor, matching
                // parameter names to the camel-cased keys.
                discoveryRequest = JsonConvert.DeserializeObject<DiscoveryRequest>(packet, jsonSettings);
            }
            catch (JsonException)
            {
                // Text that is not JSON, or JSON that cannot map onto a request, falls back to the
                // older format.
                discoveryRequest = ParseLegacyBroadcastPacket(packet);
            }

            if (discoveryRequest == null) // Didn't match a known packet type.
            {
                Log.Info("Received a UDP packet from unrecognized system: " + packet);
            }
            else if (discoveryRequest.Version == DiscoveryRequestVersion.Invalid) // Parsed, but had the unknown version (0).
            {
                Log.Info("Discovery request has invalid version: " + packet);
            }
            

            return discoveryRequest;
        }

        private DiscoveryRequest ParseLegacyBroadcastPacket(string packet)
        {
            string[] split = packet.Split(new char[] { '\n' });

            // Accepts two or three newline-separated fields with a numeric first field; for
            // "5000\nhost" the port is 5000 and the instance ID is null, while "5000" alone or
            // four fields yield null.
            if (split.Length <= 1 || split.Length > 3 || !int.TryParse(split[0], out int port))
            {
                return null;
            }

            // Use the 3rd value in packet if it exists.
            string instanceID = split.Length == 3 ? split[2] : null;

            // Legacy requests carry no server name, so this machine's own name is filled in to let
            // ShouldRespond accept them.
            return new DiscoveryRequest(DiscoveryRequestVersion.VER_01, port, embroideryHubServerName, instanceID);
        }

        private void Respond(IPAddress clientAddress, DiscoveryRequest discoveryRequest)
        {
            using var udpClient = new UdpClient();
            // The reply format follows the request format, so older clients get the text reply
            // they expect.
            string responseText = discoveryRequest.Version == DiscoveryRequestVersion.VER_01 ? CreateLegacyResponse() : CreateResponse();

            var bytes = Encoding.UTF8.GetBytes(responseText);
            // The reply goes to the port named inside the request, not to the port the broadcast
            // was sent from.
            udpClient.Send(bytes, bytes.Length, clientAddress.ToString(), discoveryRequest.Port);
        }

        private string CreateResponse()
        {
            DiscoveryResponse response = new DiscoveryResponse(DiscoveryResponseVersion.VER_02, embroideryHubServerName, HTTPAPIVersion.VER_04);
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver() };
            
            return JsonConvert.SerializeObject(response, jsonSettings);
        }

        private string CreateLegacyResponse()
        {
            // The reply is "ECH:" followed by the running assembly's version.
            return string.Format("ECH:{0}", Assembly.GetExecutingAssembly().GetName().Version);
        }

        private UdpClient CreateClient()
        {
            int port = settings.DiscoveryPort;

            // If port is not specified, check each port until one is available.
            if (port == 0)
            {
                foreach (int backupPort in BackupPorts)
                {
                    try
                    {
                        return new UdpClient(backupPort);
                    }
                    catch (SocketException socketException)
                    {
                        // Any socket error other than a port already in use stops the search and
                        // returns null; if every backup port is taken, the loop ends and null is
                        // returned below.
                        if (socketException.SocketErrorCode != SocketError.AddressAlreadyInUse)
                        {
                            return null;
                        }
                    }
                }
            }
            else
            {
                // Try with user-specified port.
                try
                {
                    // A port outside the valid range throws ArgumentOutOfRangeException; a bind
                    // failure throws SocketException.
                    return new UdpClient(port);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    Log.Exception(e);
                    
                    // Run also shows its bind-failure message afterwards, since null is returned
                    // in this case too.
                    MessageBox.ShowError(DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_INVALID_DISCOVERY_PORT));
                }
                catch (SocketException e)
                {
                    Log.Exception(e);
                }
            }

            return null;
        }
    }
}
