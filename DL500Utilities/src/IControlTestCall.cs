/*
 * Starts a test call by int index; GetTestState returns a short.
 */
using DL500.Api;

namespace DL500.Utilities
{
    public interface IControlTestCall : IControlGeneric,IPanelControl
    {
        bool StartTest(int index);
        short GetTestState();
    }
}
