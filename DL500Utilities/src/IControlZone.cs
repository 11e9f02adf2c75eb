/*
 * Zone control with paired calls by short zone id: isolate or un-isolate, and inhibit or
 * un-inhibit.
 */
using DL500.Api;

namespace DL500.Utilities
{
    public interface IControlZone : IControlGeneric,IPanelControl
    {
        bool Isolate( short zoneId );
        bool UnIsolate( short zoneId );

        bool Inhibit(short zoneId);
        bool UnInhibit(short zoneId);
    }
}
