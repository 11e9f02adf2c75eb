using System;
using System.Collections.Generic;

namespace Ace
{
    /// <summary>
    /// A named message with named, indexed properties. Index 0 is a plain property; indexed
    /// properties run from 1 to <see cref="Count"/>.
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Gets the id of the message and the description of its properties.
        /// </summary>
        MessageInfo Info { get; }

        /// <summary>
        /// Gets the factory that created or decoded the message.
        /// </summary>
        IMessageFactory Factory { get; }

        /// <summary>
        /// Gets or sets the number of indexed entries.
        /// </summary>
        int Count { get; set; }

        /// <summary>
        /// Gets whether no property of the message holds a faulty default.
        /// </summary>
        bool Valid { get; }

        /// <summary>
        /// Gets a property converted to the given type (null: as stored); null when the
        /// property is absent or null.
        /// </summary>
        object GetProperty(string name, int index, Type type);

        /// <summary>
        /// Sets a property; throws <see cref="ArgumentException"/> for a value the wire cannot carry.
        /// </summary>
        void SetProperty(string name, int index, object value);

        /// <summary>
        /// Gets the status of a property.
        /// </summary>
        PropertyStatus GetPropertyStatus(string name, int index);

        /// <summary>
        /// Gets the message as a packet, when the filter accepts the protocol of its factory.
        /// </summary>
        byte[] GetPacket(Predicate<int> protocolFilter);
    }

    /// <summary>
    /// The id of a message and the description of the properties it holds.
    /// </summary>
    public sealed class MessageInfo
    {
        private readonly Message message;

        internal MessageInfo(Message message, string id)
        {
            this.message = message;
            Id = id;
        }

        /// <summary>
        /// Gets the message id, e.g. "device.getDescription".
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the properties the message holds now, by name.
        /// </summary>
        public IDictionary<string, MessagePropertyInfo> Properties
        {
            get { return message.DescribeProperties(); }
        }
    }

    /// <summary>
    /// The description of a property: its attribute "type" is "int", "long", "bool", "text",
    /// "bytes", "ip" or "null".
    /// </summary>
    public sealed class MessagePropertyInfo
    {
        internal MessagePropertyInfo(string type)
        {
            Attributes = new Dictionary<string, string> { { "type", type } };
        }

        /// <summary>
        /// Gets the attributes of the property.
        /// </summary>
        public IDictionary<string, string> Attributes { get; private set; }
    }
}
