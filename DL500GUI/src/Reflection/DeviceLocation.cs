/*
 * Describes one block of items: its location kind, device number, item count, and the global
 * number given to its first item.
 */
namespace DL500GUI.Reflection
{
    struct DeviceLocation
    {
        public ELocation location;
        public int deviceNo;
        public int itemsCount;
        public int startGlobalNo;

        public DeviceLocation(ELocation location,int deviceNo, int itemsCount, int startGlobalNo)
        {
            this.location = location;
            this.deviceNo = deviceNo;
            this.itemsCount = itemsCount;
            this.startGlobalNo = startGlobalNo;
        }
    }
}
