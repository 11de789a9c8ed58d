// Stand-in for the Lextm.SharpSnmpLib library, written from this program's calls.
// Covers: ObjectIdentifier (uint[] constructor, value equality with Equals and ==, dotted
// ToString) and Variable (Id, Data; a request variable carries NULL).
using System;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// OBJECT IDENTIFIER: a sequence of arcs such as 1.3.6.1.2.1.1.5.0.
    /// </summary>
    public sealed class ObjectIdentifier : ISnmpData, IEquatable<ObjectIdentifier>
    {
        private readonly uint[] arcs;

        /// <summary>
        /// Needs at least two arcs, as BER packs the first two together.
        /// </summary>
        public ObjectIdentifier(uint[] id)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            if (id.Length < 2)
            {
                throw new ArgumentException("An object identifier has at least two arcs.", nameof(id));
            }
            arcs = (uint[])id.Clone();
        }

        public SnmpType TypeCode => SnmpType.ObjectIdentifier;

        public byte[] ToBytes() => Ber.Encode(Ber.ObjectIdentifierTag, Ber.ObjectIdentifierContents(arcs));

        public override string ToString() => string.Join(".", arcs);

        public bool Equals(ObjectIdentifier other) => other is not null && arcs.SequenceEqual(other.arcs);

        public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);

        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (var arc in arcs)
            {
                hash.Add(arc);
            }
            return hash.ToHashCode();
        }

        public static bool operator ==(ObjectIdentifier left, ObjectIdentifier right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(ObjectIdentifier left, ObjectIdentifier right) => !(left == right);
    }

    /// <summary>
    /// A variable binding: an object identifier and its value.
    /// </summary>
    public sealed class Variable
    {
        /// <summary>
        /// A variable to request; its value is NULL.
        /// </summary>
        public Variable(ObjectIdentifier id) : this(id, new Null())
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }

        internal byte[] ToBytes() => Ber.EncodeConstructed(Ber.SequenceTag, new[] { Id.ToBytes(), Data.ToBytes() });

        public override string ToString() => $"{Id}: {Data}";
    }
}
