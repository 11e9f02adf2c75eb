/*
 * Defines a view that raises RefreshClick and receives wireless sensor statuses keyed by integer.
 */
using System;
using System.Collections.Generic;
using DL500.Utilities;

namespace DL500.CommandControl
{
    interface ISensorStatusView
    {
        event EventHandler RefreshClick;

        void RefreshStatus(IDictionary<int, WirelessSensorData> statuses);
    }
}
