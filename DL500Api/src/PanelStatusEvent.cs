namespace DL500.Api
{
    /// <summary>Represents live panel event.</summary>
    public struct PanelStatusEvent
    {
        public readonly int Category;
        public readonly int DeviceType;
        public readonly int DeviceIndex;
        public readonly int EventType;
        /// <summary>
        /// Readonly only fixes the reference; elements of this array can still be changed.
        /// </summary>
        public readonly bool[] Areas;

        /// <summary>Initialize panel event.</summary>
        /// <param name="category">Event category.</param>
        /// <param name="deviceType">Device type.</param>
        /// <param name="deviceIndex">Device index.</param>
        /// <param name="eventType">Event type.</param>
        /// <param name="areas">Event areas.</param>
        public PanelStatusEvent(int category, int deviceType, int deviceIndex, int eventType, bool[] areas)
        {
            Category = category;
            DeviceType = deviceType;
            DeviceIndex = deviceIndex;
            EventType = eventType;
            // The array is copied so later changes to the caller's array cannot alter this event;
            // a null areas throws here.
            Areas = (bool[])areas.Clone();
        }
    }
}
