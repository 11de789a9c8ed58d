/*
 * Contract for the held-connection registry that uploads draw on. Callers fetch a held client by
 * machine ID and choose which machines, or all of them, to hold. They can also watch each
 * connection being identified, held or released.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    public interface IHappyMachineConnections
    {
        Task<TcpClient> GetClientAsync(string machineID);
        void StartBackgroundDiscovery();
        void SetHoldMachineConnections(bool holdMachineConnections);
        void SetMachinesToHoldConnection(List<string> machineIDs);
        event EventHandler<DiscoveredHappyMachine> ConnectionInitiated;
        event EventHandler<string> ConnectionHeld;
        event EventHandler<string> ConnectionReleased;
        event EventHandler HoldConnectionsRequested;
    }
}
