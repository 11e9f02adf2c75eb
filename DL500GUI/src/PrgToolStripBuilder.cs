/*
 * Builds a one-strip toolbar for a device list with a New button and a free-text filter, and
 * routes both through the action delegate stored at build time. Clicking New sends cmiNew, and
 * every change to the filter text sends cmiFilter with the current text, so filtering follows each
 * keystroke without a separate button. BuildToolStrip must run before EnableNewBtn or
 * DisableItems, since both use the button it creates.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Drawing;
using System.Windows.Forms;
using System.Data.Common;

using DL500.Config;
using DL500.DB;
using DL500GUI.Reflection;

namespace DL500GUI
{
    class PrgToolStripBuilder : ToolStripBuilder
    {
        #region Members

        //New btb
        ToolStripButton newButton;

        //Filter controls
        ToolStripTextBox filterBox;
        ToolStripSeparator separator ;
        ToolStripLabel filterText;

        //Tool strips
        ToolStrip[] mToolStrips;

        /// <summary>
        /// Callback supplied to BuildToolStrip; both event handlers skip their work while it is
        /// null.
        /// </summary>
        PreformDeviceAction mPerformAction;

        #endregion

        #region Constructor

        public PrgToolStripBuilder()
        {
        }

        #endregion

        #region Overriden Methodes

        /// <summary>
        /// Only valid after BuildToolStrip has created the button. It sets the state directly,
        /// without consulting the security rights checked in BuildToolStrip and DisableItems.
        /// </summary>
        public void EnableNewBtn(bool enable)
        {
            newButton.Enabled = enable;
        }

        public override ToolStrip[] BuildToolStrip(PreformDeviceAction performActionFun, DbCommand dbComm)
        {
            mPerformAction = performActionFun;
            ToolStrip toolStrip = new ToolStrip();

            //New 
            int i = GlobalData.imageList.Images.IndexOfKey("New");
            // The "New" key must exist in the shared image list: IndexOfKey returns -1 for a
            // missing key and the indexer then throws.
            Image myImage = GlobalData.imageList.Images[i];
            newButton = new ToolStripButton(myImage);
            newButton.ToolTipText = CultureResources.GetString("NEW_PANEL_TOOLTIP");
            newButton.Name = GlobalData.addNewRecBtnName;

            //Adding shortcut tag
            newButton.Tag = "C+N";

            newButton.Click += new EventHandler(newButton_Click);
            // The security rights for the panel device decide whether creating a record is
            // allowed; if not, the button is still shown but disabled.
            if (!GlobalData.mSecurityRights.GetStatus(GlobalData.panelDevice,EContextMenuItems.cmiNew.ToString()))
                newButton.Enabled = false;
            toolStrip.Items.Add(newButton);
            
            //Filter
            this.separator = new ToolStripSeparator();
            this.filterText = new ToolStripLabel(CultureResources.GetString("FILTER_NAME"));
            this.filterBox = new ToolStripTextBox();
			
            this.filterBox.Tag = "C+F";
            this.filterBox.ToolTipText = CultureResources.GetString("FILTER_NAME");
            this.filterBox.TextChanged += new EventHandler(filterBox_TextChanged);
            // The filter text is capped at 100 characters, and the hosted text box is kept at
            // least 100 pixels wide.
            this.filterBox.MaxLength = 100;
            this.filterBox.Control.MinimumSize = new Size(100, 0);
            toolStrip.Items.Add(this.separator);
            toolStrip.Items.Add(this.filterText);
            toolStrip.Items.Add(this.filterBox); 
                        
            toolStrip.TabStop = true;
            mToolStrips = new ToolStrip[] { toolStrip };

            return mToolStrips;
        }

        #endregion

             #region Events

        void filterBox_TextChanged(object sender, EventArgs e)
        {
            ToolStripTextBox txtBox = sender as ToolStripTextBox;
            if (mPerformAction != null)
            {
                // Sends the whole current text rather than the change, so each call carries the
                // full filter; an emptied box sends an empty string.
                mPerformAction(EContextMenuItems.cmiFilter, txtBox.Text, sender);

            }
        }

        private void newButton_Click(object sender, EventArgs e)
        {
            // Raise context menu event
            if (mPerformAction != null)
            {
                mPerformAction(EContextMenuItems.cmiNew, null, sender);
            }
        }

        #endregion

        #region Interface IToolStripBuilder implementation

        /// <summary>
        /// This builder keeps no filter summary, panel selection or strip list: these queries
        /// answer null (panel id 0), and the panel-related calls do nothing.
        /// </summary>
        public override List<String> GetFilterSelection()
        {
            return null;
            }

        public override String GetSelectedPanel(out Int32 panelId)
        {
            panelId = 0;
            return null;
        }

        public override void ClearFilter()
        {
            
        }

        public override void UpdatePanelFilter(DeviceItemData selectedPanel)
        {

        }

        public override void DisableItems()
        {
            // Repeats only the disabling half of the build-time check; it never re-enables the
            // button.
            if (!GlobalData.mSecurityRights.GetStatus(GlobalData.panelDevice, EContextMenuItems.cmiNew.ToString()))
                newButton.Enabled = false;
        }
        public override ToolStrip[] GetToolStrips()
        {
            return null;
        }
        #endregion
    }
}
