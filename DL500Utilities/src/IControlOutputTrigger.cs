/*
 * Has the same Activate/Deactivate calls as the output-test control, plus scheduled variants; each
 * takes an output id and returns bool.
 */
using DL500.Api;

namespace DL500.Utilities {
    public interface IControlOutputTrigger : IControlGeneric, IPanelControl {
        bool Activate(short outputId);
        bool Deactivate(short outputId);
        bool SheduleActivate(short outputId);
        bool SheduleDeactivate(short outputId);
    }
}
