// Stand-in for the Lextm.SharpSnmpLib library, written from this program's calls.
// Covers: MessageFactory.ParseMessages(byte[], int, int, UserRegistry), Messenger (NextRequestId,
// NextMessageId, MaxMessageSize) and UserRegistry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    public static class MessageFactory
    {
        private const byte PrivacyFlag = 0x02;

        /// <summary>
        /// Decodes every message in the buffer. v1 and v2c messages are read whole. v3 messages are
        /// read without checking their authentication; an encrypted one cannot be read with the
        /// empty registry and throws. Get requests, responses and reports are understood; other
        /// PDUs throw <see cref="InvalidDataException"/>.
        /// </summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, int index, int length, UserRegistry registry)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            var messages = new List<ISnmpMessage>();
            int position = index;
            int limit = index + length;
            while (position < limit)
            {
                messages.Add(ParseMessage(Ber.ReadElement(buffer, ref position, limit)));
            }
            return messages;
        }

        private static ISnmpMessage ParseMessage(BerElement message)
        {
            if (message.Tag != Ber.SequenceTag)
            {
                throw new InvalidDataException("An SNMP message is a SEQUENCE.");
            }

            var fields = message.Children();
            if (fields.Count < 3)
            {
                throw new InvalidDataException("Malformed SNMP message.");
            }

            var version = (VersionCode)Ber.ReadInteger(fields[0]);
            switch (version)
            {
                case VersionCode.V1:
                case VersionCode.V2:
                    if (fields[1].Tag != Ber.OctetStringTag)
                    {
                        throw new InvalidDataException("Malformed community.");
                    }
                    return Create(version, new OctetString(fields[1].CopyContents()), SnmpPdu.Read(fields[2]));

                case VersionCode.V3:
                    return ParseV3(fields);

                default:
                    throw new InvalidDataException($"Unknown SNMP version {(int)version}.");
            }
        }

        /// <summary>
        /// SEQUENCE { version, header, security parameters, scoped PDU }.
        /// </summary>
        private static ISnmpMessage ParseV3(List<BerElement> fields)
        {
            if (fields.Count != 4 || fields[1].Tag != Ber.SequenceTag)
            {
                throw new InvalidDataException("Malformed SNMP v3 message.");
            }

            var header = fields[1].Children();
            if (header.Count != 4 || header[2].Tag != Ber.OctetStringTag || header[2].Length != 1)
            {
                throw new InvalidDataException("Malformed SNMP v3 header.");
            }

            byte flags = header[2].Buffer[header[2].Offset];
            if ((flags & PrivacyFlag) != 0 || fields[3].Tag != Ber.SequenceTag)
            {
                throw new InvalidDataException("Encrypted SNMP v3 message: no user to decrypt it.");
            }

            // Scoped PDU: context engine id, context name, PDU.
            var scoped = fields[3].Children();
            if (scoped.Count != 3)
            {
                throw new InvalidDataException("Malformed SNMP v3 scoped PDU.");
            }
            return Create(VersionCode.V3, null, SnmpPdu.Read(scoped[2]));
        }

        private static ISnmpMessage Create(VersionCode version, OctetString community, SnmpPdu pdu)
        {
            switch (pdu.TypeCode)
            {
                case SnmpType.GetRequestPdu:
                    return new GetRequestMessage(version, community, pdu);
                case SnmpType.ResponsePdu:
                    return new ResponseMessage(version, pdu);
                case SnmpType.ReportPdu:
                    return new ReportMessage(version, pdu);
                default:
                    throw new InvalidDataException($"Unsupported PDU type {pdu.TypeCode}.");
            }
        }
    }

    /// <summary>
    /// Identifiers for outgoing messages and the largest message size offered.
    /// </summary>
    public static class Messenger
    {
        private static int requestCounter = Random.Shared.Next(1, 0x10000);
        private static int messageCounter = Random.Shared.Next(1, 0x10000);

        /// <summary>
        /// The largest UDP payload over IPv4 (65535 less the IP and UDP headers).
        /// </summary>
        public static int MaxMessageSize => 65507;

        /// <summary>
        /// A positive id, one more than the last.
        /// </summary>
        public static int NextRequestId => Next(ref requestCounter);

        public static int NextMessageId => Next(ref messageCounter);

        private static int Next(ref int counter)
        {
            int next = Interlocked.Increment(ref counter) & int.MaxValue;
            return next == 0 ? 1 : next;
        }
    }
}

namespace Lextm.SharpSnmpLib.Security
{
    /// <summary>
    /// The v3 users a parser may consult. This stand-in holds none: the program passes an empty
    /// registry and speaks v1.
    /// </summary>
    public sealed class UserRegistry
    {
    }
}
