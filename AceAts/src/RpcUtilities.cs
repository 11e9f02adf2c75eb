using System;
using System.Collections.Generic;
using System.Text;
using Ace.Ats;

namespace Ace.Utilities
{
    /// <summary>
    /// Turns messages into packets (the BODY of a request frame) and reply lines into messages.
    /// </summary>
    internal static class RpcUtilities
    {
        /// <summary>
        /// Gets whether the protocol is the one of the panel.
        /// </summary>
        internal static bool IsProtocolValid(int protocolType)
        {
            return protocolType == Protocols.Ats5;
        }

        /// <summary>
        /// Reads a packet into messages; a packet holds one message.
        /// </summary>
        internal static void Split(IMessageFactory factory, byte[] packet, List<IMessage> messages)
        {
            messages.Add(WireCodec.DecodeMessage(factory, Encoding.UTF8.GetString(packet)));
        }

        internal static byte[] GetSendPackets(IMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            return message.GetPacket(null);
        }

        /// <summary>
        /// Reads a reply line: a reply gives its message, a fault an <see cref="AtsFaultException"/>
        /// (thrown when <paramref name="throwFault"/> is set, else null is returned).
        /// </summary>
        internal static IMessage AnalyseResult(IMessageFactory factory, byte[] data, bool throwFault)
        {
            Frame frame = Frame.Parse(Encoding.UTF8.GetString(data));
            if (frame.Kind == 'F')
            {
                if (throwFault)
                    throw WireCodec.DecodeFault(frame.Body);
                return null;
            }
            return WireCodec.DecodeMessage(factory, frame.Body);
        }
    }
}
