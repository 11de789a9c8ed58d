// Stand-in for the Lextm.SharpSnmpLib library, written from this program's calls.
// Covers: ISnmpMessage with the TypeCode()/RequestId()/Pdu()/Variables() calls, GetRequestMessage
// (int, VersionCode, OctetString, IList<Variable>) with ToBytes(), ResponseMessage (ErrorStatus),
// ReportMessage, and the v3 Discovery(int, int, int) request with ToBytes().
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// A decoded or built SNMP message.
    /// </summary>
    public interface ISnmpMessage
    {
        VersionCode Version { get; }

        ISnmpPdu Pdu();
    }

    public static class SnmpMessageExtension
    {
        public static SnmpType TypeCode(this ISnmpMessage message) => message.Pdu().TypeCode;

        public static int RequestId(this ISnmpMessage message) => message.Pdu().RequestId.ToInt32();

        public static IList<Variable> Variables(this ISnmpMessage message) => message.Pdu().Variables;
    }

    /// <summary>
    /// A community-based (v1 or v2c) get request.
    /// </summary>
    public sealed class GetRequestMessage : ISnmpMessage
    {
        private readonly OctetString community;
        private readonly SnmpPdu pdu;

        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
        {
            if (version == VersionCode.V3)
            {
                throw new ArgumentException("A community-based request is v1 or v2c.", nameof(version));
            }

            Version = version;
            this.community = community ?? throw new ArgumentNullException(nameof(community));
            pdu = new SnmpPdu(SnmpType.GetRequestPdu, requestId, 0, 0,
                new List<Variable>(variables ?? throw new ArgumentNullException(nameof(variables))));
        }

        internal GetRequestMessage(VersionCode version, OctetString community, SnmpPdu pdu)
        {
            Version = version;
            this.community = community;
            this.pdu = pdu;
        }

        public VersionCode Version { get; }

        public ISnmpPdu Pdu() => pdu;

        /// <summary>
        /// SEQUENCE { version, community, GetRequest-PDU }.
        /// </summary>
        public byte[] ToBytes()
        {
            return Ber.EncodeConstructed(Ber.SequenceTag, new[]
            {
                new Integer32((int)Version).ToBytes(), community.ToBytes(), pdu.ToBytes()
            });
        }
    }

    /// <summary>
    /// An agent's reply to a request.
    /// </summary>
    public sealed class ResponseMessage : ISnmpMessage
    {
        private readonly SnmpPdu pdu;

        internal ResponseMessage(VersionCode version, SnmpPdu pdu)
        {
            Version = version;
            this.pdu = pdu;
        }

        public VersionCode Version { get; }

        public ErrorCode ErrorStatus => pdu.ErrorStatus.ToErrorCode();

        public ISnmpPdu Pdu() => pdu;
    }

    /// <summary>
    /// A v3 report, the answer to a <see cref="Discovery"/>.
    /// </summary>
    public sealed class ReportMessage : ISnmpMessage
    {
        private readonly SnmpPdu pdu;

        internal ReportMessage(VersionCode version, SnmpPdu pdu)
        {
            Version = version;
            this.pdu = pdu;
        }

        public VersionCode Version { get; }

        public ISnmpPdu Pdu() => pdu;
    }

    /// <summary>
    /// The v3 engine discovery request (RFC 3414 section 4): a reportable get with no user, no
    /// security and no variables, which agents answer with a report.
    /// </summary>
    public sealed class Discovery
    {
        private const int UserBasedSecurityModel = 3;
        private const byte ReportableFlag = 0x04;

        private readonly int messageId;
        private readonly int requestId;
        private readonly int maxMessageSize;

        public Discovery(int messageId, int requestId, int maxMessageSize)
        {
            this.messageId = messageId;
            this.requestId = requestId;
            this.maxMessageSize = maxMessageSize;
        }

        public byte[] ToBytes()
        {
            var empty = new OctetString(Array.Empty<byte>()).ToBytes();
            var header = Ber.EncodeConstructed(Ber.SequenceTag, new[]
            {
                new Integer32(messageId).ToBytes(),
                new Integer32(maxMessageSize).ToBytes(),
                new OctetString(new[] { ReportableFlag }).ToBytes(),
                new Integer32(UserBasedSecurityModel).ToBytes()
            });

            // UsmSecurityParameters: engine id, boots, time, user name, auth and priv parameters.
            var securityParameters = Ber.EncodeConstructed(Ber.SequenceTag, new[]
            {
                empty, new Integer32(0).ToBytes(), new Integer32(0).ToBytes(), empty, empty, empty
            });

            var pdu = new SnmpPdu(SnmpType.GetRequestPdu, requestId, 0, 0, new List<Variable>());
            var scopedPdu = Ber.EncodeConstructed(Ber.SequenceTag, new[] { empty, empty, pdu.ToBytes() });

            return Ber.EncodeConstructed(Ber.SequenceTag, new[]
            {
                new Integer32((int)VersionCode.V3).ToBytes(),
                header,
                Ber.Encode(Ber.OctetStringTag, securityParameters),
                scopedPdu
            });
        }
    }
}
