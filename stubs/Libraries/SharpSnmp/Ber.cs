// Stand-in for the Lextm.SharpSnmpLib library, written from this program's calls.
// Covers: the BER (ASN.1 basic encoding rules) reading and writing that the SNMP data and message
// types below share: tag-length-value framing, INTEGER and OBJECT IDENTIFIER contents.
using System;
using System.Collections.Generic;
using System.IO;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// One decoded tag-length-value element: the tag and where its contents lie in the buffer.
    /// </summary>
    internal readonly struct BerElement
    {
        public BerElement(byte tag, byte[] buffer, int offset, int length)
        {
            Tag = tag;
            Buffer = buffer;
            Offset = offset;
            Length = length;
        }

        public byte Tag { get; }
        public byte[] Buffer { get; }
        public int Offset { get; }
        public int Length { get; }

        public byte[] CopyContents()
        {
            var contents = new byte[Length];
            Array.Copy(Buffer, Offset, contents, 0, Length);
            return contents;
        }

        /// <summary>
        /// Reads the elements nested in this one (for SEQUENCE and the PDU tags).
        /// </summary>
        public List<BerElement> Children()
        {
            var children = new List<BerElement>();
            int position = Offset;
            int limit = Offset + Length;
            while (position < limit)
            {
                children.Add(Ber.ReadElement(Buffer, ref position, limit));
            }
            return children;
        }
    }

    /// <summary>
    /// BER framing with definite lengths, as SNMP uses it.
    /// </summary>
    internal static class Ber
    {
        public const byte IntegerTag = 0x02;
        public const byte OctetStringTag = 0x04;
        public const byte NullTag = 0x05;
        public const byte ObjectIdentifierTag = 0x06;
        public const byte SequenceTag = 0x30;

        /// <summary>
        /// Reads one element starting at <paramref name="position"/> and moves past it.
        /// </summary>
        public static BerElement ReadElement(byte[] buffer, ref int position, int limit)
        {
            if (position >= limit)
            {
                throw new InvalidDataException("BER data ended where an element was expected.");
            }

            byte tag = buffer[position++];
            if (position >= limit)
            {
                throw new InvalidDataException("BER data ended inside an element header.");
            }

            int length;
            byte first = buffer[position++];
            if (first < 0x80)
            {
                length = first;
            }
            else
            {
                int count = first & 0x7F;
                if (count == 0 || count > 4)
                {
                    throw new InvalidDataException("Unsupported BER length form.");
                }
                if (position + count > limit)
                {
                    throw new InvalidDataException("BER data ended inside a length.");
                }

                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | buffer[position++];
                }
            }

            if (length < 0 || position + length > limit)
            {
                throw new InvalidDataException("BER element is longer than the data holding it.");
            }

            var element = new BerElement(tag, buffer, position, length);
            position += length;
            return element;
        }

        /// <summary>
        /// Frames <paramref name="contents"/> with a tag and a definite length.
        /// </summary>
        public static byte[] Encode(byte tag, byte[] contents)
        {
            using var stream = new MemoryStream();
            stream.WriteByte(tag);
            if (contents.Length < 0x80)
            {
                stream.WriteByte((byte)contents.Length);
            }
            else
            {
                var lengthBytes = new List<byte>();
                for (int length = contents.Length; length > 0; length >>= 8)
                {
                    lengthBytes.Insert(0, (byte)(length & 0xFF));
                }
                stream.WriteByte((byte)(0x80 | lengthBytes.Count));
                stream.Write(lengthBytes.ToArray(), 0, lengthBytes.Count);
            }
            stream.Write(contents, 0, contents.Length);
            return stream.ToArray();
        }

        /// <summary>
        /// Frames the concatenation of already encoded elements (a SEQUENCE or a PDU).
        /// </summary>
        public static byte[] EncodeConstructed(byte tag, IEnumerable<byte[]> encodedElements)
        {
            using var stream = new MemoryStream();
            foreach (var element in encodedElements)
            {
                stream.Write(element, 0, element.Length);
            }
            return Encode(tag, stream.ToArray());
        }

        /// <summary>
        /// Two's complement, big-endian, in the fewest bytes.
        /// </summary>
        public static byte[] IntegerContents(int value)
        {
            var bytes = new List<byte>
            {
                (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value
            };

            // A leading 0x00 (or 0xFF) is redundant when the next byte carries the same sign.
            while (bytes.Count > 1 &&
                   ((bytes[0] == 0x00 && (bytes[1] & 0x80) == 0) ||
                    (bytes[0] == 0xFF && (bytes[1] & 0x80) != 0)))
            {
                bytes.RemoveAt(0);
            }
            return bytes.ToArray();
        }

        public static int ReadInteger(BerElement element)
        {
            if (element.Tag != IntegerTag)
            {
                throw new InvalidDataException($"Expected an INTEGER, found tag 0x{element.Tag:X2}.");
            }
            if (element.Length == 0 || element.Length > 5)
            {
                throw new InvalidDataException("INTEGER does not fit 32 bits.");
            }

            // Sign-extend from the first byte.
            long value = (element.Buffer[element.Offset] & 0x80) != 0 ? -1 : 0;
            for (int i = 0; i < element.Length; i++)
            {
                value = (value << 8) | element.Buffer[element.Offset + i];
            }
            return unchecked((int)value);
        }

        /// <summary>
        /// The first two arcs share one subidentifier (40 * first + second); each subidentifier is
        /// written base 128, high bit set on all but its last byte.
        /// </summary>
        public static byte[] ObjectIdentifierContents(uint[] arcs)
        {
            var bytes = new List<byte>();
            AppendSubidentifier(bytes, (ulong)arcs[0] * 40 + arcs[1]);
            for (int i = 2; i < arcs.Length; i++)
            {
                AppendSubidentifier(bytes, arcs[i]);
            }
            return bytes.ToArray();
        }

        private static void AppendSubidentifier(List<byte> bytes, ulong value)
        {
            var groups = new Stack<byte>();
            groups.Push((byte)(value & 0x7F));
            for (value >>= 7; value > 0; value >>= 7)
            {
                groups.Push((byte)(0x80 | (value & 0x7F)));
            }
            bytes.AddRange(groups);
        }

        public static uint[] ReadObjectIdentifier(BerElement element)
        {
            if (element.Tag != ObjectIdentifierTag)
            {
                throw new InvalidDataException($"Expected an OBJECT IDENTIFIER, found tag 0x{element.Tag:X2}.");
            }

            var subidentifiers = new List<ulong>();
            ulong current = 0;
            bool pending = false;
            for (int i = 0; i < element.Length; i++)
            {
                byte b = element.Buffer[element.Offset + i];
                current = (current << 7) | (uint)(b & 0x7F);
                pending = true;
                if ((b & 0x80) == 0)
                {
                    subidentifiers.Add(current);
                    current = 0;
                    pending = false;
                }
            }
            if (pending || subidentifiers.Count == 0)
            {
                throw new InvalidDataException("Malformed OBJECT IDENTIFIER.");
            }

            var arcs = new List<uint>();
            ulong firstTwo = subidentifiers[0];
            if (firstTwo < 40)
            {
                arcs.Add(0);
                arcs.Add((uint)firstTwo);
            }
            else if (firstTwo < 80)
            {
                arcs.Add(1);
                arcs.Add((uint)(firstTwo - 40));
            }
            else
            {
                arcs.Add(2);
                arcs.Add((uint)(firstTwo - 80));
            }
            for (int i = 1; i < subidentifiers.Count; i++)
            {
                arcs.Add((uint)subidentifiers[i]);
            }
            return arcs.ToArray();
        }

        /// <summary>
        /// Builds the data type for a decoded value. Types the program never reads as such
        /// (IpAddress, Counter, Gauge, TimeTicks, Opaque and the rest) are kept as raw contents.
        /// </summary>
        public static ISnmpData ReadData(BerElement element)
        {
            switch (element.Tag)
            {
                case IntegerTag:
                    return new Integer32(ReadInteger(element));
                case OctetStringTag:
                    return new OctetString(element.CopyContents());
                case NullTag:
                    return new Null();
                case ObjectIdentifierTag:
                    return new ObjectIdentifier(ReadObjectIdentifier(element));
                default:
                    return new RawData((SnmpType)element.Tag, element.CopyContents());
            }
        }
    }
}
