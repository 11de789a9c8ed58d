/*
 * Immutable record of a machine found on the network, built from its handshake reply, whose
 * identity rests on the MAC address. Equals compares MAC, name, IP address and needle count.
 * MACAddressComparer and both hash codes use only the MAC, so two records of one machine at a new
 * IP match under the comparer but not under Equals.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ElmeTia.Model.Happy
{
    public class DiscoveredHappyMachine : IEquatable<DiscoveredHappyMachine>
    {

        public string Name { get; }
        public string MachineModel { get; }
        public string MACAddress { get; }
        public IPAddress IPAddress { get; }
        public int NeedlesCount { get; }
        public DiscoveredHappyMachine(string name, string macAddress, IPAddress ipAddress, string machineModel, int needlesCount)
        {
            Name = name;
            MACAddress = macAddress;
            IPAddress = ipAddress;
            MachineModel = machineModel;
            NeedlesCount = needlesCount;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DiscoveredHappyMachine);
        }

        public override int GetHashCode()
        {
            // Hashing only the MAC stays consistent with Equals, because records that are equal
            // under Equals always share a MAC.
            return MACAddress.GetHashCode();
        }

        public bool Equals(DiscoveredHappyMachine other)
        {
            if (other is null)
                return false;

            // Compare data, not reference
            if (ReferenceEquals(this, other))
                return true;

            // MachineModel takes no part here, so records that differ only in model count as
            // equal.
            return (MACAddress == other.MACAddress) &&
                (Name == other.Name) &&
                IPAddress.Equals(other.IPAddress) &&
                NeedlesCount == other.NeedlesCount;
        }

        public class MACAddressComparer : IEqualityComparer<DiscoveredHappyMachine>
        {
            public bool Equals(DiscoveredHappyMachine x, DiscoveredHappyMachine y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x is null || y is null) return false;

                return x.MACAddress == y.MACAddress;
            }

            public int GetHashCode(DiscoveredHappyMachine discoveredHappyMachine)
            {
                return discoveredHappyMachine.MACAddress.GetHashCode();
            }
        }
    }
}
