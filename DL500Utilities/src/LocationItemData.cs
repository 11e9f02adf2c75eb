namespace DL500.Utilities
{
    /// <summary>
    /// One entry of a check list (a location or a user group).
    /// </summary>
    public class LocationItemData
    {
        public LocationItemData(int id, int index, string caption)
        {
            Id = id;
            Index = index;
            Caption = caption;
        }

        public int Id { get; private set; }
        public int Index { get; private set; }
        public string Caption { get; private set; }

        public override string ToString()
        {
            return Caption;
        }
    }
}
