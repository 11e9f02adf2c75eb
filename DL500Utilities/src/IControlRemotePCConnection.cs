/*
 * Starts and stops a PC connection chosen by short id, and each call returns bool.
 */
using DL500.Api;

namespace DL500.Utilities {
    public interface IControlRemotePCConnection : IControlGeneric, IPanelControl {
        bool  StartPCConnection(short connectionId);

        bool StopPCConnection(short connectionId);
    }
}
