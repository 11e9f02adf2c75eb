using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Ace.Communication
{
    /// <summary>
    /// A channel over a <see cref="Stream"/>. Reading starts when the first listener is added;
    /// the end of the stream or a read error is forwarded to the listeners as an
    /// <see cref="IOException"/>.
    /// </summary>
    public class AtsCommunicationChannel : AbstractCommunicationChannel
    {
        private readonly Stream stream;
        private readonly object sync = new object();
        private Thread reader;

        protected AtsCommunicationChannel(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            this.stream = stream;
        }

        /// <summary>
        /// Wraps a <see cref="Stream"/>; gives null for any other source.
        /// </summary>
        public static AtsCommunicationChannel TryWrapChannel(object source)
        {
            Stream stream = source as Stream;
            return stream != null ? new AtsCommunicationChannel(stream) : null;
        }

        public override void AddListener(ICommunicationChannelListener listener)
        {
            base.AddListener(listener);
            lock (sync)
            {
                if (reader == null)
                {
                    reader = new Thread(Read) { IsBackground = true, Name = "Ace channel reader" };
                    reader.Start();
                }
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // One frame is written whole before another thread may write.
            lock (sync)
            {
                stream.Write(buffer, offset, count);
                stream.Flush();
            }
        }

        protected override void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
                stream.Dispose();
            base.Dispose(explicitDispose);
        }

        private void Read()
        {
            byte[] buffer = new byte[4096];
            Exception failure;
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    DataReceived(buffer, 0, count);
                failure = new IOException(Resources.TheConnectionIsClosed);
            }
            catch (Exception exception)
            {
                failure = exception as IOException ?? new IOException(exception.Message, exception);
            }
            ForwardException(failure);
        }
    }

    /// <summary>
    /// A channel over a connected TCP socket, which it owns.
    /// </summary>
    public class TcpCommunicationChannel : AtsCommunicationChannel
    {
        public TcpCommunicationChannel(Socket socket)
            : base(OpenStream(socket))
        {
        }

        private static Stream OpenStream(Socket socket)
        {
            if (socket == null)
                throw new ArgumentNullException("socket");
            // Frames are small and each one is awaited, so they are sent at once.
            socket.NoDelay = true;
            return new NetworkStream(socket, true);
        }
    }
}
