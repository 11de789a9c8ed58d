/*
 * Immutable snapshot of one machine seen by discovery, with two kinds of equality. Equals compares
 * all ten values, so any change in IP, storage or firmware makes two snapshots unequal, while
 * MACAddressComparer compares only the MAC. GetHashCode uses the MAC alone, which fits both.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// Represents an individual Brother machine that is available on the LAN
    /// and that has been discovered by <see cref="BrotherMachineDiscoverer"/>.
    /// This machine may or may not also be registered in the database.
    /// </summary>
    public class DiscoveredBrotherMachine : IEquatable<DiscoveredBrotherMachine>
    {
        public string Name { get; }

        public string MACAddress { get; }

        public IPAddress IPAddress { get; }

        public int NeedlesCount { get; }

        public string MachineBrand { get; }
        public string MachineModel { get; }

        public int MemoryAvailable { get; }
        public int MemorySize { get; }

        public int MaxUploadSize { get; }

        public string FirmwareVersion { get; }


        /// <summary>
        /// Throws ArgumentNullException when name, macAddress, ipAddress or firmwareVersion is
        /// null; brand and model may be null. The memory values may be int.MinValue when discovery
        /// got a 404 on status.
        /// </summary>
        public DiscoveredBrotherMachine(string name, string macAddress, IPAddress ipAddress, string machineBrand, string machineModel, int needlesCount, int memoryAvailable, int memorySize, int maxUploadSize, string firmwareVersion)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            MACAddress = macAddress ?? throw new ArgumentNullException(nameof(macAddress));
            IPAddress = ipAddress ?? throw new ArgumentNullException(nameof(ipAddress));

            MachineBrand = machineBrand;
            MachineModel = machineModel;
            MemoryAvailable = memoryAvailable;
            MemorySize = memorySize;
            NeedlesCount = needlesCount;
            MaxUploadSize = maxUploadSize;
            FirmwareVersion = firmwareVersion ?? throw new ArgumentNullException(nameof(firmwareVersion));
        }


        public override bool Equals(object obj)
        {
            // Any obj that is not a DiscoveredBrotherMachine becomes null and compares false.
            return Equals(obj as DiscoveredBrotherMachine);
        }

        public override int GetHashCode()
        {
            return MACAddress.GetHashCode();
        }

        /// <summary>
        /// Strings are compared with ==, so two null brands or models count as equal;
        /// IPAddress.Equals compares the address values.
        /// </summary>
        public bool Equals(DiscoveredBrotherMachine other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return
                MACAddress == other.MACAddress &&
                Name == other.Name &&
                MachineModel == other.MachineModel &&
                IPAddress.Equals(other.IPAddress) &&
                MachineBrand == other.MachineBrand &&
                MemoryAvailable == other.MemoryAvailable &&
                MemorySize == other.MemorySize &&
                MaxUploadSize == other.MaxUploadSize &&
                NeedlesCount == other.NeedlesCount &&
                FirmwareVersion == other.FirmwareVersion;
        }


        /// <summary>
        /// Used by the discoverer for Distinct and Except; two nulls are equal, one null against a
        /// machine is not.
        /// </summary>
        public class MACAddressComparer : IEqualityComparer<DiscoveredBrotherMachine>
        {
            public bool Equals(DiscoveredBrotherMachine x, DiscoveredBrotherMachine y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x == null || y == null)
                {
                    return false;
                }

                return x.MACAddress == y.MACAddress;
            }

            public int GetHashCode(DiscoveredBrotherMachine discoveredBrotherMachine)
            {
                return discoveredBrotherMachine.MACAddress.GetHashCode();
            }
        }
    }
}
