using System;

namespace DL500.Utilities
{
    /// <summary>
    /// A location of devices: the device indexes Min..Max and, for DGPs, a second range
    /// Min2..Max2.
    /// </summary>
    [Serializable]
    public class LocationData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public int Min2 { get; set; }
        public int Max2 { get; set; }
    }
}
