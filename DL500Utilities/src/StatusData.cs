using System;

namespace DL500.Utilities
{
    /// <summary>
    /// One status flag of a device type: a grid column or a LED.
    /// </summary>
    [Serializable]
    public class StatusData
    {
        /// <summary>
        /// Flag key as the panel reports it.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Default { get; set; }
        public bool Show { get; set; }
    }
}
