using System;

namespace DL500.Utilities
{
    /// <summary>
    /// Saved position and width of one status grid column; kept per device type in
    /// columnsOrder.bin, so it must stay serializable.
    /// </summary>
    [Serializable]
    public class ColumnOrder
    {
        public string Name { get; set; }
        public int DisplayIndex { get; set; }
        public int Width { get; set; }
    }
}
