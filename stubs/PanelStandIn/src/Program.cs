// Stands in for the control panel (a device): a console program that listens on (or, as a
// panel that calls in, dials) a loopback address and answers the project's requests there.
//   mono PanelStandIn.exe --listen 127.0.0.1:PORT --state FILE [--pin PIN]
//   mono PanelStandIn.exe --dial 127.0.0.1:PORT --state FILE [--pin PIN]
// With port 0 it listens on a free port. It prints "listening ADDRESS:PORT" (or "dialled ...")
// once it is ready, and runs until it is stopped (after a dialled link ends, it exits).
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ace.Communication;

namespace PanelStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string listen = null, dial = null, file = null, pin = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--listen": listen = args[i + 1]; break;
                    case "--dial": dial = args[i + 1]; break;
                    case "--state": file = args[i + 1]; break;
                    case "--pin": pin = args[i + 1]; break;
                    default: return Usage();
                }
            }
            IPEndPoint endPoint = Parse(listen ?? dial);
            if (file == null || (listen == null) == (dial == null) || args.Length % 2 != 0 || endPoint == null)
                return Usage();

            PanelState state = PanelState.Load(file);
            if (pin != null)
                state.Pin = pin;
            state.Save();
            Definitions definitions = Definitions.Load(state.Model, state.Firmware);

            if (dial != null)
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(endPoint);
                Console.WriteLine("dialled " + endPoint);
                Serve(state, definitions, socket);
                return 0;
            }
            var listener = new TcpListener(endPoint);
            listener.Start();
            Console.WriteLine("listening " + listener.LocalEndpoint);
            // One link at a time, as the panel has one PC port.
            while (true)
                Serve(state, definitions, listener.AcceptSocket());
        }

        private static void Serve(PanelState state, Definitions definitions, Socket socket)
        {
            using (var closed = new ManualResetEvent(false))
            using (var channel = new TcpCommunicationChannel(socket))
            {
                new Responder(state, definitions, channel, error => closed.Set()).Start();
                closed.WaitOne();
            }
        }

        /// <summary>
        /// A loopback address and port, else null.
        /// </summary>
        private static IPEndPoint Parse(string text)
        {
            int colon = text == null ? -1 : text.LastIndexOf(':');
            IPAddress address;
            int port;
            if (colon < 0 || !IPAddress.TryParse(text.Substring(0, colon), out address) || !IPAddress.IsLoopback(address)
                || !int.TryParse(text.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > 65535)
                return null;
            return new IPEndPoint(address, port);
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: PanelStandIn (--listen | --dial) 127.0.0.1:PORT --state FILE [--pin PIN]");
            return 2;
        }
    }
}
