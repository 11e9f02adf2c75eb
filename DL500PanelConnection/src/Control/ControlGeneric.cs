using System;
using Ace;
using Ace.Ats;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	/// <summary>
	/// Base of the command-and-control wrappers. The constructor creates a control object on the
	/// panel ("createCC.OBJ" with the areas to control) and keeps the handle the panel returns;
	/// every function message ("fnCC.OBJ_FN") carries that handle, and Dispose destroys the object
	/// ("destroyCC.OBJ"). Each reply carries the object's state, and a call made with check set
	/// throws ControlStatusChangedException when that state differs from the last one seen.
	/// </summary>
	internal abstract class ControlGeneric : IControlGeneric
	{
		/// <summary>
		/// Fault code of a request for an object the panel does not have (any more).
		/// </summary>
		private const int FaultNoObject = 3;

		private readonly CommandAndControlSession session;
		private readonly string objectName;
		private readonly int handle;
		private ControlState state;
		private bool disposed;

		protected ControlGeneric(CommandAndControlSession session, int[] areas, string createMessageId)
		{
			this.session = session;
			this.objectName = createMessageId.Substring(createMessageId.IndexOf('.') + 1);
			IMessage create = session.Panel.CreateMessage(createMessageId);
			// The areas go as an indexed list, area i of the list in areaID[i+1]; no areas means
			// the panel-wide object.
			int[] list = areas ?? new int[0];
			create.Count = list.Length;
			for (int i = 0; i < list.Length; i++)
				create.SetProperty("areaID", i + 1, list[i]);
			IMessage reply = Send(create, false);
			this.handle = (int) reply.GetProperty("ccID", 0, typeof(int));
		}

		/// <summary>
		/// Reads the state of the control object; a panel that no longer has the object gives
		/// Destroyed.
		/// </summary>
		public ControlState Status()
		{
			try {
				Send(CreateMessage("getStateCC." + this.objectName), false);
			}
			catch (AtsFaultException exception) {
				if (exception.Code != FaultNoObject)
					throw;
				this.state = ControlState.Destroyed;
			}
			return this.state;
		}

		public void Dispose()
		{
			if (this.disposed)
				return;
			this.disposed = true;
			try {
				Send(CreateMessage("destroyCC." + this.objectName), false);
			}
			catch (AtsFaultException) {
				// The panel may have dropped the object already.
			}
		}

		/// <summary>
		/// A message for this control object, with its handle set.
		/// </summary>
		protected IMessage CreateMessage(string id)
		{
			IMessage message = this.session.Panel.CreateMessage(id);
			message.SetProperty("ccID", 0, this.handle);
			return message;
		}

		/// <summary>
		/// Sends and waits for the reply, and takes the object's state from it.
		/// </summary>
		protected IMessage Send(IMessage message, bool check)
		{
			PanelConnection panel = this.session.Panel;
			IMessage reply = panel.EndSend(panel.BeginSend(message), new string[0]);
			int? replyState = (int?) reply.GetProperty("ccState", 0, typeof(int));
			if (replyState.HasValue) {
				ControlState previous = this.state;
				this.state = (ControlState) replyState.Value;
				if (check && this.state != previous)
					throw new ControlStatusChangedException(this.state);
			}
			return reply;
		}

		/// <summary>
		/// Calls a function of the object without arguments.
		/// </summary>
		protected IMessage InvokeMethod(string functionId)
		{
			return Send(CreateMessage(functionId), true);
		}

		/// <summary>
		/// Calls a list function: next false asks for the first entry, true for the following one.
		/// </summary>
		protected IMessage InvokeMethod(string functionId, bool next)
		{
			IMessage message = CreateMessage(functionId);
			message.SetProperty("next", 0, next);
			return Send(message, true);
		}

		/// <summary>
		/// Calls a function of the object on one panel object (zone, output, event...).
		/// </summary>
		protected IMessage InvokeObjectMethod(string functionId, short objectId)
		{
			IMessage message = CreateMessage(functionId);
			message.SetProperty("objectID", 0, (int) objectId);
			return Send(message, true);
		}

		/// <summary>
		/// The success flag of a reply ("return.bool").
		/// </summary>
		internal static bool ReturnBool(IMessage message)
		{
			return (bool) message.GetProperty("result", 0, typeof(bool));
		}

		/// <summary>
		/// The list entry a reply carries, or null when the list has ended (no event id).
		/// </summary>
		protected ControlAreaAlarm ReturnControlAreaAlarm(IMessage message)
		{
			int? eventId = (int?) message.GetProperty("eventID", 0, typeof(int));
			if (!eventId.HasValue)
				return null;
			return new ControlAreaAlarm(
				(short) eventId.Value,
				(ClassID) (int) message.GetProperty("classID", 0, typeof(int)),
				(int) message.GetProperty("objectID", 0, typeof(int)),
				(string) message.GetProperty("text", 0, typeof(string)));
		}
	}
}
