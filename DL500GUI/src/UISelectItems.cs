using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
	/// <summary>
	/// Base of the two-list pickers: the items on the left can be moved to the selected list on
	/// the right and back. The derived dialogs fill the lists and handle the buttons.
	/// </summary>
	internal partial class UISelectItems : Form
	{
		/// <summary>
		/// One list entry: the values of its row and the text shown for it.
		/// </summary>
		internal class TListItemData
		{
			public ArrayList values;
			public string caption;

			public override string ToString()
			{
				return caption;
			}
		}

		public UISelectItems()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Sets the captions and the arrow images of the buttons.
		/// </summary>
		protected void InitDialog()
		{
			ok.Text = CultureResources.GetString("OK_NAME");
			cancel.Text = CultureResources.GetString("CANCEL_NAME");
			add.Image = new Bitmap(typeof(SystemExplorer), "Resources.right.gif");
			addAll.Image = new Bitmap(typeof(SystemExplorer), "Resources.right_all.gif");
			remove.Image = new Bitmap(typeof(SystemExplorer), "Resources.left.gif");
			remAll.Image = new Bitmap(typeof(SystemExplorer), "Resources.left_all.gif");
		}
	}
}
