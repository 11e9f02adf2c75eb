/*
 * Starts, stops and pauses monitoring by sending one message straight on the panel connection, not
 * through a control object. No handle or object state is involved, and the areas given to
 * Activator are not used.
 */
using System;
using DL500.Api;
using DL500.Utilities;
using Ace.Ats;
using Ace;

namespace DL500.Panel.Connection.Control
{
	internal class MonitorControl : IMonitorControl
	{
		private readonly PanelConnection panel;

		private MonitorControl(PanelConnection panel)
		{
			this.panel = panel;
		}

		bool IMonitorControl.Start()
		{
			return PerformMonitorAction("start.MONITOR");
		}

		bool IMonitorControl.Stop()
		{
			return PerformMonitorAction("stop.MONITOR");
		}

		bool IMonitorControl.Pause()
		{
			return PerformMonitorAction("pause.MONITOR");
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal static IMonitorControl Activator(CommandAndControlSession session, int[] areas)
		{
			return new MonitorControl(session.Panel);
		}

		protected internal void Dispose(bool explicitDispose)
		{ }

		private bool PerformMonitorAction(string messageId)
		{
			IMessage result = null;

			try
			{
				IAsyncResult asyncResult = panel.BeginSend(panel.CreateMessage(messageId), null);
				result = panel.EndSend(asyncResult);
			}
			catch (AtsFaultException exception)
			{
				// A no-access fault is returned as false instead of being thrown; any other fault
				// still reaches the caller.
				if (exception.Code == (int)AtsFaultCode.NoAccess)
					return false;
				throw;
			}

			return ControlGeneric.ReturnBool(result);
		}
	}
}
