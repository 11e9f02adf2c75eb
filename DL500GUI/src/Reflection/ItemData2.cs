
/*
 * The text form has three shapes: the caption alone when onlyName is set, the bracketed
 * ExtraCaption between index and caption when that is set, and otherwise "index. caption".
 */
namespace DL500GUI.Reflection
{
    public class ItemData2
    {
        public bool onlyName;
        public string caption;
        public int index;
        public string ExtraCaption;

        public ItemData2(string caption, int index)
        {
            this.caption = caption;
            this.index = index;
            ExtraCaption = null;
            onlyName = false;
        }
        public override string ToString()
        {
            if (onlyName)
                return caption;

            // Index 2 with ExtraCaption "A" and caption "Zone" gives "2. [ A ] - Zone".
            if (ExtraCaption != null)
                return string.Format("{0}. [ {1} ] - {2}",index, ExtraCaption, caption);
            else
                return string.Format("{0}. {1}", index, caption);
        }
    }
}
