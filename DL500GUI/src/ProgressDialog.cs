using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using DL500.Api;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// <see cref="Form"/> that shows the progress of a background operation.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The operation is started in a background thread.  The
	/// <see cref="ProgressDialogException"/> exception is thrown if the background
	/// thread throws an exception.
	/// </para>
	/// <para>
	/// The operation should use the <see cref="IProgressIndicator.Progress"/> method to
	/// provide progress indications.  If the <see cref="IProgressIndicator.Progress"/> method
	/// throws an exception it should just rethrow it.
	/// </para>
	/// <para>
	/// The operation may be canceled by the user.  In that case, the background thread
	/// is aborted and the run methods throw a <see cref="ProgressDialogException"/>.
	/// </para>
	/// </remarks>
	internal partial class ProgressDialog : Form, IProgressIndicator
	{
		private readonly Thread backgroundThread;
		private Thread runningThread;
		private Exception exception;
		/// <summary>
		/// The worker thread writes this and the UI thread reads it while closing.
		/// </summary>
		private volatile bool finished;
		private int cancelTime;
		private const int CancelTimeout = 10000;

		// Constructor
		private ProgressDialog(string title, ProgressStartDelegate progressStart)
		{
			// Set up the controls
			InitializeComponent();

			Text = title;
			finished = false;

			// Initialize the background thread
			ThreadStart threadStart = () =>
				{
					// The finally block also runs on ThreadAbortException, so the dialog always
					// closes and finished is always set.
					try
					{
						try
						{
							progressStart(this);
						}
						catch (Exception ex)
						{
							exception = ex;
						}
					}
					finally
					{
						// The runningThread reference is released first, so the Close below is not
						// treated as a user cancel.
						ForgetThread();
						// Invoke blocks until the UI thread handles Close. Because finished is
						// still false then, that close is cancelled and the timer finishes it.
						Invoke(new MethodInvoker(Close));
						finished = true;
					}
				};

			// A null runningThread means the operation has ended or been cancelled.
			backgroundThread = runningThread = new Thread(threadStart);
            
            // set culture to use the language resource
            CultureInfo currentLocaleInfo = CultureInfo.CurrentUICulture;

            // Only a specific culture is copied. With a neutral one, the worker keeps its default
            // UI culture.
            if (!currentLocaleInfo.IsNeutralCulture)
            {
                backgroundThread.CurrentUICulture = currentLocaleInfo;
            }
		}

		// Runs the operation
		/// <summary>
		/// Starts an operation in a background thread, monitors its progress using a
		/// progress dialog, and returns when the operation has completed.
		/// </summary>
		/// <param name="title">The title of the dialog.</param>
		/// <param name="progressStart">Called in a background thread.</param>
		/// <returns><b>true</b> if the operation completed successfully, <b>false</b> if
		/// the operation was cancled by the user.</returns>
		/// <exception cref="ProgressDialogException">Thrown if the background thread threw en
		/// exception.</exception>
		public static bool Run(string title, ProgressStartDelegate progressStart)
		{
			using (var progress = new ProgressDialog(title, progressStart))
			{
				progress.ShowDialog();
				// An abort happens only after a cancel times out, so it counts as a cancel. A
				// cancel seen through Progress arrives as OperationCanceledException and is
				// wrapped below.
				if (progress.exception is ThreadAbortException)
					return false;
				if (progress.exception != null)
					throw new ProgressDialogException(progress.exception.Message, progress.exception);
			}
			return true;
		}

		// Call from background thread to indicate progress
		void IProgressIndicator.Progress(int percent, string stage)
		{
			// Ensure that the background thread wasn't canceled
			if (runningThread == null)
				throw new OperationCanceledException(
                    CultureResources.GetString("THE_OPERATION_WAS_CANCELED"));

			// The UI thread checks runningThread again, because a cancel may land between the
			// check above and this invoke.
			MethodInvoker update = () =>
				{
					// Make sure the background thread wasn't canceled while the main thread was
					// handling the invoke
					if (runningThread != null)
					{
						progressBar.Value = percent;
						if (stage != null)
							label.Text = stage;
					}
				};

			// Run on the main thread
			if (InvokeRequired)
				Invoke(update);
			else
				update();
		}

		// Return true if this is the running thread
		private bool ForgetThread()
		{
			// This nulls runningThread atomically, only while it still holds backgroundThread.
			// Only the first caller gets true, so cancel and completion cannot both claim the
			// thread.
			return Interlocked.CompareExchange(ref runningThread, null, backgroundThread) !=
				null;
		}

		private void ProgressDialog_Shown(object sender, EventArgs e)
		{
			// The worker starts on Shown, so the window handle exists before it calls Invoke.
			backgroundThread.Start();
		}

		private void ProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Check if the user canceled
			if (ForgetThread())
			{
				// OR with 1 keeps the stamp nonzero, because 0 means no cancel is pending. A
				// TickCount of 0 becomes 1.
				cancelTime = Environment.TickCount | 1;
				label.Text = CultureResources.GetString("PLEASE_WAIT_ABORTING");
			}

			// Prevent closing of form until finished is true (or abort timer expires)
			timer.Enabled = true;
			// The timer retries Close every 300 ms until the worker sets finished.
			e.Cancel = !finished;
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			// The int subtraction still gives elapsed ms after TickCount wraps. Abort follows
			// 10000 ms after cancel.
			if (!finished && cancelTime != 0 &&
				Environment.TickCount - cancelTime >= CancelTimeout &&
				backgroundThread.IsAlive)
			{
				// Resetting cancelTime means the thread is aborted only once.
				cancelTime = 0;
				backgroundThread.Abort();
			}
			// Close goes back through FormClosing, which lets the form close only once finished is
			// true.
			Close();
		}
	}

	/// <summary>
	/// Thrown by <see cref="ProgressDialog.Run"/> if the worker thread throws an exception.
	/// </summary>
	[Serializable]
	public class ProgressDialogException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the ProgressDialogException class.
		/// </summary>
		public ProgressDialogException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ProgressDialogException class.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		public ProgressDialogException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ProgressDialogException class.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ProgressDialogException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ProgressDialogException class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about
		/// the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about
		/// the source or destination.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
		/// <exception cref="SerializationException">The class name is null or
		/// <see cref="Exception.HResult"/> is zero.</exception>
		protected ProgressDialogException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
