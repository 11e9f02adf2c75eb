using DL500.Api;

namespace DL500.Panel.Connection.Control
{
    /// <summary>
    /// A proxy class for constructing Dl500C and Dl500Cs
    /// </summary>
    /// <param name="session">Session that is allowed to access the area to be controlled.</param>
    /// <param name="areas">Areas to be controlled, usually the intersection between area numbers controlled by the panel and by the SC.</param>
    internal delegate IPanelControl ControlActivator(CommandAndControlSession session, int[] areas);
}
