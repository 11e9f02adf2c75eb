/*
 * Builds a filter toolbar for a panel's users: from/to index boxes, a name box, a drop-down check
 * list of user groups, and buttons that apply or clear the filter. Each control's Tag carries an
 * SQL condition template with a {0} placeholder for the entered value. Applying or clearing only
 * sends cmiFilter through the action delegate, and mFilteringOn records which happened so
 * GetFilterSelection can describe it. UpdatePanelFilter switches the current panel, reloads its
 * user groups through the stored DbCommand and clears the filter. BuildToolStrip must run first,
 * since the other members use the controls and command it stores.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Drawing;
using System.Windows.Forms;


using DL500.Utilities;
using DL500.Config;
using DL500.DB;
using DL500GUI.Reflection;

namespace DL500GUI
{
    class UserToolStripBuilder : ToolStripBuilder
    {
        #region Members

        /// <summary>
        /// Reads the name, index and id of each user group of one panel; {0} is the panel id.
        /// </summary>
        const String USER_GRP_SQL = "SELECT UGA_NAME, ID_INDEX, ID_USER_GROUP FROM USER_GROUPS WHERE ID_PANEL = {0}";
        PreformDeviceAction mPerformAction;

        DeviceItemData mCurrentPanel;

        ToolStripTextBox mStartIndex;
        ToolStripTextBox mEndIndex;
        ToolStripTextBox mName;
        ToolStripSplitButton mUserGrpSelector;
        ToolStripCheckList mCheckList;

        /// <summary>
        /// Command passed to BuildToolStrip and reused for every user-group query.
        /// </summary>
        System.Data.Common.DbCommand mDbCommand;

        ToolStripButton mClearFilterEventBtn;
        ToolStripButton mFilterEventBtn;

        ToolStrip[] mToolStrips;

        /// <summary>
        /// True after the filter button is pressed and false after clearing; it decides whether
        /// GetFilterSelection lists the filter fields.
        /// </summary>
        Boolean mFilteringOn;

        #endregion

        #region Constructor

        public UserToolStripBuilder()
        {
            mFilteringOn = false;
        }

        #endregion

        #region Overriden Methodes

        public override ToolStrip[] GetToolStrips()
        {
            return mToolStrips;
        }

        public void ClearUserGroupList()
        {
            mCheckList.Clear();
        }

        public DeviceItemData CurrentPanel
        {
            get
            {
                return mCurrentPanel;
            }
        }

        public override ToolStrip[] BuildToolStrip(PreformDeviceAction performActionFun, System.Data.Common.DbCommand dbComm)
        {
            mDbCommand = dbComm;
            mPerformAction = performActionFun;

            ToolStrip toolStrip = new ToolStrip();

            DisableItems();

            //Start index
            mStartIndex = new ToolStripTextBox();
            mStartIndex.Size = new Size(40, 25);
            mStartIndex.Control.MinimumSize = new Size(40, 0);
            // Three digits at most, so an index runs from 0 to 999; the KeyPress handler limits
            // typed keys to digits and backspace.
            mStartIndex.MaxLength = 3;
            // Condition template; the entered start index fills {0}.
            mStartIndex.Tag = "panelusers.ID_INDEX >= {0}";        
            mStartIndex.KeyPress += new KeyPressEventHandler(mStartIndex_KeyPress);
            mStartIndex.TextChanged += new EventHandler(TextChanged);

            ToolStripLabel fromLabel = new ToolStripLabel(CultureResources.GetString("s_from"));
            toolStrip.Items.Add(fromLabel);

            toolStrip.Items.Add(mStartIndex);
            
            //End Index
            mEndIndex = new ToolStripTextBox();
            mEndIndex.Size = new Size(40, 25);
            mEndIndex.Control.MinimumSize = new Size(40, 0);
            mEndIndex.MaxLength = 3;
            // Shares the start box's handlers, so the same digit-only rule and text check apply.
            mEndIndex.KeyPress += new KeyPressEventHandler(mStartIndex_KeyPress);
            mEndIndex.TextChanged += new EventHandler(TextChanged);
            mEndIndex.Tag = "panelusers.ID_INDEX <= {0}"; 

            ToolStripLabel toLabel = new ToolStripLabel(CultureResources.GetString("s_to"));
            toolStrip.Items.Add(toLabel);

            toolStrip.Items.Add(mEndIndex);

            //name
            ToolStripLabel nameLabel = new ToolStripLabel(CultureResources.GetString("s_name") + ":");
            toolStrip.Items.Add(nameLabel);

            mName = new ToolStripTextBox();
            mName.Size = new Size(80, 25);
            mName.Control.MinimumSize = new Size(80, 0);
			mName.MaxLength = 16;
            toolStrip.Items.Add(mName);
            // The name box has no key or text check; its up to 16 characters fill the LIKE
            // pattern's {0}.
            mName.Tag = "(panelusers.USER_NAME LIKE '{0}')";
            //check list
            mCheckList = new ToolStripCheckList();
            // Fixes the list's current size as its minimum so the drop-down host keeps it.
            mCheckList.MinimumSize = mCheckList.Size;
            ToolStripControlHost host = new ToolStripControlHost(mCheckList);
            // Template matching users in any of the checked groups; {0} takes the list of group
            // ids.
            mCheckList.Tag = "Id_paneluser  in (select distinct Id_paneluser from usersUsersGroups where Id_user_group in ({0}))";

            mUserGrpSelector = new ToolStripSplitButton();
            mUserGrpSelector.DisplayStyle = ToolStripItemDisplayStyle.Text;
            mUserGrpSelector.Text = CultureResources.GetString("UM_USER_GROUPS_NAME");
            // The check list is hosted inside the split button's drop-down.
            mUserGrpSelector.DropDownItems.Add(host);
            toolStrip.Items.Add(mUserGrpSelector);

            //Filter Tool Button
            mFilterEventBtn = new ToolStripButton();
            mFilterEventBtn.Tag = "C+F";
            mFilterEventBtn.Image = GlobalData.imageList.Images["filter_color"];
            mFilterEventBtn.ToolTipText = CultureResources.GetString("s_performFiltering");
            mFilterEventBtn.Click += new EventHandler(mFilterEventBtn_Click);
            toolStrip.Items.Add(mFilterEventBtn);

            mClearFilterEventBtn = new ToolStripButton();
            mClearFilterEventBtn.Tag = "C+L";
            mClearFilterEventBtn.Image = GlobalData.imageList.Images["no_filter_color"];
            mClearFilterEventBtn.ToolTipText = CultureResources.GetString("s_clearFilterTip");
            mClearFilterEventBtn.Click += new EventHandler(mClearFilterEventBtn_Click);
            toolStrip.Items.Add(mClearFilterEventBtn);
            // The single strip is kept so GetToolStrips can return it later.
            mToolStrips = new ToolStrip[] { toolStrip };

            return mToolStrips;
        }

        public override void DisableItems()
        {
            
        }
        #endregion

        #region Events

        void mReportBtn_Click(object sender, EventArgs e)
        {
            if (mPerformAction != null)
            {
                mPerformAction(EContextMenuItems.cmiReport, null, sender);
            }
        }

        /// <summary>
        /// Clears a box whose text doesn't convert to an Int32, which catches pasted non-digits
        /// that KeyPress can't block. Example: "12" stays and "1a" is emptied. An empty box also
        /// fails the conversion and is set to empty again.
        /// </summary>
        void TextChanged(object sender, EventArgs e)
        {
            ToolStripTextBox txtBox = sender as ToolStripTextBox;

            try
            {
                Int32 val = Convert.ToInt32(txtBox.Text);
            }
            catch (Exception)
            {
                txtBox.Text = String.Empty;
            }
        
        }

        void mStartIndex_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Lets digits and the backspace character (code 8) through and swallows every other
            // key.
            if (!Char.IsDigit(e.KeyChar))
            {
                if (e.KeyChar != 8)
                {
                    e.Handled = true;
                }
            }
        }

        void mClearFilterEventBtn_Click(object sender, EventArgs e)
        {
            ClearFilter();
        }

        /// <summary>
        /// Empties every field and unchecks all groups, then sends cmiFilter with null text and
        /// sender; the filter button sends the same action with itself as sender.
        /// </summary>
        public override void ClearFilter()
        {
            mFilteringOn = false;

            mStartIndex.Text = "";
            mEndIndex.Text = "";
            mName.Text = "";
            mCheckList.ChangeSelectedList(CheckState.Unchecked);

            if (mPerformAction != null)
            {
                mPerformAction(EContextMenuItems.cmiFilter, null, null);
            }
            
        }

        void mFilterEventBtn_Click(object sender, EventArgs e)
        {
            mFilteringOn = true;
            if (mPerformAction != null)
            {
                mPerformAction(EContextMenuItems.cmiFilter, null, sender);
            }
        }

        #endregion

        #region Interface IToolStripBuilder implementation

        public override void UpdatePanelFilter(DeviceItemData selectedPanel)
        {
            // The panel is stored before UpdateUserGrp, which queries by its id, and the filter is
            // cleared last so the notification sees the new panel and empty fields.
            mCurrentPanel = selectedPanel;
            UpdateUserGrp();
            mClearFilterEventBtn_Click(null, null);
        }

        public override List<String> GetFilterSelection()
        {
            List<String> selectionList = new List<String>();

            // The panel appears in its string form; with no panel set, the value after the colon
            // is empty.
            selectionList.Add(string.Format("{0}: {1}", CultureResources.GetString("PANEL_NAME"), mCurrentPanel));

            if (mFilteringOn)
            {
                selectionList.Add(String.Format("{0} {1}", CultureResources.GetString("s_from"), mStartIndex.Text));
                selectionList.Add(String.Format("{0} {1}", CultureResources.GetString("s_to"), mEndIndex.Text));
                selectionList.Add(String.Format("{0}: {1}", CultureResources.GetString("s_name"), mName.Text));
                selectionList.Add(String.Format("{0}: {1}", CultureResources.GetString("UM_USER_GROUPS_NAME"), mCheckList.GetSelectedCaptions()));
            }
            return selectionList;
        }

        /// <summary>
        /// Returns the column name "ID_PANEL" with the panel's id, or null with -1 when no panel is
        /// set.
        /// </summary>
        public override String GetSelectedPanel(out Int32 panelId)
        {
            String selectedPanelId;

            if (mCurrentPanel != null)
            {
                panelId = mCurrentPanel.Id;
                selectedPanelId = "ID_PANEL";
            }
            else
            {
                panelId = -1;
                selectedPanelId = null;
            }
            return selectedPanelId;
        }

        #endregion

        #region Helpers Functions

        public void UpdateUserGrp()
        {
            List<LocationItemData> lstUserGroup = new List<LocationItemData>();

            // With no current panel, the check list keeps its previous entries.
            if (mCurrentPanel != null)
            {
                String qry = String.Format(USER_GRP_SQL, mCurrentPanel.Id);
                List<Object[]> values = DBMgr.GetArray(mDbCommand, qry);
                foreach (Object[] val in values)
                {
                    // Row columns are name, index and group id, passed to LocationItemData in
                    // reverse order; the casts expect Int32 and String values.
                    lstUserGroup.Add(new LocationItemData(((Int32)val[2]), ((Int32)val[1]), ((String)val[0])));
                }

                mCheckList.UpdateList(lstUserGroup);
            }
        }

        private void OnFilterModified()
        {
            //Call to refresh GUI
            if (mPerformAction != null)
            {
                mPerformAction(EContextMenuItems.cmiFilter, null, null);
            }
        }

        #endregion
    }
}
