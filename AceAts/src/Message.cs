/*
 * Holds a wire message as an ordered list of name-and-index entries, with a string-keyed lookup
 * alongside. Encoding keeps insertion order while lookups stay direct. Values are normalized on
 * entry to the few types WireCodec can write. Decoded text stays as raw bytes until read, when the
 * factory's encoding turns it into a string and ConvertValue into the requested type. Whether the
 * message was created or decoded decides what GetPropertyStatus reports.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ace.Utilities;

namespace Ace
{
    /// <summary>
    /// A message of the wire format. Messages are created by name (<see cref="IMessageFactory.CreateMessage"/>)
    /// and accept any property set on them, or decoded from a line (<see cref="WireCodec.DecodeMessage"/>).
    /// </summary>
    public sealed class Message : IMessage
    {
        private readonly IMessageFactory factory;
        private readonly MessageInfo info;
        /// <summary>
        /// Messages built by WireCodec.DecodeMessage pass true; only they report per-entry status.
        /// </summary>
        private readonly bool decoded;
        /// <summary>
        /// Entries in the order first added; WireCodec writes them in this order.
        /// </summary>
        private readonly List<Entry> entries = new List<Entry>();
        /// <summary>
        /// Keyed by "name#index", for example "Zone#2". Put is the only method here that adds
        /// entries, and it adds to both collections together.
        /// </summary>
        private readonly Dictionary<string, Entry> index = new Dictionary<string, Entry>();
        private int? count;

        internal Message(IMessageFactory factory, string id, bool decoded)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");
            // The id is the first token of a line, so it can hold no blank or control character.
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(new[] { ' ', '\t', '\r', '\n' }) >= 0)
                throw new ArgumentException(Resources.TheValueIsNotSupported, "id");
            this.factory = factory;
            this.decoded = decoded;
            info = new MessageInfo(this, id);
        }

        public MessageInfo Info
        {
            get { return info; }
        }

        public IMessageFactory Factory
        {
            get { return factory; }
        }

        /// <summary>
        /// Gets the count that was set (or decoded), else the highest index of a property.
        /// </summary>
        public int Count
        {
            get
            {
                if (count.HasValue)
                    return count.Value;
                // For example, entries at indexes 0, 1 and 4 with no count set give 4; no entries
                // give 0.
                int max = 0;
                foreach (Entry entry in entries)
                    max = Math.Max(max, entry.Index);
                return max;
            }
            set
            {
                // Zero is allowed; a negative decoded @count makes the decode fail with this
                // exception.
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value", value, Resources.TheValueIsOutOfRange);
                count = value;
            }
        }

        public bool Valid
        {
            // False as soon as any entry is marked as a faulty default.
            get { return !entries.Exists(entry => entry.FaultDefault); }
        }

        internal bool HasCount
        {
            get { return count.HasValue; }
        }

        internal IEnumerable<Entry> Entries
        {
            get { return entries; }
        }

        public object GetProperty(string name, int index, Type type)
        {
            Entry entry = Find(name, index);
            // An absent property reads as null, not as an error.
            if (entry == null)
                return null;
            object value = entry.Value;
            // Decoded text is kept as bytes and read with the factory's current encoding.
            EncodedText text = value as EncodedText;
            if (text != null)
                value = factory.Encoding.GetString(text.Bytes);
            // For example, a decoded "s:42" read as int becomes "42" and then 42, and a stored int
            // read as long becomes a long.
            return ConvertValue(value, type);
        }

        public void SetProperty(string name, int index, object value)
        {
            // Normalize rejects unsupported value types before Put checks the name and index.
            Put(name, index, Normalize(value));
        }

        /// <summary>
        /// Marks a property as holding a faulty default (<c>!name#index</c> on the wire).
        /// </summary>
        public void SetFaultDefault(string name, int index)
        {
            // An absent entry is created with a null value, so it is written as "n:" followed by
            // the ! marker. Decoding "!a#0" before "a#0=i:1" keeps the mark, because Put only
            // replaces the value.
            Entry entry = Find(name, index) ?? Put(name, index, null);
            entry.FaultDefault = true;
        }

        public PropertyStatus GetPropertyStatus(string name, int index)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            // A created message accepts every property.
            if (!decoded)
                return PropertyStatus.AvailableIn;
            Entry entry = Find(name, index);
            if (entry == null)
                return PropertyStatus.Unsupported;
            if (entry.FaultDefault)
                return PropertyStatus.FaultDefault;
            // A null value that is not a faulty default reads as Disabled.
            return entry.Value == null ? PropertyStatus.Disabled : PropertyStatus.Enabled;
        }

        public byte[] GetPacket(Predicate<int> protocolFilter)
        {
            // A null filter accepts any protocol.
            if (protocolFilter != null && !protocolFilter(factory.Driver.ProtocolType))
                throw new NotSupportedException(Resources.TheValueIsNotSupported);
            return Encoding.UTF8.GetBytes(WireCodec.EncodeMessage(this));
        }

        /// <summary>
        /// Gives the message in the wire format (the BODY of a frame).
        /// </summary>
        public override string ToString()
        {
            return WireCodec.EncodeMessage(this);
        }

        internal Entry Put(string name, int index, object value)
        {
            // The name is followed by '#' and '=' on the wire and a token starting with '@' or
            // '!' is a marker, so such names cannot be carried.
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '=', '\t', '\r', '\n' }) >= 0 || name[0] == '@' || name[0] == '!')
                throw new ArgumentException(Resources.TheValueIsNotSupported, "name");
            // Decoding "a#-1=i:0" fails here with ArgumentOutOfRangeException.
            if (index < 0)
                throw new ArgumentOutOfRangeException("index", index, Resources.TheValueIsOutOfRange);
            Entry entry = Find(name, index);
            if (entry == null)
            {
                entry = new Entry(name, index);
                entries.Add(entry);
                this.index.Add(Key(name, index), entry);
            }
            // A repeated name and index replaces the value; the entry keeps its place and its
            // fault mark.
            entry.Value = value;
            return entry;
        }

        internal IDictionary<string, MessagePropertyInfo> DescribeProperties()
        {
            Dictionary<string, MessagePropertyInfo> properties = new Dictionary<string, MessagePropertyInfo>();
            foreach (Entry entry in entries)
            {
                // Only the first entry of a name sets its type: "Zone#0" as int and "Zone#1" as
                // text describe Zone as int.
                if (!properties.ContainsKey(entry.Name))
                    properties.Add(entry.Name, new MessagePropertyInfo(TypeName(entry.Value)));
            }
            return properties;
        }

        internal static object ConvertValue(object value, Type type)
        {
            // A null type returns the stored value unconverted.
            if (value == null || type == null)
                return value;
            // Nullable targets convert to their underlying type; int? is handled as int.
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
                return value;
            string text = value as string;
            // Text can be read as an IP address; IPAddress.Parse throws FormatException for text
            // it cannot parse.
            if (target == typeof(IPAddress) && text != null)
                return IPAddress.Parse(text);
            // For example, true read as int gives 1, and a long too large for int throws
            // OverflowException.
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            throw new InvalidCastException(Resources.TheValueIsNotSupported);
        }

        private Entry Find(string name, int index)
        {
            Entry entry;
            // A null name finds nothing instead of throwing.
            return name != null && this.index.TryGetValue(Key(name, index), out entry) ? entry : null;
        }

        private static string Key(string name, int index)
        {
            // Uses the invariant culture, so the key matches the decimal digits written on the
            // wire.
            return name + "#" + index.ToString(CultureInfo.InvariantCulture);
        }

        private static object Normalize(object value)
        {
            if (value == null || value is int || value is long || value is bool || value is string || value is byte[])
                return value;
            // Small integers widen to int and uint to long, so the wire carries only i and l
            // numbers. For example, (byte)7 is stored as int 7 and 4000000000u as a long.
            if (value is short || value is ushort || value is byte || value is sbyte)
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            if (value is uint)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            IPAddress address = value as IPAddress;
            // Only IPv4 passes, matching the a: value. IPv6 and types such as double or ulong are
            // rejected.
            if (address != null && address.AddressFamily == AddressFamily.InterNetwork)
                return address;
            throw new ArgumentException(Resources.TheValueIsNotSupported, "value");
        }

        private static string TypeName(object value)
        {
            // These names are what DescribeProperties reports; both EncodedText and string give
            // "text".
            if (value == null)
                return "null";
            if (value is int)
                return "int";
            if (value is long)
                return "long";
            if (value is bool)
                return "bool";
            if (value is byte[])
                return "bytes";
            if (value is IPAddress)
                return "ip";
            return "text";
        }

        internal sealed class Entry
        {
            internal Entry(string name, int index)
            {
                Name = name;
                Index = index;
            }

            internal string Name { get; private set; }

            internal int Index { get; private set; }

            internal object Value { get; set; }

            internal bool FaultDefault { get; set; }
        }

        /// <summary>
        /// Text as it came over the wire, in the encoding of the sender's factory.
        /// </summary>
        internal sealed class EncodedText
        {
            internal EncodedText(byte[] bytes)
            {
                Bytes = bytes;
            }

            internal byte[] Bytes { get; private set; }
        }
    }
}
