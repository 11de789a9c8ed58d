// Stand-in for the Lextm.SharpSnmpLib library, written from this program's calls.
// Covers: VersionCode, ErrorCode, and the PDU (request id, error status and index, variable
// bindings) that Pdu() returns, with its BER encoding and decoding.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// The version field as it is sent on the wire.
    /// </summary>
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V3 = 3
    }

    /// <summary>
    /// SNMP v1 error-status values (RFC 1157).
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
        TooBig = 1,
        NoSuchName = 2,
        BadValue = 3,
        ReadOnly = 4,
        GenError = 5
    }

    /// <summary>
    /// The protocol data unit of a get, response or report message.
    /// </summary>
    public interface ISnmpPdu
    {
        SnmpType TypeCode { get; }
        Integer32 RequestId { get; }
        Integer32 ErrorStatus { get; }
        Integer32 ErrorIndex { get; }
        IList<Variable> Variables { get; }
    }

    /// <summary>
    /// PDUs laid out as request id, error status, error index and variable bindings. The v1 trap
    /// PDU, laid out differently, is not read.
    /// </summary>
    internal sealed class SnmpPdu : ISnmpPdu
    {
        public SnmpPdu(SnmpType typeCode, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            TypeCode = typeCode;
            RequestId = new Integer32(requestId);
            ErrorStatus = new Integer32(errorStatus);
            ErrorIndex = new Integer32(errorIndex);
            Variables = variables;
        }

        public SnmpType TypeCode { get; }
        public Integer32 RequestId { get; }
        public Integer32 ErrorStatus { get; }
        public Integer32 ErrorIndex { get; }
        public IList<Variable> Variables { get; }

        public byte[] ToBytes()
        {
            var bindings = Ber.EncodeConstructed(Ber.SequenceTag, Variables.Select(variable => variable.ToBytes()));
            return Ber.EncodeConstructed((byte)TypeCode, new[]
            {
                RequestId.ToBytes(), ErrorStatus.ToBytes(), ErrorIndex.ToBytes(), bindings
            });
        }

        public static SnmpPdu Read(BerElement element)
        {
            var type = (SnmpType)element.Tag;
            if (element.Tag < 0xA0 || element.Tag > 0xA8 || type == SnmpType.TrapV1Pdu)
            {
                throw new InvalidDataException($"Unsupported PDU tag 0x{element.Tag:X2}.");
            }

            var fields = element.Children();
            if (fields.Count != 4 || fields[3].Tag != Ber.SequenceTag)
            {
                throw new InvalidDataException("Malformed PDU.");
            }

            var variables = new List<Variable>();
            foreach (var binding in fields[3].Children())
            {
                var parts = binding.Children();
                if (binding.Tag != Ber.SequenceTag || parts.Count != 2)
                {
                    throw new InvalidDataException("Malformed variable binding.");
                }
                variables.Add(new Variable(new ObjectIdentifier(Ber.ReadObjectIdentifier(parts[0])), Ber.ReadData(parts[1])));
            }

            return new SnmpPdu(type, Ber.ReadInteger(fields[0]), Ber.ReadInteger(fields[1]), Ber.ReadInteger(fields[2]), variables);
        }
    }
}
