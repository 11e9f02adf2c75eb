/*
 * Wraps the panel's user control object, which the base constructor creates for the given areas.
 * Each call builds a function message that carries the object's handle, adds the user number and
 * one value, and sends it with the state check on. If the object's state has changed,
 * ControlStatusChangedException is thrown instead of a result being returned. Activator is the
 * factory that builds this class.
 */
using System;
using Ace;
using Ace.Ats;
using DL500.Api;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	internal class ControlUser : ControlGeneric, IControlUser
	{
		private ControlUser(CommandAndControlSession session, int[] areas) : base(session, areas, "createCC.USER")
		{
		}

		bool IControlUser.SetSmsControl(int userNumber, bool enable)
		{
			var command = CreateMessage("fnCC.USER_SETCONTROL");
			command.SetProperty("userID", 0, userNumber);
			// The panel takes the SMS control flag as a number: enable true sends 1 and false
			// sends 0.
			command.SetProperty("smsControl", 0, enable ? 1 : 0);
			return ReturnBool(Send(command, true));
		}

		bool IControlUser.SetSmsReporting(int userNumber, int mode)
		{
			var command = CreateMessage("fnCC.USER_SETREPORT");
			command.SetProperty("userID", 0, userNumber);
			command.SetProperty("smsReporting", 0, mode);
			return ReturnBool(Send(command, true));
		}

		string IControlUser.GetPhoneNumber(int userNumber)
		{
			var command = CreateMessage("fnCC.USER_GETPHONE");
			command.SetProperty("userID", 0, userNumber);
			// The phone number is read straight from the reply; no success flag is read for this
			// call.
			return (string)Send(command, true).GetProperty("userPhoneNum", 0, typeof(string));
		}

		bool IControlUser.SetPhoneNumber(int userNumber, string phoneNumber)
		{
			var command = CreateMessage("fnCC.USER_SETPHONE");
			command.SetProperty("userID", 0, userNumber);
			command.SetProperty("userPhoneNum", 0, phoneNumber);
			return ReturnBool(Send(command, true));
		}

		internal static IControlUser Activator(CommandAndControlSession session, int[] areas)
		{
			return new ControlUser(session, areas);
		}
	}
}
