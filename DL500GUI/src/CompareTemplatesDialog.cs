/*
 * Builds an HTML comparison of two panel templates picked in two combo boxes and saves it to a
 * file the user chooses. Each box lists the current database panel at index 0, a browse entry at
 * index 1, the built-in templates from index 2, and browsed files after those. On Compare, each
 * selection is loaded as a stream and converted to an XML report for the database version; the two
 * reports are compared into XML, that result is converted to HTML, and the HTML is translated into
 * an indented UTF-8 file. The current-panel entry needs the Manager and info string that the
 * three-argument Compare supplies only while ShowDialog runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DL500.Config;
using DL500.Panel.Template;
using DL500.Utilities;

namespace DL500GUI
{
	internal class CompareTemplatesDialog : Form
	{

		private static readonly TemplateInfo[] buildInTemplates = TemplateInfo.Available();
		/// <summary>
		/// Number of fixed entries: two special items plus one per built-in template. With three
		/// built-in templates, indices 0 to 4 are fixed and browsed files start at 5.
		/// </summary>
		private readonly int buildInCount = (2 + buildInTemplates.Length);
		private readonly int databaseVersion;

		private Manager templateLoader;
		private string templateInfo;
		private int indexLeft;
		private int indexRight;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:CompareTemplatesDialog"/> class.
		/// </summary>
		internal CompareTemplatesDialog(int databaseVersion)
		{
			this.InitializeComponent();
			this.databaseVersion = databaseVersion;
			InitializeTemplateSelector(comboBoxLeft);
			InitializeTemplateSelector(comboBoxRight);
			indexLeft = this.comboBoxLeft.SelectedIndex = 0;
			// The right box has no selection yet, so indexRight is -1 and CanCompare returns false
			// until the user picks one.
			indexRight = this.comboBoxRight.SelectedIndex;
			buttonCompare.Enabled = CanCompare();
		}

		internal DialogResult Compare(IWin32Window parent, Manager templateLoader, string templateInfo)
		{
			this.templateLoader = templateLoader;
			this.templateInfo = templateInfo;
			try
			{
				return this.ShowDialog(parent);
			}
			finally
			{
				// Cleared after the dialog closes, so a later call through the one-argument
				// Compare cannot use index 0.
				this.templateLoader = null;
				this.templateInfo = null;
			}
		}

		internal DialogResult Compare(IWin32Window parent)
		{
			return this.ShowDialog(parent);
		}

		private static void InitializeTemplateSelector(ComboBox selector)
		{
			try
			{
				selector.BeginUpdate();
				selector.Items.Clear();

				// fixed items
				selector.Items.Add(string.Format("<{0}>", CultureResources.GetString("CTD_CURRENT_PANEL_IN_DATABASE")));
				selector.Items.Add(string.Format("<{0}>", CultureResources.GetString("CTD_BROWSE_FOR_TEMPLATE_FILE")));

				foreach (TemplateInfo template in buildInTemplates)
				{
					selector.Items.Add(string.Format("{0}: {1}", template.Model, template.Name));
				}
			}
			finally
			{
				selector.EndUpdate();
			}
		}

		private static void SaveReport(Stream source, Stream destination)
		{
			using (var reader = XmlReader.Create(source))
			{
				var settings = new XmlWriterSettings();
				settings.Encoding = Encoding.UTF8;
				settings.Indent = true;
				settings.IndentChars = "\t";
				using (var writer = XmlWriter.Create(destination, settings))
				{
					XmlReportComparer.TranslateHtml(reader, writer, new AtsAdvancedValueTranslator().FormatValue);
				}
			}
		}

		private Stream BuildComparisionReport()
		{

			string aName = LoadInfoFromSelector(comboBoxLeft);
			string bName = LoadInfoFromSelector(comboBoxRight);
			// When the box is unchecked, areas with no differences are left out of the HTML.
			bool suppressNoDiffAreas = !checkBoxShowDifferences.Checked;

			using (var memoryDestination = new  MemoryStream())
			using (var memoryFull = new  MemoryStream())
			{
	
				using (Stream leftStream = LoadSourceFromSelector(comboBoxLeft))
				using (Stream rightStream = LoadSourceFromSelector(comboBoxRight))
				using (Stream leftInput = ConvertTemplateToReport(leftStream))
				using (Stream rightInput = ConvertTemplateToReport(rightStream))
				using (var leftReader = XmlReader.Create(leftInput))
				using (var rightReader = XmlReader.Create(rightInput))
				using (var complareWriter = XmlWriter.Create(memoryFull))
				{
					  // The inner using block closes the writer, which flushes the comparison into
					  // memoryFull before ToArray reads it below.
					  XmlReportComparer.CompareReports(leftReader, rightReader, complareWriter);
				}


				using (var inputStrem = new MemoryStream(memoryFull.ToArray()))
				using (var reader = XmlReader.Create(inputStrem))
				using (var writer = XmlWriter.Create(memoryDestination))
				{
					XmlReportComparer.ConvertToHtml(reader, writer, suppressNoDiffAreas, aName, bName);
				}

				// A new stream over a copy of the bytes is returned because memoryDestination is
				// disposed on leaving the using block; the same holds in ConvertTemplateToReport.
				return new MemoryStream(memoryDestination.ToArray());

			  }
		}

		private Stream ConvertTemplateToReport(Stream input)
		{
			using (MemoryStream memoryDestination = new MemoryStream())
			{
				using (var reader = XmlReader.Create(input))
				using (var writer = XmlWriter.Create(memoryDestination))
				{
					Manager.ConvertToReport(reader, writer, databaseVersion);
				}
				return new MemoryStream(memoryDestination.ToArray());
			}
		}

		private bool CanCompare()
		{
			// Checks in order: index 0 needs the loader and info set by Compare; no selection or
			// the browse entry is rejected; the same fixed entry on both sides is rejected; two
			// browsed files must have different paths. Example: left 2 and right 2 gives false;
			// left 2 and right 0 gives true only inside the three-argument Compare.
			if (indexLeft == 0 || indexRight == 0)
			{
				if (this.templateInfo == null || this.templateLoader == null)
				{
					return false;
				}
			}

			if (indexLeft < 0 || indexRight < 0 || indexLeft == 1 || indexRight == 1)
			{
				return false;
			}

			if ((indexLeft == indexRight && indexLeft < buildInCount))
			{
				return false;
			}

			if (indexLeft >= buildInCount && indexRight >= buildInCount)
			{
				//then check different custom template.
				string leftFile = comboBoxLeft.Items[indexLeft].ToString();
				string rightFile = comboBoxRight.Items[indexRight].ToString();
				return !StringComparer.InvariantCulture.Equals(leftFile, rightFile); // different file name is ok

			}

			return true;
		}

		private int ProcessSelectedIndex(ComboBox selector, int currentIndex)
		{
			// Picking the browse entry opens the file dialog; on cancel the previous index is
			// restored so the browse entry never stays selected.
			if (selector.SelectedIndex == 1)
			{
				// browse file
				if (this.openFileDialog.ShowDialog() != DialogResult.OK)
				{
					selector.SelectedIndex = currentIndex;
					return currentIndex;
				}

				string fileName = this.openFileDialog.FileName;

				// A file already in the list is reselected instead of added again.
				for (int i = buildInTemplates.Length + 1; i < selector.Items.Count; i++)
				{
					if (StringComparer.InvariantCulture.Equals(fileName, selector.Items[i].ToString()))
					{
						selector.SelectedIndex = i;
						return i;
					}
				}

				// Items.Add returns the new index, which becomes both the selection and the return
				// value.
				return (selector.SelectedIndex = selector.Items.Add(fileName));
			}

			return selector.SelectedIndex;
		}

		private string LoadInfoFromSelector(ComboBox selector)
		{
			var selectedIndex = selector.SelectedIndex;
			if (selectedIndex < 0 || selectedIndex == 1)
			{
				return null;
			}

			if (selectedIndex == 0)
			{
				using (var stream = new MemoryStream())
				{
					using (var temporaryWriter = new StreamWriter(stream))
					{
						this.templateLoader.Save(temporaryWriter);
					}
					return this.templateInfo;
				}

			}

			if (selectedIndex < buildInCount)
			{
				// Built-in entries are offset by the two fixed items, so index 2 maps to
				// buildInTemplates[0].
				var buildInInfo = buildInTemplates[selectedIndex - 2];
				return CultureResources.Format("CTD_BUILD_IN_TEMPLATE_INFO", buildInInfo.Model, buildInInfo.Name);
			}

			var customFileName = selector.Items[selectedIndex].ToString();
			return CultureResources.Format("CTD_CUSTOM_TEMPLATE_INFO", customFileName);
		}

		private Stream LoadSourceFromSelector(ComboBox selector)
		{
			int selectedIndex = selector.SelectedIndex;
			if (selectedIndex < 0 || selectedIndex == 1)
			{
				return null;
			}

			if (selectedIndex == 0) // current template loaded in database
			{
				using (var stream = new MemoryStream())
				{
					using (var temporaryWriter = new StreamWriter(stream))
					{
						this.templateLoader.Save(temporaryWriter);
					}

					// ToArray still works after the StreamWriter has closed stream, and the new
					// stream starts at position 0 for reading.
					return new MemoryStream(stream.ToArray());
				}
			}

			if (selectedIndex < buildInCount)
			{
				
				return  new LoaderStream (buildInTemplates[selectedIndex -2].Source);
			}
			var customFileName = selector.Items[selectedIndex].ToString();
			// Browsed files are opened read-only with shared read access, read through
			// ScrambleStream and then gzip-decompressed.
			return new GZipStream(new ScrambleStream (
				new FileStream (customFileName , FileMode.Open, FileAccess.Read, FileShare.Read), false), CompressionMode.Decompress);
		}

		private void Left_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The returned index is kept so a cancelled browse can restore it next time.
			this.indexLeft = ProcessSelectedIndex(this.comboBoxLeft, this.indexLeft);
			this.buttonCompare.Enabled = CanCompare();
		}

		private void Right_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.indexRight = ProcessSelectedIndex(this.comboBoxRight, this.indexRight);
			this.buttonCompare.Enabled = CanCompare();
		}

		private void Compare_Click(object sender, EventArgs e)
		{
			try
			{
				this.buttonCompare.Enabled = false;
				// Disabling the whole form blocks further input while the report is built and
				// saved; finally re-enables it.
				this.Enabled = false;
				using (Stream report = BuildComparisionReport())
				{
					DialogResult result = saveFileDialog.ShowDialog();
					// Setting DialogResult to OK or Cancel closes the modal dialog after this
					// handler returns.
					this.DialogResult = result;
					if (result == DialogResult.OK)
					{
						using (Stream output = saveFileDialog.OpenFile())
						{
							SaveReport(report, output);
						}
						// Opens the saved report with the shell's default program for its file
						// type.
						Process.Start(this.saveFileDialog.FileName);
					}
				}
			}

			catch(OperationCanceledException)
			{
				// A cancellation only re-evaluates the button; any other error is shown and the
				// dialog closes with Abort.
				this.buttonCompare.Enabled = CanCompare();
			}
			catch(Exception exc)
			{
				MessageBox.Show(this.Parent, exc.Message, CultureResources.GetString("ERROR_NAME"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.DialogResult = DialogResult.Abort;

			}
			finally
			{
				this.Enabled = true;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompareTemplatesDialog));
			this.labelLeft = new System.Windows.Forms.Label();
			this.comboBoxLeft = new System.Windows.Forms.ComboBox();
			this.labelRight = new System.Windows.Forms.Label();
			this.comboBoxRight = new System.Windows.Forms.ComboBox();
			this.buttonCompare = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.checkBoxShowDifferences = new System.Windows.Forms.CheckBox();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// labelLeft
			// 
			resources.ApplyResources(this.labelLeft, "labelLeft");
			this.labelLeft.Name = "labelLeft";
			// 
			// comboBoxLeft
			// 
			resources.ApplyResources(this.comboBoxLeft, "comboBoxLeft");
			this.comboBoxLeft.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxLeft.Name = "comboBoxLeft";
			this.comboBoxLeft.SelectedIndexChanged += new System.EventHandler(this.Left_SelectedIndexChanged);
			// 
			// labelRight
			// 
			resources.ApplyResources(this.labelRight, "labelRight");
			this.labelRight.Name = "labelRight";
			// 
			// comboBoxRight
			// 
			resources.ApplyResources(this.comboBoxRight, "comboBoxRight");
			this.comboBoxRight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxRight.Name = "comboBoxRight";
			this.comboBoxRight.SelectedIndexChanged += new System.EventHandler(this.Right_SelectedIndexChanged);
			// 
			// buttonCompare
			// 
			resources.ApplyResources(this.buttonCompare, "buttonCompare");
			this.buttonCompare.Name = "buttonCompare";
			this.buttonCompare.UseVisualStyleBackColor = true;
			this.buttonCompare.Click += new System.EventHandler(this.Compare_Click);
			// 
			// openFileDialog
			// 
			this.openFileDialog.FileName = "Select template file";
			resources.ApplyResources(this.openFileDialog, "openFileDialog");
			// 
			// checkBoxShowDifferences
			// 
			resources.ApplyResources(this.checkBoxShowDifferences, "checkBoxShowDifferences");
			this.checkBoxShowDifferences.Name = "checkBoxShowDifferences";
			this.checkBoxShowDifferences.UseVisualStyleBackColor = true;
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "html";
			resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
			// 
			// CompareTemplatesDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkBoxShowDifferences);
			this.Controls.Add(this.buttonCompare);
			this.Controls.Add(this.comboBoxRight);
			this.Controls.Add(this.labelRight);
			this.Controls.Add(this.comboBoxLeft);
			this.Controls.Add(this.labelLeft);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "CompareTemplatesDialog";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labelLeft;
		private System.Windows.Forms.ComboBox comboBoxLeft;
		private System.Windows.Forms.Label labelRight;
		private System.Windows.Forms.ComboBox comboBoxRight;
		private System.Windows.Forms.Button buttonCompare;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.CheckBox checkBoxShowDifferences;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
	}
}
