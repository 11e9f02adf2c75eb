/*
 * Per-user settings keyed by int user number: SMS control on or off, SMS reporting mode as an int,
 * and reading or writing the phone number.
 */
using DL500.Api;

namespace DL500.Utilities
{
    public interface IControlUser : IControlGeneric,IPanelControl
    {
        bool SetSmsControl(int userNumber, bool enable);
        bool SetSmsReporting(int userNumber, int mode);
        string GetPhoneNumber(int userNumber);
        bool SetPhoneNumber(int userNumber, string phoneNumber);
    }
}
