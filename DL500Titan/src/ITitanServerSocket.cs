/*
 * COM-visible contract for binding a listening server socket to a port.
 */
using System;
using System.Runtime.InteropServices;

namespace DL500.Titan
{
    [ComVisible(true)]
    public interface ITitanServerSocket
    {
        void Listen(Int32 port, Int32 backLog);
    }
}
