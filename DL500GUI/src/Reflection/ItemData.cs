
/*
 * Pairs a tree item's caption with an index; only the caption is shown when the item is turned
 * into text.
 */
namespace DL500GUI.Reflection
{
    //Class define tree item data
    public struct ItemData
    {
        public string caption;
        public int index;

        public ItemData(string caption, int index)
        {
            this.caption = caption;
            this.index = index;
        }
        public override string ToString()
        {
            return caption;
        }
    }
}
