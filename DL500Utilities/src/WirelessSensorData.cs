namespace DL500.Utilities
{
    /// <summary>
    /// Signal level of one wireless sensor.
    /// </summary>
    public class WirelessSensorData
    {
        public string Caption { get; set; }

        /// <summary>
        /// Signal strength in dBm; null when the sensor gives no signal.
        /// </summary>
        public int? RSSI { get; set; }
    }
}
