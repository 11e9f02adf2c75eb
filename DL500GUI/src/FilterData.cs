namespace DL500GUI
{
    /// <summary>
    /// One condition filter as CndFilterVal reads it: the source class and the object number of
    /// each of its COUNT condition slots.
    /// </summary>
    class FilterData
    {
        public const int COUNT = 4;

        public int PanelId { get; set; }
        public int FilterId { get; set; }
        public byte[] Source { get; set; }
        public ushort[] Device { get; set; }
    }
}
