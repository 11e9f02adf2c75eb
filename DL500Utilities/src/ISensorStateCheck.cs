/*
 * Returns WirelessSensorData for one dgpIndex as a dictionary keyed by int.
 */
using System.Collections.Generic;
using DL500.Api;

namespace DL500.Utilities
{
    public interface ISensorStateCheck : IPanelControl
    {
        IDictionary<int,WirelessSensorData> ReadSensorsState(int dgpIndex);
    }
}
