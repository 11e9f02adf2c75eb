/*
 * Status-reporting output-test control that activates or deactivates an output by short id.
 */
using DL500.Api;

namespace DL500.Utilities
{
    public interface IControlOutputTest : IControlGeneric,IPanelControl
    {
        bool Activate( short outputId );
        bool Deactivate(short outputId);
    }
}
