/*
 * Listens on an IPv4 TCP port on all interfaces and gives the sink only the first accepted
 * connection. Listen binds, listens and starts an asynchronous accept loop in which each
 * completion queues the next accept. While the first-connection flag stays set, later connections
 * are shut down and closed. Failures reach the optional handler as an HRESULT and message, and
 * disposal closes the listener, ending the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace DL500.Titan
{
    internal sealed class TitanServerSocket : IDisposable, ITitanServerSocket
    {
        readonly ITitanServerSocketEvents sink;

        readonly ITitanErrorHandler handler;

        readonly Socket socket =
            new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        /// <summary>
        /// Guards Dispose so the socket is closed only once.
        /// </summary>
        Boolean disposed;

        /// <summary>
        /// Set by the first accepted connection; cleared only on disposal or when an accept ends
        /// with ObjectDisposedException.
        /// </summary>
        Boolean isAlreadyConnected;

        internal TitanServerSocket(ITitanServerSocketEvents sink, ITitanErrorHandler handler)
        {
            if (sink == null)
            {
                throw new ArgumentNullException("sink");
            }

            this.sink = sink;
            this.handler = handler;
        }

        ~TitanServerSocket()
        {
            Dispose(false);
        }

        public void Listen(int port, int backLog)
        {
            socket.Bind(new IPEndPoint(IPAddress.Any, port));
            socket.Listen(backLog);

            BeginAccept();
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        static void AcceptCallback(IAsyncResult ar)
        {
            TitanServerSocket listener = (TitanServerSocket)ar.AsyncState;
            listener.EndAccept(ar);
        }

        void BeginAccept()
        {
            // A null accept socket lets the framework create one, and a receive size of 0 reads no
            // initial data.
            socket.BeginAccept(null, 0, AcceptCallback, this);
        }

        void EndAccept(IAsyncResult ar)
        {
            Socket newSocket = null;
            try
            {
                newSocket = socket.EndAccept(ar);
                if (!isAlreadyConnected)
                {
                    isAlreadyConnected = true;
                    if (newSocket != null)
                    {
                        sink.Accept(this, newSocket);
                    }
                }
                else
                {
                    newSocket.Shutdown(SocketShutdown.Both);
                    newSocket.Close();
                }
            }
            catch (ObjectDisposedException)
            {
                // Closing the listener ends the pending accept this way; newSocket stays null, so
                // no new accept is queued.
                isAlreadyConnected = false;
            }
            catch (Exception exception)
            {
                ForwardException(exception);
            }

            // If EndAccept failed, newSocket is null and the loop stops; an exception thrown
            // later, such as by the sink, still re-arms it.
            if (newSocket != null)
            {
                try
                {
                    BeginAccept();
                }
                catch (ObjectDisposedException)
                {
                    // The listener was closed during the accept callback, so the loop ends here.
                }
            }
        }

        void ForwardException(Exception exception)
        {
            if (handler != null)
            {
                handler.OnError(this, Marshal.GetHRForException(exception), exception.Message);
            }
        }

        void Dispose(bool explicitDispose)
        {
            if (!disposed)
            {
                disposed = true;
                socket.Close();
                isAlreadyConnected = false;
            }
        }
    }
}
