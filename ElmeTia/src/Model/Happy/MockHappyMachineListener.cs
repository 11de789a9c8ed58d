/*
 * Simulates four Happy machines appearing and disappearing, with no network involved. A 25-second
 * timer drives the simulation, but its ticks do nothing until StartListening attaches the handler.
 * Each tick runs under a lock and adds or removes machines in a fixed pattern with one random
 * step. Finding a machine creates a client through the factory, stores it by MAC address and
 * raises ConnectionInitiated. Losing a machine raises nothing and only marks its stored client as
 * disconnected.
 */
using ElmeTia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;
using Ixsara.Collections;

namespace ElmeTia.Model.Happy
{
    internal class MockHappyMachineListener : IHappyMachineListener, IDisposable
    {
        private readonly System.Timers.Timer timer;
        /// <summary>
        /// Guards mockMachines and mockClients, because System.Timers.Timer raises Elapsed on
        /// thread-pool threads and ticks can overlap.
        /// </summary>
        private readonly object mockMachinesLock;
        private readonly IHappyMachineClientFactory happyMachineClientFactory;
        private readonly DiscoveredHappyMachine mockMachine1;
        private readonly DiscoveredHappyMachine mockMachine2;
        private readonly DiscoveredHappyMachine mockMachine3;
        private readonly DiscoveredHappyMachine mockMachine4;
        private readonly List<DiscoveredHappyMachine> mockMachines = new List<DiscoveredHappyMachine>();
        /// <summary>
        /// Clients are keyed by MAC address so that a lost machine's client can be found and marked
        /// disconnected.
        /// </summary>
        private readonly Dictionary<string, MockHappyMachineClient> mockClients = new Dictionary<string, MockHappyMachineClient>();

        public event EventHandler<IHappyMachineClient> ConnectionInitiated;

        public MockHappyMachineListener(IHappyMachineClientFactory happyMachineClientFactory)
        {
            this.happyMachineClientFactory = happyMachineClientFactory;

            // The timer is enabled here, but it has no handler until StartListening attaches one.
            timer = new System.Timers.Timer()
            {
                Interval = 25 * 1000,
                Enabled = true
            };
            mockMachinesLock = new object();

            mockMachine1 = new DiscoveredHappyMachine("Happy Always Online Machine", "AA:AA:AA:AA:AA:AA", IPAddress.Parse("0.0.0.0"), "Model", 23);
            mockMachine2 = new DiscoveredHappyMachine("Happy Intermittently online machine", "BB:BB:BB:BB:BB:BB", IPAddress.Parse("1.0.0.0"), "Model", 12);
            mockMachine3 = new DiscoveredHappyMachine("Happy Mostly offline machine", "CC:CC:CC:CC:CC:CC", IPAddress.Parse("2.0.0.0"), "Model", 5);
            mockMachine4 = new DiscoveredHappyMachine("Happy Only online once", "DD:DD:DD:DD:DD:DD", IPAddress.Parse("3.0.0.0"), "Model", 1);
        }

        public void Dispose()
        {
            timer.Elapsed -= TimerElapsed;
        }

        /// <summary>
        /// Set up some mock Happy machines, and notify the update event in (somewhat) regular
        /// intervals to simulate the LAN availability of them.
        /// </summary>
        public void StartListening(CancellationToken token)
        {
            // Allow inner timer to begin
            timer.Elapsed += TimerElapsed;
        }

        /// <summary>
        /// Lots of different algorithms to change up the automatic state of the host and clients.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (mockMachinesLock)
            {
                // The list is empty only before the first tick, because machine 1 is never
                // removed. Tick 1 adds all four machines, tick 2 removes machine 4, and tick 3
                // onwards toggles machine 2 and runs the random step for machine 3.
                if (mockMachines.Any() == false)
                {
                    SimulateMachineFound(mockMachine1);
                    SimulateMachineFound(mockMachine2);
                    SimulateMachineFound(mockMachine3);
                    SimulateMachineFound(mockMachine4);
                    return;
                }
                else if (mockMachines.Contains(mockMachine4))
                {
                    // Only online once
                    SimulateMachineLost(mockMachine4);
                    // Returning here skips the random step, so the second tick changes only
                    // machine 4, and machine 4 never comes back.
                    return;
                }
                else if (mockMachines.Contains(mockMachine2))
                {
                    // Intermittently online
                    SimulateMachineLost(mockMachine2);
                }
                else
                {
                    SimulateMachineFound(mockMachine2);
                }

                // Offline 3/4 of the time
                var rand = new Random();
                // With a draw above 0.25 (about 75% of ticks, e.g. 0.6), machine 3 is removed if
                // present. Otherwise, for example with 0.1, it is added if absent, which keeps it
                // offline most of the time.
                if ((rand.NextDouble() > 0.25))
                {
                    if (mockMachines.Contains(mockMachine3))
                    {
                        SimulateMachineLost(mockMachine3);
                    }
                }
                else if (!mockMachines.Contains(mockMachine3))
                {
                    SimulateMachineFound(mockMachine3);
                }
            }
        }

        private void SimulateMachineFound(DiscoveredHappyMachine machine)
        {
            // The event is raised before the machine enters the list, and handlers run while the
            // lock is held.
            ConnectionInitiated?.Invoke(this, CreateMockHappyMachineClient(machine));
            mockMachines.Add(machine);
            Log.Debug("Found mock: " + machine.MACAddress + "!");
        }
        
        private void SimulateMachineLost(DiscoveredHappyMachine machine)
        {
            mockMachines.Remove(machine);
            // A lost machine raises no event; consumers see the loss only through the client's
            // IsConnected flag.
            if (mockClients.TryGetValue(machine.MACAddress, out var client))
            {
                client.IsConnected = false;
            }
            Log.Debug("Lost mock: " + machine.MACAddress + "!");
        }

        private IHappyMachineClient CreateMockHappyMachineClient(DiscoveredHappyMachine discoveredHappyMachine)
        {
            // The cast requires the factory to return a MockHappyMachineClient for a discovered
            // machine; any other type throws InvalidCastException.
            var client = (MockHappyMachineClient)happyMachineClientFactory.Create(discoveredHappyMachine);
            // A machine found again gets a fresh client that replaces the earlier one under the
            // same MAC address.
            mockClients.AddOrReplace(discoveredHappyMachine.MACAddress, client);
            return client;
        }
    }
}
