/*
 * Status-reporting panel control that takes one DateTime to set the time and date.
 */
using DL500.Api;

namespace DL500.Utilities
{
    public interface IControlChangeDateTime : IControlGeneric,IPanelControl
    {
        bool SetTimeDate(System.DateTime time);
    }
}
