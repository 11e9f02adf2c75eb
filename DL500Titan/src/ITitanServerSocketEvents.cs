/*
 * COM-visible sink through which a server socket hands over an accepted connection.
 */
using System;
using System.Runtime.InteropServices;

namespace DL500.Titan
{
    [ComVisible(true)]
    public interface ITitanServerSocketEvents
    {
        void Accept(ITitanServerSocket sender, Object socket);
    }
}
