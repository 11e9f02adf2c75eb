using System;

namespace DL500.CommandControl
{
    /// <summary>
    /// Members shared by all control panel dialogs.
    /// </summary>
    interface ICommandControlGenericDialog
    {
        /// <summary>
        /// Raised when the window closes, whether the user or a call to Close closes it.
        /// </summary>
        event EventHandler WindowClose;

        void Close();

        void DisplayError(string message);

        void DisplayWarning(string message);
    }
}
