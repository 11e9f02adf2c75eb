using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using DL500.Api;
using DL500.Config;
using DL500.Panel.Connection;
using DL500GUI.Reflection;

namespace DL500GUI
{
	/// <summary>
	/// Runs one operation per panel, each on its own thread, and shows a progress row per panel.
	/// </summary>
	/// <remarks>
	/// A panel whose only difference is its language is, when the user chose to keep the panels'
	/// languages, given its language in the database through the callback and synchronised once
	/// more. The window stays open with the result of each panel until the user closes it; a
	/// close while panels still run cancels them at their next progress report.
	/// </remarks>
	internal partial class MultiPanelProgressDlg : Form
	{
		private readonly List<ThreadData> threadList = new List<ThreadData>();
		private readonly List<ProgressBar> progressBars = new List<ProgressBar>();
		private readonly List<Label> statusLabels = new List<Label>();
		private int running;
		private volatile bool canceled;

		private MultiPanelProgressDlg(Dictionary<int, ProgressStartDelegate> panelList, UpdatePanelLanguage updatePanelLanguageFun, bool ignoreLanguage)
		{
			InitializeComponent();
			Text = CultureResources.GetString("IN_PROGRESS_WAIT");
			closeBtn.Text = CultureResources.GetString("CANCEL_NAME");

			int top = 8;
			foreach (KeyValuePair<int, ProgressStartDelegate> panel in panelList)
			{
				int row = threadList.Count;
				Label name = new Label();
				name.Location = new Point(8, top + 3);
				name.Size = new Size(90, 16);
				name.Text = string.Format("{0} {1}", CultureResources.GetString("PANEL_NAME"), panel.Key);
				ProgressBar bar = new ProgressBar();
				bar.Location = new Point(100, top);
				bar.Size = new Size(200, 20);
				bar.Style = ProgressBarStyle.Continuous;
				Label status = new Label();
				status.Location = new Point(308, top + 3);
				status.Size = new Size(240, 16);
				status.AutoEllipsis = true;
				rowsPanel.Controls.Add(name);
				rowsPanel.Controls.Add(bar);
				rowsPanel.Controls.Add(status);
				progressBars.Add(bar);
				statusLabels.Add(status);
				top += 26;

				ThreadData data = new ThreadData();
				data.startProcess = panel.Value;
				data.progressIndicator = new RowIndicator(this, row);
				data.dialogForm = this;
				data.threadId = row;
				data.updateThreadListFun = ThreadFinished;
				data.panelIndex = panel.Key;
				data.ignoreLanguage = ignoreLanguage;
				data.updatePanelLanguageFun = updatePanelLanguageFun;
				threadList.Add(data);
			}
		}

		/// <summary>
		/// Runs the operations, one per panel (key = panel index), and returns when the user has
		/// closed the window after all of them ended.
		/// </summary>
		public static void Run(Dictionary<int, ProgressStartDelegate> panelList, UpdatePanelLanguage updatePanelLanguageFun, bool ignoreLanguage)
		{
			using (MultiPanelProgressDlg dialog = new MultiPanelProgressDlg(panelList, updatePanelLanguageFun, ignoreLanguage))
			{
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.ShowDialog();
			}
		}

		private void MultiPanelProgressDlg_Shown(object sender, EventArgs e)
		{
			// The threads start once the window handle exists, because they report through it.
			running = threadList.Count;
			if (running == 0)
			{
				AllFinished();
				return;
			}
			CultureInfo culture = CultureInfo.CurrentUICulture;
			foreach (ThreadData data in threadList)
			{
				Thread thread = new Thread(RunPanel);
				thread.IsBackground = true;
				if (!culture.IsNeutralCulture)
				{
					thread.CurrentUICulture = culture;
				}
				thread.Start(data);
			}
		}

		private static void RunPanel(object threadData)
		{
			ThreadData data = (ThreadData)threadData;
			MultiPanelProgressDlg dialog = data.dialogForm;
			string result = null;
			try
			{
				try
				{
					data.startProcess(data.progressIndicator);
				}
				catch (IncorrectPanelException ex)
				{
					bool onlyLanguage = ex.Language != null && ex.Model == null && ex.FirmwareVersion == null && ex.SerialNumber == null;
					if (!onlyLanguage || !data.ignoreLanguage || data.updatePanelLanguageFun == null)
					{
						throw;
					}
					data.updatePanelLanguageFun(data.panelIndex, ex.Language);
					data.startProcess(data.progressIndicator);
				}
				result = CultureResources.GetString("OPERATIONCOMPLETE_NAME");
			}
			catch (Exception ex)
			{
				result = string.Format("{0} {1}: {2}", CultureResources.GetString("SYNC_FAILED"), data.panelIndex, ex.Message);
			}
			finally
			{
				dialog.SetRow(data.threadId, null, result);
				data.updateThreadListFun(data.threadId);
			}
		}

		/// <summary>
		/// Shows progress or a text in a row; safe from any thread.
		/// </summary>
		private void SetRow(int row, int? percent, string text)
		{
			MethodInvoker update = () =>
				{
					if (percent.HasValue)
					{
						progressBars[row].Value = Math.Max(0, Math.Min(100, percent.Value));
					}
					if (text != null)
					{
						statusLabels[row].Text = text;
					}
				};
			if (InvokeRequired)
			{
				BeginInvoke(update);
			}
			else
			{
				update();
			}
		}

		private void ThreadFinished(int threadIndex)
		{
			if (Interlocked.Decrement(ref running) == 0)
			{
				BeginInvoke(new MethodInvoker(AllFinished));
			}
		}

		private void AllFinished()
		{
			closeBtn.Text = CultureResources.GetString("CLOSE_NAME");
			closeBtn.Enabled = true;
			if (canceled)
			{
				Close();
			}
		}

		private void MultiPanelProgressDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (running > 0)
			{
				// The panels stop at their next progress report; the window closes after them.
				canceled = true;
				closeBtn.Enabled = false;
				Text = CultureResources.GetString("PLEASE_WAIT_ABORTING");
				e.Cancel = true;
			}
		}

		private void closeBtn_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Progress of one panel, shown in its row.
		/// </summary>
		private class RowIndicator : IProgressIndicator
		{
			private readonly MultiPanelProgressDlg dialog;
			private readonly int row;

			public RowIndicator(MultiPanelProgressDlg dialog, int row)
			{
				this.dialog = dialog;
				this.row = row;
			}

			public void Progress(int percent, string message)
			{
				if (dialog.canceled)
				{
					throw new OperationCanceledException(CultureResources.GetString("THE_OPERATION_WAS_CANCELED"));
				}
				dialog.SetRow(row, percent, message);
			}
		}
	}
}
