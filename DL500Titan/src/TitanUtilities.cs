/*
 * Implements the COM helper interface with ClassInterfaceType.None, so COM clients reach it only
 * through ITitanUtilities. Sockets and channels are wrapped in the Titan types, the keep-alive is
 * a Timer the caller holds and can dispose through CloseObject, and unsupported inputs raise
 * NotSupportedException.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Ace;
using Ace.Communication;
using Ace.Ats;
using DL500.Api;

namespace DL500.Titan
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class TitanUtilities : ITitanUtilities
    {
        public void SetCurrentUICultureInCurrentThread(String cultureName)
        {
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cultureName);
        }

        public void ThrowNotSupportedException(String message)
        {
            throw new NotSupportedException(message);
        }

        public ITitanServerSocket CreateServerSocket(ITitanServerSocketEvents sink, ITitanErrorHandler handler)
        {
            return new TitanServerSocket(sink, handler);
        }

        public Object KeepPanelAlive(IDL500Api api, Object channel, Int32 period)
        {
            // For period 10000 the first Discover runs after 5000 ms, then every 10000 ms, each
            // passing 5000 as its second argument.
            TimerCallback callback =
                delegate(Object state)
                {
                    api.Discover(channel, period / 2, 0);
                };

            // The Timer is not stored here, so the caller must keep a reference for it to keep
            // firing.
            return new Timer(callback, null, period / 2, period);
        }

        public void CloseObject(Object instance)
        {
            // Objects that are not IDisposable, including null, are ignored.
            IDisposable disposable = instance as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        public Object OpenChannel(Object source, ITitanErrorHandler handler)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // A raw Socket, such as one from the server socket's Accept event, gets a TCP channel;
            // anything else is offered to the ATS library to wrap.
            Socket socket = source as Socket;
            if (socket != null)
            {
                return new TitanChannelWrapper(new TcpCommunicationChannel(socket), handler);
            }

            AtsCommunicationChannel atsChannel = AtsCommunicationChannel.TryWrapChannel(source);
            if (atsChannel != null)
            {
                return new TitanChannelWrapper(atsChannel, handler);
            }

            throw new NotSupportedException();
        }

        public Object ConvertPasswordToEncryptionKey(Int32 count, String password1, String password2, String password3, String password4)
        {
            // Only counts 2 to 4 are handled; null passwords become empty strings, so count 3 with
            // password3 null passes two passwords plus an empty one.
            switch (count)
            {
                case 2:
                    return AtsAdvancedPanel.MakeEncryptionKey(new [] { password1 ?? String.Empty, password2 ?? String.Empty });
                case 3:
                    return AtsAdvancedPanel.MakeEncryptionKey(new [] { password1 ?? String.Empty, password2 ?? String.Empty, password3 ?? String.Empty });
                case 4:
                    return AtsAdvancedPanel.MakeEncryptionKey(new [] { password1 ?? String.Empty, password2 ?? String.Empty, password3 ?? String.Empty, password4 ?? String.Empty });
            }

            throw new NotSupportedException();
        }
    }
}
