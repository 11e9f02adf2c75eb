/*
 * Runs a panel session on a background thread that sleeps until Update or Stop wakes it, and calls
 * the subclass's Refresh once for each wake-up that has a pending update. Start launches the
 * thread and blocks until Run signals that it has begun. Start rethrows any exception raised
 * before that signal, and later failures go to the observer's Cancelled instead. Stop sets the
 * shared stop flag, wakes and joins the thread, then disposes the connection token. Observer calls
 * pass through a wrapper that swallows observer exceptions, and the progress indicator only polls
 * for cancellation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using DL500;
using DL500.Utilities;

namespace DL500.Panel.Connection
{
	abstract class BackgroundSession : PanelSession
	{
		private readonly DL500.Api.IPanelStatusObserver observer;
		private readonly IDisposable connectionToken;

		private readonly object wait = new object();
		/// <summary>
		/// Starts true so that the first pass of Run refreshes at once, without anyone calling
		/// Update.
		/// </summary>
		private bool update = true;
		private bool stop;
		private Thread thread;
		
		internal BackgroundSession(PanelConnection panelConnection, DL500.Api.IPanelStatusObserver observer, IDisposable connectionToken)
			: base(panelConnection, new DummyProgressIndicator())
		{
			// The indicator is linked back to this session only here, because the base constructor
			// argument cannot reference the instance being built.
			DummyProgressIndicator prog = (DummyProgressIndicator) this.ProgressIndicator;
			prog.Setup(this);
			this.thread = new Thread(ThreadStart);
			this.thread.IsBackground = true;
			this.observer = new SafeObserver(observer);
			this.connectionToken = connectionToken;
		}
		
		internal DL500.Api.IPanelStatusObserver Observer { get { return this.observer; } }
		
		/// <summary>
		/// Holds the startup handshake action while Start waits. The action resets this to null, so
		/// a null value tells ThreadStart that startup is over.
		/// </summary>
		private Atomic<Action<Exception>> notifyStartupProblems = new Atomic<Action<Exception>>();

		internal void Start()
		{
			// A thread that has already been started is stopped and joined first and then replaced,
			// because a Thread object cannot be started twice.
			if ((this.thread.ThreadState & System.Threading.ThreadState.Unstarted) == 0) {
				lock (wait) {
					this.stop = true;
					Monitor.Pulse(this.wait);
				}
				
				this.thread.Join();
				this.stop = false;
				this.thread = new Thread(this.ThreadStart);
				this.thread.IsBackground = true;
			}
			Exception problem = null;

			// Runs on the session thread: with null from Run, or with the exception caught in
			// ThreadStart. It records the result, clears the slot and wakes the waiting Start.
			Action<Exception> action = delegate(Exception exception) {
				problem = exception;
				lock (notifyStartupProblems) {
					notifyStartupProblems.Value = null;
					Monitor.PulseAll(notifyStartupProblems);
				}
			};
			lock (notifyStartupProblems) {
				// Only one Start can own the handshake slot at a time. A concurrent caller waits
				// here until the current handshake clears the slot.
				while (!notifyStartupProblems.CompareAndSet(null, action)) {
					Monitor.Wait(notifyStartupProblems);
				}
				
				this.thread.Start();
				// Wait releases the lock, which lets the action acquire it. Start resumes only
				// after the action has pulsed.
				Monitor.Wait(notifyStartupProblems);
			}
			
			
			if (problem != null) {
				// Restores the thread's stack trace on the exception before rethrowing it on the
				// caller's thread.
				Utilities.PreserveStackTrace(problem);
				throw problem;
			}
		}

		internal void Stop()
		{
			lock (wait) {
				this.stop = true;
				Monitor.Pulse(this.wait);
			}
			
			// The thread is joined before the token is disposed, so the connection stays available
			// while a Refresh in progress unwinds.
			this.thread.Join();
			if (this.connectionToken != null)
				connectionToken.Dispose();
		}

		#region Wait Notifications
		protected internal void Update()
		{
			lock (this.wait) {
				this.update = true;
				Monitor.Pulse(this.wait);
			}
		}

		protected internal void CheckCancelled()
		{
			// This is polled between network round trips and from progress reports, so Stop
			// interrupts long refreshes at those points.
			if (this.stop)
				throw new OperationCanceledException();
		}
		
		protected internal abstract void Refresh();

		#region sending notifications
		/// <summary>
		/// Update calls are queued to the thread pool so that a slow observer cannot block the
		/// session thread. Queued items carry no ordering guarantee relative to each other.
		/// Observer exceptions are discarded.
		/// </summary>
		private class SafeObserver : DL500.Api.IPanelStatusObserver
		{
			private readonly DL500.Api.IPanelStatusObserver observer;

			internal SafeObserver(DL500.Api.IPanelStatusObserver observer) { this.observer = observer; }
			void DL500.Api.IPanelStatusObserver.UpdateDeviceFlags(int deviceType, int deviceIndex, IDictionary<string, bool> deviceFlags)
			{
				WaitCallback action = delegate {
					try { this.observer.UpdateDeviceFlags(deviceType, deviceIndex, deviceFlags); } catch (Exception) { }
				};
				ThreadPool.QueueUserWorkItem(action);
			}

			void DL500.Api.IPanelStatusObserver.UpdateAlarms(DL500.Api.PanelStatusEvent[] alarms)
			{
				WaitCallback action = delegate {
					try { this.observer.UpdateAlarms(alarms); } catch (Exception) { }
				};
				ThreadPool.QueueUserWorkItem(action);
			}
			
			void DL500.Api.IPanelStatusObserver.UpdateLiveEvents(DL500.Api.PanelStatusEvent[] events)
			{
				WaitCallback action = delegate {
					try { this.observer.UpdateLiveEvents(events); } catch (Exception) { }
				};
				ThreadPool.QueueUserWorkItem(action);
			}
		
			void DL500.Api.IPanelStatusObserver.UpdateTime(TimeSpan timeSpan, int startMonth, int startWeek, int endMonth, int endWeek, int utc)
			{
				WaitCallback action = delegate {
					try { this.observer.UpdateTime(timeSpan, startMonth, startWeek, endMonth, endWeek, utc); } catch (Exception) { }
				};
				ThreadPool.QueueUserWorkItem(action);
			}
			
			/// <summary>
			/// LogEvent runs synchronously because the caller needs its result. A throwing observer
			/// counts as false.
			/// </summary>
			bool DL500.Api.IPanelStatusObserver.LogEvent(DateTime timeStamp, int uniqueId, int type, int eventId, int eventSource, int sourceId, string eventText, int? area, long? details)
			{
				try { return this.observer.LogEvent(timeStamp, uniqueId, type, eventId, eventSource, sourceId, eventText, area, details); } catch (Exception) { return false; }
			}

			void DL500.Api.IPanelStatusObserver.Cancelled(Exception reason)
			{
				try { this.observer.Cancelled(reason); } catch (Exception) { }
			}
		}
		#endregion		
		#endregion
		
		#region Thread
		protected internal override void Run()
		{
			// Signals Start that startup succeeded. Startup exceptions raised after this point no
			// longer reach Start.
			this.notifyStartupProblems.Value(null);
			for (;;) {
				CheckCancelled();
				bool doUpdate = false;
				lock (this.wait) {
					// Sleeps until Update or Stop pulses. A stop wake-up leaves doUpdate false,
					// and CheckCancelled throws on the next iteration.
					while (!(this.update || this.stop)) {
						Monitor.Wait(this.wait);
					}
					doUpdate = this.update;
					// Clearing the flag inside the lock means an Update arriving during Refresh
					// triggers exactly one more pass.
					this.update = false;
				}
				if (doUpdate)
					Refresh();
			}
		}
		
		private void ThreadStart(object reference)
		{
			try {
				Execute(null);
			}
			catch (Exception exception) {
				// A non-null slot means Start is still waiting, so the exception is handed back to
				// it; otherwise the exception is reported through the observer's Cancelled.
				Action<Exception> action = notifyStartupProblems.Value;
				if (action == null)
					action = this.observer.Cancelled;
				action(exception);
			}
		}
		#endregion

		#region IProgressIndicator Objects
		class DummyProgressIndicator : DL500.Api.IProgressIndicator
		{
			private BackgroundSession parent;

			#region IProgressIndicator Members
			/// <summary>
			/// Percent and message are ignored; the only effect is to abort work once Stop has been
			/// requested.
			/// </summary>
			public void Progress(int percent, string message)
			{
				this.parent.CheckCancelled();
			}
			#endregion

			internal void Setup(BackgroundSession parent)
			{
				this.parent = parent;
			}
		}
		#endregion
	}
}
