/*
 * Flag values for panel actions that combine by bitwise OR; Programming and CommandAndControl are
 * preset combinations sharing the Upload bit.
 */
using System;

namespace DL500.Panel.Connection
{
    /// <summary>
    ///     Enumerates actions performed with the panel.</summary>
    [Flags]
    enum UserAction
    {
        Upload = 1,
        Download = 2,
        LogRead = 4,
        Control = 8,
        Diagnostics = 16,
        Monitor = 32,
        Programming = Upload | Download,
        CommandAndControl = Upload | Control
    }
}
