/*
 * Carries the number of progress units a task has just completed.
 */
using System;

namespace DL500.Panel.Connection.Common
{
    internal class ProgressEventArgs : EventArgs
    {
        internal readonly int Step;

        internal ProgressEventArgs(int step)
        {
            Step = step;
        }
    }
}
