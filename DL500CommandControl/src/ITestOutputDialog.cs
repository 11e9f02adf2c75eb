/*
 * Defines a dialog initialized with short-to-string pairs that raises Activate and Deactivate,
 * each carrying a short.
 */
using System;
using System.Collections.Generic;
using DL500.Utilities;

namespace DL500.CommandControl
{
    interface ITestOutputDialog : ICommandControlGenericDialog
    {
        event Action<short> Activate;

        event Action<short> Deactivate;

        void Initialize(ICollection<KeyValuePair<short, string>> outputs);
    }
}
