/*
 * Isolates or un-isolates a device addressed by both class id and device id.
 */
using DL500.Api;

namespace DL500.Utilities
{
    public interface IControlDevice : IControlGeneric,IPanelControl
    {
        bool Isolate(short deviceClassId, short deviceId);
        bool UnIsolate(short deviceClassId, short deviceId);
    }
}
