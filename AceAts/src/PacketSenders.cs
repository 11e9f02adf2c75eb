using System;
using System.Globalization;
using Ace.Utilities;

namespace Ace.Ats
{
    /// <summary>
    /// Sends request packets of one target through a panel.
    /// </summary>
    internal interface IPacketsSender
    {
        /// <summary>
        /// Sends a packet under a new sequence number, which it gives; the reply frame, or the
        /// failure of the link, is handed to <paramref name="reply"/>.
        /// </summary>
        int Send(byte[] packet, Action<Frame, Exception> reply);

        /// <summary>
        /// Sends the packet again while its reply is awaited.
        /// </summary>
        void Resend(int sequence, byte[] packet);

        /// <summary>
        /// Stops awaiting the reply.
        /// </summary>
        void Cancel(int sequence);
    }

    /// <summary>
    /// Sends to a sub-device of the panel (target "dgp:N" or "ras:N").
    /// </summary>
    internal class PacketSenderShell : IPacketsSender
    {
        private readonly InternalAdvancedPanel panel;
        private readonly string target;

        internal PacketSenderShell(InternalAdvancedPanel panel, AtsLanDeviceType type, int address)
            : this(panel, type.ToString().ToLowerInvariant() + ":" + address.ToString(CultureInfo.InvariantCulture))
        {
        }

        protected PacketSenderShell(InternalAdvancedPanel panel, string target)
        {
            this.panel = panel;
            this.target = target;
        }

        public int Send(byte[] packet, Action<Frame, Exception> reply)
        {
            return panel.Send(target, packet, reply);
        }

        public void Resend(int sequence, byte[] packet)
        {
            panel.Resend(sequence, target, packet);
        }

        public void Cancel(int sequence)
        {
            panel.Cancel(sequence);
        }
    }

    /// <summary>
    /// Sends to the panel itself (target "0").
    /// </summary>
    internal sealed class PacketSenderAdvanced : PacketSenderShell
    {
        internal PacketSenderAdvanced(InternalAdvancedPanel panel)
            : base(panel, "0")
        {
        }
    }

    /// <summary>
    /// Keeps a message template (<see cref="AtsAdvancedPanel.CreateMessageBuilder"/>).
    /// </summary>
    internal sealed class AtsAdvancedMessageBuilder : IMessageBuilder
    {
        private readonly IMessageFactory factory;
        private readonly byte[] packet;

        internal AtsAdvancedMessageBuilder(IMessageFactory factory, byte[] packet)
        {
            this.factory = factory;
            this.packet = packet;
        }
    }
}
