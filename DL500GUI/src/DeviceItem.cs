/*
 * A list entry that pairs a device index with the caption it shows, since ToString returns that
 * caption.
 */
namespace DL500GUI
{
    internal struct DeviceItem
    {
        private int deviceIndex;
        private string caption;
        internal DeviceItem(int index, string caption)
        {
            this.deviceIndex = index;
            this.caption = caption;
        }

        public int DeviceIndex
        {
            get
            {
                return this.deviceIndex;
            }
        }
        public override string ToString()
        {
            return this.caption;
        }
    }
}
