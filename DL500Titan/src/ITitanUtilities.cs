/*
 * COM-visible helper surface through which a COM client creates sockets, channels, timers and
 * keys, getting most back as plain objects to pass back later, for example to CloseObject.
 */
using System;
using System.Runtime.InteropServices;
using DL500.Api;

namespace DL500.Titan
{
    [ComVisible(true)]
    public interface ITitanUtilities
    {
        void SetCurrentUICultureInCurrentThread(String culture);

        void ThrowNotSupportedException(String message);

        ITitanServerSocket CreateServerSocket(ITitanServerSocketEvents sink, ITitanErrorHandler handler);

        Object KeepPanelAlive(IDL500Api api, Object channel, Int32 period);

        void CloseObject(Object instance);

        Object OpenChannel(Object source, ITitanErrorHandler handler);

        /// <summary>
        /// count picks how many of the leading passwords are used.
        /// </summary>
        Object ConvertPasswordToEncryptionKey(Int32 count, String password1, String password2, String password3, String password4);
    }
}
