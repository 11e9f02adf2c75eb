using System;

namespace Ace.Ats
{
    /// <summary>
    /// A fault: the reply of the panel or a sub-device that refused a request, with its code
    /// (0 when the fault is not from the wire).
    /// </summary>
    public class AtsFaultException : Exception
    {
        public AtsFaultException(string message)
            : base(message)
        {
        }

        public AtsFaultException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public AtsFaultException(string message, int code)
            : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    /// <summary>
    /// The fault codes of the wire format.
    /// </summary>
    public enum AtsFaultCode
    {
        NoAccess = 2,
        NoObject = 3,
        InvalidData = 4,
        DeviceOffline = 21,
        Busy = 23,
        WrongAreas = 27,
        BusyAreas = 28,
        WrongPrivileges = 29
    }
}
