/*
 * Stands in for SNMP discovery by returning a changing set of four fixed devices instead of
 * querying the network. A timer started in the constructor fires every 15 seconds and edits a
 * static list under a static lock. DiscoverAsync ignores its arguments and returns a copy of that
 * list taken under the same lock. Because the list, lock and timer field are static, every
 * instance reads and edits the same device list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;

namespace ElmeTia.Model.Brother.SNMP
{
    public class MockSNMPDiscoverer : ISNMPDiscoverer
    {
        private static object mockAgentsLock = new object();
        private static System.Timers.Timer timer;
        private static List<DiscoveredSNMPDevice> mockAgents = new List<DiscoveredSNMPDevice>();

        private readonly DiscoveredSNMPDevice mockAgent1;
        private readonly DiscoveredSNMPDevice mockAgent2;
        private readonly DiscoveredSNMPDevice mockAgent3;
        private readonly DiscoveredSNMPDevice mockAgent4;

        public MockSNMPDiscoverer()
        {
            timer = new System.Timers.Timer
            {
                Interval = 15000,
                Enabled = true
            };
            timer.Elapsed += TimerElapsed;

            // The first three agents answer all five OIDs with the same description and system
            // name and differ only in address, MAC and location text.
            mockAgent1 = new DiscoveredSNMPDevice(
                IPAddress.Parse("192.168.1.105"),
                new List<Variable>
                {
                    new Variable(BrotherOIDs.PhysAddressOID,
                        DiscoveredSNMPDevice.MACAddressToOctetString("5D:3B:12:22:FE:60")),
                    new Variable(BrotherOIDs.DeviceDescrOID, new OctetString("brother sewing")),
                    new Variable(BrotherOIDs.IPAddressOID, new OctetString("192.168.1.105")),
                    new Variable(BrotherOIDs.SysNameOID, new OctetString("56;2;1;1.710")),
                    new Variable(BrotherOIDs.SysLocationOID, new OctetString("Always online machine"))
                }
            );

            mockAgent2 = new DiscoveredSNMPDevice(
                IPAddress.Parse("192.168.1.106"),
                new List<Variable>
                {
                    new Variable(BrotherOIDs.PhysAddressOID,
                        DiscoveredSNMPDevice.MACAddressToOctetString("7F:3C:51:12:1A:60")),
                    new Variable(BrotherOIDs.DeviceDescrOID, new OctetString("brother sewing")),
                    new Variable(BrotherOIDs.IPAddressOID, new OctetString("192.168.1.106")),
                    new Variable(BrotherOIDs.SysNameOID, new OctetString("56;2;1;1.710")),
                    new Variable(BrotherOIDs.SysLocationOID, new OctetString("Intermittently online machine"))
                }
            );

            mockAgent3 = new DiscoveredSNMPDevice(
                IPAddress.Parse("192.168.1.107"),
                new List<Variable>
                {
                    new Variable(BrotherOIDs.PhysAddressOID,
                        DiscoveredSNMPDevice.MACAddressToOctetString("AA:41:CC:B2:1A:BF")),
                    new Variable(BrotherOIDs.DeviceDescrOID, new OctetString("brother sewing")),
                    new Variable(BrotherOIDs.IPAddressOID, new OctetString("192.168.1.107")),
                    new Variable(BrotherOIDs.SysNameOID, new OctetString("56;2;1;1.710")),
                    new Variable(BrotherOIDs.SysLocationOID, new OctetString("Mostly offline machine"))
                }
            );
            
            // Agent 4 has no description, IP or system name variable, so consumers can exercise a
            // device that reports only a MAC address and a location.
            mockAgent4 = new DiscoveredSNMPDevice(
                IPAddress.Parse("192.168.1.109"),
                new List<Variable>
                {
                    new Variable(BrotherOIDs.PhysAddressOID,
                        DiscoveredSNMPDevice.MACAddressToOctetString("BB:81:FE:33:31:0F")),
                    new Variable(BrotherOIDs.SysLocationOID, new OctetString("Not a Brother machine"))
                }
            );
        }
        
        public Task<List<DiscoveredSNMPDevice>>
            DiscoverAsync(IEnumerable<ObjectIdentifier> searchVariableIds, CancellationToken token)
        {
            lock (mockAgentsLock)
            {
                // Copies the list under the lock, so the caller can enumerate the result while the
                // timer keeps editing the shared list. Until the first tick, 15 seconds after
                // construction, the result is empty.
                return Task.FromResult(new List<DiscoveredSNMPDevice>(mockAgents));
            }
        }

        /// <summary>
        /// With one instance, starting from an empty list: tick 1 adds all four agents; tick 2
        /// removes agent 3; tick 3 removes agent 2; tick 4 adds agent 2 back. After that, agent 2
        /// toggles on every tick. Agents 1 and 4 are never removed, so the list never empties again
        /// and agent 3 never returns. Contains compares references, since DiscoveredSNMPDevice does
        /// not override Equals.
        /// </summary>
        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (mockAgentsLock)
            {
                if (!mockAgents.Any())
                {
                    mockAgents.AddRange(new[] {mockAgent1, mockAgent2, mockAgent3, mockAgent4});
                    return;
                }

                if (mockAgents.Contains(mockAgent3))
                {
                    mockAgents.Remove(mockAgent3);
                    return;
                }

                if (mockAgents.Contains(mockAgent2))
                {
                    mockAgents.Remove(mockAgent2);
                    return;
                }

                mockAgents.Add(mockAgent2);
            }
        }
    }
}
