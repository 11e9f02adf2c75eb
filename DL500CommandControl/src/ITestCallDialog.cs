/*
 * Extends the generic dialog with one call showing an active flag and a TestCallState.
 */
using DL500.Utilities;

namespace DL500.CommandControl
{
    interface ITestCallDialog : ICommandControlGenericDialog
    {
        void DisplayState(bool active, TestCallState state);
    }
}
