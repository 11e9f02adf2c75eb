/*
 * Manages the device tab pages on the left-hand side of the main window, and keeps a dictionary
 * from page id to PanelData next to the TabControl. AddPanel builds each page as a panel that
 * holds a ToolStripContainer, with the toolstrips on top and the view filling the content area. It
 * tags the page with its id so later calls can find it. Lookups that walk the tab pages match the
 * id ignoring case, while GetPanel and the dictionary match it exactly. Pages can swap their view
 * for a text label and back, handle Ctrl-key shortcuts for their toolstrips, and refresh their
 * tree or list view.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using DL500.Panel.Template;
using DL500GUI.Reflection;

namespace DL500GUI
{
    class LeftHandSidePanels
    {
        private TabControl mParentControl;
        /// <summary>
        /// Keyed by page id with the default case-sensitive comparer; filled by AddPanel and
        /// emptied by RemovePanel and Clear.
        /// </summary>
        private Dictionary<string, PanelData> mPanelList;

        private DeviceTreeBuilder mTreeBuilder;

        public LeftHandSidePanels(TabControl parentControl, DeviceTreeBuilder treeBuilder)
        {
            mPanelList = new Dictionary<string, PanelData>();
            mParentControl = parentControl;
            mTreeBuilder = treeBuilder;
        }

        public void Clear()
        {
            mPanelList.Clear();
        }

        /// <summary>
        /// Ids must be unique: Dictionary.Add throws on a duplicate key. The page has already been
        /// added to the tab control by the time that happens.
        /// </summary>
        public TabPage AddPanel(Control View, ToolStrip[] toolStrip, DeviceMenuControlType type, string id, 
            string pageCaption, bool propEditor, ToolStripBuilder tsb)
        {
            // The new page
            TabPage newPage = new TabPage(pageCaption);
            newPage.Tag = id;

            // The page panel
            Panel newPagePanel = new Panel();


            // Add a toolstrip controller - put it inside a panel


            // This will contain individual toolstrips
            ToolStripContainer toolStrips = new ToolStripContainer();

            // Holds references to every control built here, so that the view and toolstrips can be
            // reached later by id.
            PanelData tsc = new PanelData(newPage, newPagePanel, toolStrip, toolStrips, View, type, propEditor, tsb);

            mParentControl.Controls.Add(newPage);

            // Main panel for the device panel - will hold the toolstrip & device view
            newPage.Controls.Add(newPagePanel);
            newPagePanel.Dock = DockStyle.Fill;

            // On this panel we have a panel & toolstrip control
            newPagePanel.Controls.Add(toolStrips);
            toolStrips.Dock = DockStyle.Fill;


            //Add multiple toolstrips to the top of the toolstrip container
            int row = 0;
            if (toolStrip != null)
            {
                foreach (ToolStrip ts in toolStrip)
                {
                    toolStrips.TopToolStripPanel.Controls.Add(ts);
                    // Join puts each toolstrip on its own row, in array order; a null array leaves
                    // the top panel empty.
                    toolStrips.TopToolStripPanel.Join(ts, row);
                    row++;
                }
            }

            toolStrips.ContentPanel.Controls.Add(View);
            View.Dock = DockStyle.Fill;

            // A page whose Tag does not match any key here is unknown to GetPanel.
            mPanelList.Add(id, tsc);

            return newPage;
        }

        // Main view requested
        public bool MainViewPanel(string id)
        {
            // Find the panel
            foreach (TabPage page in mParentControl.TabPages)
            {
                // Assumes every tab page has a non-null Tag; pages made by AddPanel carry their
                // id.
                if (page.Tag.ToString().Equals(id, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Controls[0] is the page panel added in AddPanel.
                    Panel mainPanel = page.Controls[0] as Panel;

                    // A null Tag means AlternativeViewPanel never stored the original container,
                    // so there is nothing to restore.
                    if (mainPanel.Tag == null)
                    {
                        return false;
                    }

                    mainPanel.Controls.RemoveAt(0);

                    // The Tag keeps its value after this restore, so a later AlternativeViewPanel
                    // call takes its replace branch. For example,
                    // AlternativeViewPanel("p1","Busy") stores the container and shows a label;
                    // MainViewPanel("p1") removes the label and re-adds the container.
                    mainPanel.Controls.Add(mainPanel.Tag as Control);

                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Return back an alternative view
        /// </summary>
        public bool AlternativeViewPanel(string id, string text)
        {
            // Find the panel
            foreach (TabPage page in mParentControl.TabPages)
            {
                if (page.Tag.ToString().Equals(id, StringComparison.InvariantCultureIgnoreCase))
                {
                    Panel mainPanel = page.Controls[0] as Panel;

                    // Create the alternative view
                    Label alternativeView = new Label();
                    alternativeView.Text = text;
                    alternativeView.TextAlign = ContentAlignment.MiddleCenter;
                    alternativeView.AutoSize = false;
                    alternativeView.Dock = DockStyle.Fill;

                    // Already got an alternative view? Just replace it
                    if (mainPanel.Tag != null)
                    {
                        mainPanel.Controls.RemoveAt(0);
                        mainPanel.Controls.Add(alternativeView);
                        return true;
                    }

                    ToolStripContainer viewContainer = mainPanel.Controls[0] as ToolStripContainer;
                    // The container is kept in the Tag so MainViewPanel can put it back.
                    mainPanel.Tag = viewContainer;

                    mainPanel.Controls.RemoveAt(0);

                    mainPanel.Controls.Add(alternativeView);

                    return true;
                }
            }

            return false;
        }

        public bool RemovePanel(string id)
        {
            foreach (TabPage page in mParentControl.TabPages)
            {
                if (page.Tag.ToString().Equals(id, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Returning straight after the removal avoids going on with the foreach over a
                    // collection that has just changed.
                    mParentControl.TabPages.Remove(page);

                    // The dictionary key is matched exactly, so an id that differs from the
                    // registered one only in case removes the tab but leaves the entry.
                    mPanelList.Remove(id);

                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// For every registered panel, clears the view's selection and context menu if the view is
        /// an IViewMgr, and lets the panel's ToolStripBuilder disable its items.
        /// </summary>
        public void DisableItems()
        {
            foreach(KeyValuePair<string, PanelData> item in mPanelList)
            {
                PanelData pData = item.Value;               
                
                // Check if the item is a view manager
                IViewMgr viewManager = pData.View as IViewMgr;


                if (viewManager != null)
                {
                    // Reset the context menu
                    viewManager.BuildContextMenu();
                    viewManager.RemoveSelction();
                }

                // Make any toolstrip changes
                if(pData.ToolSB != null)
                {
                    pData.ToolSB.DisableItems();
                }
            }
        }

        public PanelData GetPanel(string id)
        {
            // Returns null for an unknown id, which callers such as RefreshActiveView check for.
            if (mPanelList.ContainsKey(id))
            {
                return mPanelList[id];
            }

            return null;
        }

        /// <summary>
        /// Ctrl+S becomes "C+S" and Ctrl+Delete becomes "Del"; these are compared, ignoring case,
        /// with the string Tags of the items. Toolstrips and items are scanned in order and the
        /// first match wins. Any combination that also holds Alt is ignored.
        /// </summary>
        public bool ExecuteToolStripButtonAction(string id, KeyEventArgs e)
        {
            // Ctrl+letter?
            //  - See if the letter exists in the tag property of an item in a toolstrip
            //  - If it does, execute the click or select the item

            // No id passed, get the active page
            if (id == null)
            {
                id = GetActivePageID();
            }

            if (mPanelList.ContainsKey(id))
            {
      
                if (mPanelList[id].PageToolStrip == null)
                {
                    return false;
                }


                foreach (ToolStrip pageTS in mPanelList[id].PageToolStrip)
                {

                    if (e.Control && e.Alt == false)
                    {
                        
                        // ASCII 65 - 90 = A - Z . Also allow del key
                        if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) || e.KeyCode == Keys.Delete)
                        {
                            string searchFor = "";

                            if (e.KeyCode == Keys.Delete)
                            {
                                searchFor = "Del";
                            }
                            else
                            {
                                // Keys.A to Keys.Z have the values 65 to 90, so the cast gives the
                                // upper-case letter.
                                searchFor = "C+" + (char)e.KeyCode; // Convert into a char
                            }

                            foreach (ToolStripItem item in pageTS.Items)
                            {
                                ToolStripButton tsb = item as ToolStripButton;

                                if (tsb != null)
                                {
                                    string val = tsb.Tag as string;

                                    if (val != null && val.Equals(searchFor, StringComparison.InvariantCultureIgnoreCase) == true)
                                    {
                                        tsb.PerformClick();
                                        return true;
                                    }
                                }
                                else
                                {
                                    // Other controls? need to set focus
                                    string val = item.Tag as string;

                                    if (val != null && val.Equals(searchFor, StringComparison.InvariantCultureIgnoreCase) == true && item.CanSelect == true)
                                    {
                                        item.Select();                                        
                                        // Repaints the toolstrip so the newly selected item is
                                        // shown.
                                        pageTS.Invalidate();
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Get the active tab page id
        /// </summary>
        public string GetActivePageID()
        {
            // Assumes a tab is selected; SelectedIndex -1, as with no pages, makes the indexer
            // throw.
            return mParentControl.TabPages[mParentControl.SelectedIndex].Tag as string;
        }

        /// <summary>
        /// Set the active page id
        /// </summary>
        public void SetActivePageID(string id)
        {

            foreach (TabPage tp in mParentControl.TabPages)
            {
                string tag = tp.Tag as string;

                // This compares with the current culture, unlike the invariant comparisons
                // elsewhere; if nothing matches, the selection is left as it is.
                if (tag.Equals(id, StringComparison.CurrentCultureIgnoreCase) )
                {

                    mParentControl.SelectedTab = tp;

                    return;
                }

            }
        }

        private PanelData GetActivePanel(out string activePageId)
        {
            // Returns null from GetPanel if the active page was never registered.
            activePageId = mParentControl.TabPages[mParentControl.SelectedIndex].Tag as string;

            return GetPanel(activePageId);
        }

        public Control GetActiveViewControl(out string activePageId, out DeviceMenuControlType controlType)
        {
            PanelData pd = GetActivePanel(out activePageId);

            // Expects the active page to be registered, because pd is used without a null check.
            controlType = pd.PanelType;

            return pd.View;
        }

        public Control GetViewControl(string pageId)
        {
            PanelData pd = GetPanel(pageId);

            if (pd != null)
            {
                return pd.View;
            }

            return null;
        }

        /// <summary>
        /// A null pageId means the active page, and an unregistered id does nothing. Tree views are
        /// rebuilt from the given system, panel and database version; list views are refreshed;
        /// other panel types are left alone.
        /// </summary>
        public void RefreshActiveView(int systemId, int panelId, int panelDBVer, string pageId)
        {
            // If we know the page id, find the right panel
            PanelData pd;
            
            if (pageId == null)
            {
                pd = GetActivePanel(out pageId);
            }
            else
            {
                pd = GetPanel(pageId);
            }

            if (pd == null)
            {
                return;
            }

            if (pd.PanelType == DeviceMenuControlType.TreeView)
            {
                TreeViewMS tv = (TreeViewMS)pd.View;
                
                // This wipes away filtering we may have done (such as zone,part types,panels) and
                // therefore rebuilds the filters
                tv.ClearAll();
                mTreeBuilder.BuildTree(tv.Nodes, systemId, panelId, panelDBVer, pageId);
            }
            else if (pd.PanelType == DeviceMenuControlType.ListView)
            {
                VirtualListView lv = pd.View as VirtualListView;

                if (lv != null)
                {
                    lv.RefreshListView();
                }
            }
        }
    }
}
