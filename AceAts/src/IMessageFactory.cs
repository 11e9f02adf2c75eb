using System;
using System.Text;

namespace Ace
{
    /// <summary>
    /// Creates messages by name and holds the settings the messages are built with.
    /// </summary>
    public interface IMessageFactory
    {
        /// <summary>
        /// Gets the driver of the protocol the factory speaks.
        /// </summary>
        MessageDriver Driver { get; }

        /// <summary>
        /// Gets or sets the encoding of text properties.
        /// </summary>
        Encoding Encoding { get; set; }

        /// <summary>
        /// Creates an empty message with the given id.
        /// </summary>
        IMessage CreateMessage(string id);

        /// <summary>
        /// Gets a setting: "model", "protocol", "panelNorm" or "maximum-area-index".
        /// </summary>
        object GetProperty(string name, int index, Type type);

        /// <summary>
        /// Sets a setting: "model", "protocol" or "panelNorm"; throws when the value is not accepted.
        /// </summary>
        void SetProperty(string name, int index, object value);
    }

    /// <summary>
    /// The protocol a factory speaks.
    /// </summary>
    public sealed class MessageDriver
    {
        internal MessageDriver(int protocolType)
        {
            ProtocolType = protocolType;
        }

        /// <summary>
        /// Gets the protocol type, four ASCII letters, e.g. 0x41545335 ("ATS5").
        /// </summary>
        public int ProtocolType { get; private set; }
    }
}
