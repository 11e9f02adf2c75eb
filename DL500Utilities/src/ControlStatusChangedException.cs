using System;

namespace DL500.Utilities
{
    /// <summary>
    /// Thrown by a control call when the state of the control object on the panel has changed.
    /// </summary>
    public class ControlStatusChangedException : Exception
    {
        public ControlStatusChangedException(ControlState status)
            : base(string.Format("Control state changed to {0}.", status))
        {
            Status = status;
        }

        public ControlState Status { get; private set; }
    }
}
