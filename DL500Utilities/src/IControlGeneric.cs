/*
 * Adds a Status query that returns a ControlState to panel controls.
 */
using DL500.Api;

namespace DL500.Utilities {
    public interface IControlGeneric : IPanelControl {
        ControlState Status();
    }
}
