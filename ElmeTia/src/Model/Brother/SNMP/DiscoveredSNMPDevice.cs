/*
 * Holds one SNMP agent's address and the variables it returned. It also provides helpers that
 * convert MAC addresses between delimited hex text and raw octet strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lextm.SharpSnmpLib;

namespace ElmeTia.Model.Brother.SNMP
{
    public class DiscoveredSNMPDevice
    {
        public IPAddress IPAddress { get; }

        public IList<Variable> Variables { get; }

        public DiscoveredSNMPDevice(IPAddress ipAddress, IList<Variable> variables)
        {
            // A null argument throws ArgumentException whose message is the parameter name.
            IPAddress = ipAddress ?? throw new ArgumentException(nameof(ipAddress));
            Variables = variables ?? throw new ArgumentException(nameof(variables));
        }

        public static OctetString MACAddressToOctetString(string macAddress)
        {
            if (!macAddress.Contains(":") && !macAddress.Contains("-"))
            {
                throw new ArgumentException("'macAddress' is expected to have octet delimiters.");
            }

            // Splits on either delimiter, even when both appear, and parses each piece as hex. For
            // example, "5D:3B:12:22:FE:60" gives six bytes from 0x5D to 0x60; a piece that is not
            // hex makes Convert.ToByte throw FormatException.
            var octets = macAddress.Split(':', '-').Select(hex => Convert.ToByte(hex, 16)).ToArray();
            return new OctetString(octets);
        }

        public static string OctetStringToMACAddress(OctetString macAddrOctetStr)
        {
            // Always gives upper-case two-digit hex joined by colons, whatever delimiter was used
            // to build the octets.
            return string.Join(":", macAddrOctetStr.GetRaw().Select(b => string.Format("{0:X2}", b)));
        }
    }
}
