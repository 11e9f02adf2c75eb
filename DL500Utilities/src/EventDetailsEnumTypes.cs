using System;

namespace DL500.Utilities
{
    /// <summary>
    /// Enum types that name the details of siren, fuse and tamper events; a type left null
    /// shows the details as a number.
    /// </summary>
    public class EventDetailsEnumTypes
    {
        public Type SirenType { get; set; }
        public Type FuseType { get; set; }
        public Type TamperType { get; set; }
    }
}
