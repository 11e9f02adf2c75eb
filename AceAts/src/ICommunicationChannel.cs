using System;

namespace Ace
{
    /// <summary>
    /// A byte stream to a panel. Received data and errors go to every listener.
    /// </summary>
    public interface ICommunicationChannel
    {
        void AddListener(ICommunicationChannelListener listener);

        void RemoveListener(ICommunicationChannelListener listener);

        void Write(byte[] buffer, int offset, int count);
    }

    /// <summary>
    /// Gets the data and the errors of a channel. The buffer is only valid during the call.
    /// </summary>
    public interface ICommunicationChannelListener
    {
        void OnData(object sender, CommunicationChannelDataReceivedEventArgs e);

        /// <summary>
        /// The channel failed or was closed; it delivers nothing more.
        /// </summary>
        void OnError(object sender, UnhandledExceptionEventArgs e);
    }

    public class CommunicationChannelDataReceivedEventArgs : EventArgs
    {
        public CommunicationChannelDataReceivedEventArgs(byte[] buffer, int offset, int count)
        {
            Buffer = buffer;
            Offset = offset;
            Count = count;
        }

        public byte[] Buffer { get; private set; }

        public int Offset { get; private set; }

        public int Count { get; private set; }
    }
}
