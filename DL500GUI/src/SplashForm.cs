using System;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// Small progress window: a message, a status line, a progress bar and a Stop button.
	/// </summary>
	/// <remarks>
	/// A worker thread reports through <see cref="ProgressValue"/> and <see cref="StatusInfo"/>,
	/// polls <see cref="ProcessStopped"/> and ends the window with <see cref="CloseDialog"/>. The
	/// worker may start before the window is shown, so every setter is safe from any thread and a
	/// close asked for before the window exists is carried out as soon as it is shown.
	/// </remarks>
	internal partial class SplashForm : Form
	{
		private readonly object closeLock = new object();
		private bool closeRequested;
		private volatile bool processStopped;
		private string statusInfo = string.Empty;

		public SplashForm()
		{
			InitializeComponent();
			stopBtn.Text = CultureResources.GetString("CANCEL_NAME");
			messageLabel.Text = CultureResources.GetString("IN_PROGRESS_WAIT");
			statusLabel.Text = string.Empty;
		}

		/// <summary>
		/// The main message of the window.
		/// </summary>
		public string SetText
		{
			set { RunOnOwnThread(() => messageLabel.Text = value); }
		}

		/// <summary>
		/// The status line under the message.
		/// </summary>
		public string StatusInfo
		{
			get { return statusInfo; }
			set
			{
				statusInfo = value ?? string.Empty;
				RunOnOwnThread(() => statusLabel.Text = statusInfo);
			}
		}

		/// <summary>
		/// Progress from 0.0 to 1.0; values outside are clipped.
		/// </summary>
		public double ProgressValue
		{
			set
			{
				int percent = (int)Math.Round(Math.Max(0.0, Math.Min(1.0, value)) * progressBar.Maximum);
				RunOnOwnThread(() => progressBar.Value = percent);
			}
		}

		/// <summary>
		/// True once the user has pressed Stop.
		/// </summary>
		public bool ProcessStopped
		{
			get { return processStopped; }
		}

		/// <summary>
		/// Closes the window from any thread.
		/// </summary>
		public void CloseDialog()
		{
			lock (closeLock)
			{
				if (!IsHandleCreated)
				{
					// Shown has not run yet; it closes the window.
					closeRequested = true;
					return;
				}
			}
			try
			{
				BeginInvoke(new MethodInvoker(Close));
			}
			catch (InvalidOperationException)
			{
				// The window is already gone.
			}
		}

		private void RunOnOwnThread(MethodInvoker action)
		{
			if (InvokeRequired)
			{
				try
				{
					BeginInvoke(action);
				}
				catch (InvalidOperationException)
				{
				}
			}
			else
			{
				action();
			}
		}

		private void SplashForm_Shown(object sender, EventArgs e)
		{
			bool close;
			lock (closeLock)
			{
				close = closeRequested;
			}
			if (close)
			{
				Close();
			}
		}

		private void stopBtn_Click(object sender, EventArgs e)
		{
			processStopped = true;
			stopBtn.Enabled = false;
			statusLabel.Text = CultureResources.GetString("PLEASE_WAIT_ABORTING");
		}
	}
}
