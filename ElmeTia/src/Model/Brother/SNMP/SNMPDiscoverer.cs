/*
 * Finds SNMP agents by broadcasting an SNMPv1 GET for the requested OIDs to UDP port 161 and
 * collecting replies for a fixed time. The public DiscoverAsync rebuilds searchVariables,
 * subscribes a handler to AgentFound, runs the private send-and-receive pass, unsubscribes, and
 * returns the devices found, one per IP address. HandleMessage parses each datagram and raises
 * AgentFound for replies that carry the current request id and no error. The active flag lets only
 * one pass receive at a time. requestId and searchVariables are instance state shared by
 * overlapping calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;

namespace ElmeTia.Model.Brother.SNMP
{
    class SNMPDiscoverer : ISNMPDiscoverer
    {
        /// <summary>
        /// 1 while a receive loop runs, 0 otherwise. It changes only through
        /// Interlocked.CompareExchange, so two passes cannot both claim it.
        /// </summary>
        private int active;
        private const int ACTIVE = 1;
        private const int INACTIVE = 0;

        private int requestId = 0;

        private const int PORT = 161;

        private readonly IList<Variable> searchVariables = new List<Variable>();

        private readonly IPAddress broadcastIPAddress;

        private static readonly UserRegistry empty = new UserRegistry();

        public SNMPDiscoverer(IPAddress broadcastIPAddress)
        {
            this.broadcastIPAddress = broadcastIPAddress;
        }
        
        private event EventHandler<DiscoveredSNMPDevice> AgentFound;

        private void HandleMessage(byte[] buffer, int count, IPEndPoint remote)
        {
            // One datagram can hold several messages; each is checked on its own against the
            // request id of the latest pass.
            var response = MessageFactory.ParseMessages(buffer, 0, count, empty);
            foreach (var msg in response)
            {
                var messageType = msg.TypeCode();
                if (messageType == SnmpType.ReportPdu)
                {
                    var report = (ReportMessage)msg;
                    if (report.RequestId() != requestId ||
                        report.Pdu().ErrorStatus.ToErrorCode() != ErrorCode.NoError)
                    {
                        continue;
                    }

                    AgentFound?.Invoke(this, new DiscoveredSNMPDevice(remote.Address, null));
                }

                if (messageType == SnmpType.ResponsePdu)
                {
                    var responseMessage = (ResponseMessage)msg;
                    // A reply to an older request id, or one with any error status such as
                    // noSuchName for an unknown OID, raises nothing.
                    if (responseMessage.RequestId() == requestId &&
                        responseMessage.ErrorStatus == ErrorCode.NoError)
                    {
                        AgentFound?.Invoke(this,
                            new DiscoveredSNMPDevice(remote.Address, responseMessage.Variables()));
                    }
                }
            }
        }

        private async Task DiscoverAsync(VersionCode version, IPEndPoint broadcastAddress, OctetString community, int interval, CancellationToken token)
        {
            if (broadcastAddress == null)
            {
                throw new ArgumentNullException(nameof(broadcastAddress));
            }

            if (version != VersionCode.V3 && community == null)
            {
                throw new ArgumentNullException(nameof(community));
            }

            AddressFamily family = broadcastAddress.AddressFamily;

            // A new id for each pass. Replies to any earlier pass stop matching from here on,
            // including in a receive loop that an earlier pass still runs.
            requestId = Messenger.NextRequestId;

            byte[] data;

            if (version == VersionCode.V3)
            {
                data = new Discovery(Messenger.NextMessageId, requestId, Messenger.MaxMessageSize).ToBytes();
            }
            else
            {
                var msg = new GetRequestMessage(requestId, version, community, searchVariables);
                data = msg.ToBytes();
            }

            // IPv4 needs EnableBroadcast before it can send to a broadcast address. IPv6 has no
            // broadcast, so only multicast loopback is switched off.
            UdpClient udp = new UdpClient(family);

            if (family == AddressFamily.InterNetworkV6)
            {
                udp.MulticastLoopback = false;
            }
            else if (family == AddressFamily.InterNetwork)
            {
                udp.EnableBroadcast = true;
            }

            await Task.WhenAll(new List<Task>
            {
                // We send multiple times just in case the network is unreliable
                udp.SendAsync(data, data.Length, broadcastAddress),
                udp.SendAsync(data, data.Length, broadcastAddress),
                udp.SendAsync(data, data.Length, broadcastAddress),
            });

            // Claims the active flag. If another pass already holds it, this pass has only sent
            // its requests and returns. Because requestId was already replaced, the other pass's
            // loop now accepts replies to this pass's request.
            if (Interlocked.CompareExchange(ref active, ACTIVE, INACTIVE) == ACTIVE)
            {
                return;
            }

            // Ends after interval milliseconds, when token is cancelled, or when the receive loop
            // stops on its own. A cancelled delay completes WhenAny without throwing, so
            // cancellation still returns normally.
            await Task.WhenAny(ReceiveAsync(udp), Task.Delay(interval, token));

            // Clearing the flag before Close lets the loop stop quietly. The pending receive then
            // fails with either ObjectDisposedException, which breaks the loop, or a
            // SocketException, which is not logged because the flag is already inactive.
            Interlocked.CompareExchange(ref active, INACTIVE, ACTIVE);
            udp.Close();
        }

        private async Task ReceiveAsync(UdpClient client)
        {
            while (true)
            {
                // Compare-exchanging INACTIVE with INACTIVE never changes the value, so it is an atomic read.
                if (Interlocked.CompareExchange(ref active, INACTIVE, INACTIVE) == INACTIVE)
                {
                    return;
                }

                try
                {
                    var result = await client.ReceiveAsync();

                    // HandleMessage runs on a pool thread but is awaited, so datagrams are handled
                    // one at a time, and the AgentFound handlers never run concurrently with each
                    // other.
                    await Task.Factory.StartNew(() => HandleMessage(result.Buffer, result.Buffer.Length,
                        result.RemoteEndPoint)).ConfigureAwait(false);
                }
                catch (SocketException e)
                {
                    // On Windows, ConnectionReset on a UDP socket reports an ICMP port-unreachable
                    // for an earlier send, not a fault in this socket, so the loop keeps
                    // receiving.
                    if (e.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        continue;
                    }
                    
                    // Logs only if the loop was still active, so errors caused by the shutdown
                    // Close are not logged. It also clears the flag, which ends the loop on the
                    // next check.
                    if (Interlocked.CompareExchange(ref active, INACTIVE, ACTIVE) == ACTIVE)
                    {
                        Logging.Log.Exception(e, "SNMP error");
                    }
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception e)
                {
                    // Any other failure, such as a datagram that does not parse, is logged and the
                    // loop keeps receiving.
                    Logging.Log.Exception(e, "SNMP error");
                }
            }
        }

        public async Task<List<DiscoveredSNMPDevice>> DiscoverAsync(IEnumerable<ObjectIdentifier> searchVariableIds,
            CancellationToken token = new CancellationToken())
        {
            var discoveredDevices = new List<DiscoveredSNMPDevice>();
            
            searchVariables.Clear();
            foreach (var id in searchVariableIds)
            {
                // Each OID becomes a variable with a null value, which is how a GET request names
                // the values it asks for.
                searchVariables.Add(new Variable(id));
            }
            
            EventHandler<DiscoveredSNMPDevice> onAgentFound = (sender, device) =>
            {
                // Keyed by IP: the first reply from an address wins. Later replies from the same
                // address are dropped, for example answers to the second and third broadcast
                // copies.
                if (!discoveredDevices.Any(discoveredDevice => discoveredDevice.IPAddress.Equals(device.IPAddress)))
                {
                    discoveredDevices.Add(device);
                }
            };
            AgentFound += onAgentFound;

            // SNMPv1 with community "public" and a 5000 ms listening window.
            await DiscoverAsync(VersionCode.V1, new IPEndPoint(broadcastIPAddress, PORT), new OctetString("public"), 5000, token);

            // After unsubscribing, replies that a still-running loop handles no longer reach this
            // call's list.
            AgentFound -= onAgentFound;
            
            return new List<DiscoveredSNMPDevice>(discoveredDevices);
        }
    }
}
