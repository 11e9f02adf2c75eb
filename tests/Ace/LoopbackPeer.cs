using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DL500.Tests.Ace
{
    /// <summary>
    /// A connected pair of loopback sockets: <see cref="Client"/> goes to the code under test,
    /// the test plays the panel on the other end, line by line (reads give up after 5 s).
    /// </summary>
    internal sealed class LoopbackPeer : IDisposable
    {
        private readonly Socket peer;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        internal LoopbackPeer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Client.Connect((IPEndPoint)listener.LocalEndpoint);
                peer = listener.AcceptSocket();
            }
            finally
            {
                listener.Stop();
            }
            peer.ReceiveTimeout = 5000;
            var stream = new NetworkStream(peer, false);
            reader = new StreamReader(stream, new UTF8Encoding(false));
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        }

        internal Socket Client { get; private set; }

        internal string ReadLine()
        {
            return reader.ReadLine();
        }

        internal void WriteLine(string line)
        {
            writer.WriteLine(line);
        }

        /// <summary>
        /// The sequence number of a request line.
        /// </summary>
        internal static string Sequence(string line)
        {
            return line.Split(' ')[1];
        }

        internal void Drop()
        {
            peer.Close();
        }

        public void Dispose()
        {
            peer.Close();
            Client.Close();
        }
    }
}
