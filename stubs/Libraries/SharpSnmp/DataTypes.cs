// Stand-in for the Lextm.SharpSnmpLib library, written from this program's calls.
// Covers: ISnmpData, SnmpType, OctetString (string and byte[] constructors, GetRaw, ToString),
// Integer32 (with ToErrorCode), and the NULL value a request variable carries.
using System;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// A value that can stand in a variable binding.
    /// </summary>
    public interface ISnmpData
    {
        SnmpType TypeCode { get; }

        /// <summary>
        /// The complete BER encoding (tag, length and contents).
        /// </summary>
        byte[] ToBytes();
    }

    /// <summary>
    /// BER tags of the SNMP data types and PDUs (RFC 1155, 1157, 2578, 3416).
    /// </summary>
    public enum SnmpType : byte
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        IPAddress = 0x40,
        Counter32 = 0x41,
        Gauge32 = 0x42,
        TimeTicks = 0x43,
        Opaque = 0x44,
        Counter64 = 0x46,
        GetRequestPdu = 0xA0,
        GetNextRequestPdu = 0xA1,
        ResponsePdu = 0xA2,
        SetRequestPdu = 0xA3,
        TrapV1Pdu = 0xA4,
        GetBulkRequestPdu = 0xA5,
        InformRequestPdu = 0xA6,
        TrapV2Pdu = 0xA7,
        ReportPdu = 0xA8
    }

    /// <summary>
    /// OCTET STRING. Text is held as UTF-8.
    /// </summary>
    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] raw;

        public OctetString(string content)
        {
            raw = Encoding.UTF8.GetBytes(content ?? throw new ArgumentNullException(nameof(content)));
        }

        public OctetString(byte[] raw)
        {
            this.raw = (byte[])(raw ?? throw new ArgumentNullException(nameof(raw))).Clone();
        }

        public SnmpType TypeCode => SnmpType.OctetString;

        /// <summary>
        /// A copy of the octets.
        /// </summary>
        public byte[] GetRaw() => (byte[])raw.Clone();

        public byte[] ToBytes() => Ber.Encode(Ber.OctetStringTag, raw);

        /// <summary>
        /// The octets read as UTF-8 text.
        /// </summary>
        public override string ToString() => Encoding.UTF8.GetString(raw);
    }

    /// <summary>
    /// INTEGER in 32 bits.
    /// </summary>
    public sealed class Integer32 : ISnmpData
    {
        private readonly int value;

        public Integer32(int value)
        {
            this.value = value;
        }

        public SnmpType TypeCode => SnmpType.Integer32;

        public int ToInt32() => value;

        public byte[] ToBytes() => Ber.Encode(Ber.IntegerTag, Ber.IntegerContents(value));

        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The NULL value that a get request sends for each variable.
    /// </summary>
    internal sealed class Null : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.Null;

        public byte[] ToBytes() => Ber.Encode(Ber.NullTag, Array.Empty<byte>());

        public override string ToString() => "Null";
    }

    /// <summary>
    /// A value of a type this stand-in does not model, kept with its tag and contents.
    /// </summary>
    internal sealed class RawData : ISnmpData
    {
        private readonly byte[] contents;

        public RawData(SnmpType typeCode, byte[] contents)
        {
            TypeCode = typeCode;
            this.contents = contents;
        }

        public SnmpType TypeCode { get; }

        public byte[] ToBytes() => Ber.Encode((byte)TypeCode, contents);

        /// <summary>
        /// IpAddress reads as a dotted address; anything else as hex octets.
        /// </summary>
        public override string ToString()
        {
            if (TypeCode == SnmpType.IPAddress && contents.Length == 4)
            {
                return string.Join(".", contents.Select(b => b.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
            return string.Join(" ", contents.Select(b => b.ToString("X2")));
        }
    }

    public static class Integer32Extension
    {
        /// <summary>
        /// Reads an error-status value as an <see cref="ErrorCode"/>.
        /// </summary>
        public static ErrorCode ToErrorCode(this Integer32 value)
        {
            return (ErrorCode)value.ToInt32();
        }
    }
}
