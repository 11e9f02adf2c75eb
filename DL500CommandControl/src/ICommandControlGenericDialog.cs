using System;

namespace DL500.CommandControl
{
    /// <summary>
    /// Members shared by all control panel dialogs.
    /// </summary>
    interface ICommandControlGenericDialog
    {
        /// <summary>
        /// Raised when the user closes the window, as opposed to a call to Close.
        /// </summary>
        event EventHandler WindowClose;

        void Close();

        void DisplayError(string message);

        void DisplayWarning(string message);
    }
}
