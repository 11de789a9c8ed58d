/*
 * SNMP object identifiers used by discovery. searchVariableIds is the request list, and
 * InitDiscoveredMachineAsync picks the description, physical address, IP address and location
 * values out of each reply by these constants. SysNameOID is requested but not read there.
 */
using Lextm.SharpSnmpLib;

namespace ElmeTia.Model.Brother.SNMP
{
    static class BrotherOIDs
    {
        public static readonly ObjectIdentifier PhysAddressOID = new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 2, 1, 2, 2, 1, 6, 1 });
        public static readonly ObjectIdentifier DeviceDescrOID = new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 2, 1, 25, 3, 2, 1, 3, 1 });
        public static readonly ObjectIdentifier IPAddressOID = new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 4, 1, 2435, 2, 4, 3, 1240, 5, 2, 3, 0 });
        public static readonly ObjectIdentifier SysNameOID = new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 2, 1, 1, 5, 0 });
        public static readonly ObjectIdentifier SysLocationOID = new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 2, 1, 1, 6, 0 });

        public static readonly ObjectIdentifier[] searchVariableIds = { PhysAddressOID, DeviceDescrOID, IPAddressOID, SysNameOID, SysLocationOID };
    }
}
