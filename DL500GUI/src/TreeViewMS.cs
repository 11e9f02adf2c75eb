/*
 * Extends the tree view with multi-selection: Ctrl toggles nodes in and out, Shift adds a range
 * from an anchor node, and a plain selection replaces everything with one node. The selected nodes
 * live in mColl, and their original foreground colors live in mCollColor at the same positions.
 * Selected nodes are painted in the system highlight colors and restored from the saved colors
 * when deselected. OnBeforeSelect handles Ctrl-deselect and sets the anchor, while OnAfterSelect
 * builds the selection. WndProc turns WM_CONTEXTMENU into the OnContextMenu event, passing client
 * coordinates and the node under them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace DL500GUI 
{
    class TreeViewMS : TreeView, IViewMgr
    {
        /// <summary>
        /// Receives the tree, the menu position in client coordinates and the node it applies to,
        /// which can be null.
        /// </summary>
        public delegate void DelegateContextMenu(TreeViewMS treeView, Point point, TreeNode currNode);

        private string name;
        public event DelegateContextMenu OnContextMenu;

        public string Id
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Selected nodes in selection order. mCollColor holds each one's pre-highlight foreground
        /// color at the same index, so every add or remove must update both lists together.
        /// </summary>
        protected ArrayList mColl;
        protected ArrayList mCollColor;
        /// <summary>
        /// Anchor for Shift range selection; it is set on each non-Shift selection and after each
        /// Shift selection.
        /// </summary>
        protected TreeNode mFirstNode;

        /// <summary>
        /// When true, both selection overrides return at once, leaving the lists and the
        /// AfterSelect event untouched.
        /// </summary>
        protected Boolean mAbord;
        private Boolean mBlock;

        /// <summary>
        /// Write-only switch: while true, OnAfterSelect still updates the multi-selection but skips
        /// the base call, so AfterSelect subscribers are not notified.
        /// </summary>
        public Boolean BlockRefreshing
        {
            set { mBlock = value; }
        }

        
        private TreeViewEventHandler mFunAfterSelect;
        /// <summary>
        /// Each assignment subscribes the handler to AfterSelect and remembers it, so the
        /// right-click logic can detach and reattach it.
        /// </summary>
        public TreeViewEventHandler FunAfterSelect
        {
            set
            {
                mFunAfterSelect = value;
                AfterSelect += new TreeViewEventHandler(mFunAfterSelect);
            }
            
        }

        public TreeViewMS()
        {
            mColl = new ArrayList();
            mCollColor = new ArrayList();

            this.MouseClick += new MouseEventHandler(tree_MouseClick);
        }

        void tree_MouseClick(object sender, MouseEventArgs e)
        {
            //...On right click the selection will be set for this node with Control pressed it will be added to the
            //...selection. It will be generate a different Command depending on number of the seleceted nodes.
            if (e.Button == MouseButtons.Right)
            {
                TreeViewMS tree = sender as TreeViewMS;
                TreeNode ndSelect;
                ndSelect = tree.GetNodeAt(e.X, e.Y);
                for (Int32 Ctr = 0; Ctr <= tree.SelectedNodes.Count -1; Ctr++)
				{
                    if (ndSelect != null && ndSelect.Equals(tree.SelectedNodes[Ctr]))
                    {
                        // The list is saved and cleared before the native selection moves, so
                        // OnAfterSelect (seeing no modifier key) finds an empty list and neither
                        // unpaints nor replaces it; the copy is put back afterwards.
                        System.Collections.ArrayList tempNodes = (System.Collections.ArrayList)tree.SelectedNodes.Clone();//save
                        tree.SelectedNodes.Clear();
                        //block the event
                        this.AfterSelect -= new TreeViewEventHandler(mFunAfterSelect);
                        tree.SelectedNode = ndSelect;
                        this.AfterSelect += new TreeViewEventHandler(mFunAfterSelect);
                        tree.SelectedNodes = (ArrayList)tempNodes.Clone();//recover
                        return;
                    }
                }
                // The clicked node is not in the multi-selection, or no node is under the cursor:
                // this is a normal selection, which without modifier keys makes it the only
                // selected node.
                tree.SelectedNode = ndSelect;
                
            }
        }
                
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x7B)			// Trap WM_CONTEXTMENU
            {
                Point pos;
                TreeNode currNode = null;

                pos = new Point();
                // Test if the context menu was created from
                // the mouse or the keyboard.
                if ((int)m.LParam == -1)
                {
                    // A keypress generated the code (e.g. application key)
                    if (this.SelectedNode != null)
                    {
                        // A keyboard-raised menu is placed just below the selected node's bounds;
                        // with no selected node the position stays at (0,0) and the node passed on
                        // is null.
                        Rectangle r = this.SelectedNode.Bounds;
                        pos.X = r.X;
                        pos.Y = r.Y + r.Height;
                    }
                    currNode = this.SelectedNode;
                }
                else
                {
                    // A mouse click generated the code
                    // We have to convert from Screen to Client coordinates
                    pos.Y = (int)m.LParam >> 16;
                    // LParam packs screen coordinates, with the high 16 bits holding Y and the low
                    // 16 bits holding X.
                    pos.X = (int)m.LParam & 0x0000FFFF;
                    pos = this.PointToClient(pos);
                    // Null when the click is not on a node.
                    currNode = this.GetNodeAt(pos);
                }

                // The point we pass is in Client coordinates
                if (OnContextMenu != null)
                    OnContextMenu(this, pos, currNode);

            }

            // Default handling still runs after the event, so the message is not swallowed.
            base.WndProc(ref m);
        }
        
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        public void ClearAll()
        {
            // Colors aren't restored here, since the nodes leave the tree anyway.
            Nodes.Clear();
            mColl.Clear();
            mCollColor.Clear();
        }


        public ArrayList SelectedNodes
        {
            get { return mColl;  }
            set { mColl = value; }
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            if (mAbord)
                return;

            base.OnBeforeSelect(e);
            // A Ctrl-click on an already selected node deselects it here and cancels the native
            // selection change, so OnAfterSelect never runs for it.
            if (Control.ModifierKeys == Keys.Control && mColl.Contains(e.Node))
            {
                e.Cancel = true;
                // Unpainting runs while the node is still in the list, so its saved color is
                // restored too. The index is read before Remove so the matching color entry can be
                // dropped.
                removePaintFromNodes();
                int pos = mColl.IndexOf(e.Node);
                mColl.Remove(e.Node);
                mCollColor.RemoveAt(pos);
                paintSelectedNodes();
                //...Update the selected nodes;
                base.OnAfterSelect(null);
                return;
            }
           // Any selection without Shift moves the range anchor to the target node.
           if (!(Control.ModifierKeys == Keys.Shift))
               mFirstNode = e.Node;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if (mAbord)
                return;

            // Ctrl toggles the node: a new node is added with its current color saved first, and
            // an already listed one is unpainted and removed.
            if (Control.ModifierKeys == Keys.Control)
            {
                if (!mColl.Contains(e.Node))
                {
                    mColl.Add(e.Node);
                    mCollColor.Add(e.Node.ForeColor);
                }
                else
                {
                    removePaintFromNodes();
                    int pos = mColl.IndexOf(e.Node);
                    mColl.Remove(e.Node);
                    mCollColor.RemoveAt(pos);
                }
                paintSelectedNodes();
            }
            else if (Control.ModifierKeys == Keys.Shift)
            {
                // Shift selects from the anchor to the clicked node. Example: an anchor at index 1
                // and a click at index 4 under the same parent add indexes 1 to 4. If one node is
                // an ancestor of the other, the path between them is added. Nodes in unrelated
                // places add just those two.
                Queue colNodes = new Queue();
                TreeNode a = mFirstNode;
                TreeNode b = e.Node;
                bool lastFound = isParent(mFirstNode, e.Node);
                if (!lastFound)
                {
                    // If the clicked node is the ancestor instead, the two are swapped so that a
                    // is always the upper end of the path.
                    lastFound = isParent(b, a);
                    if (lastFound)
                    {
                        TreeNode temp = a;
                        a = b;
                        b = temp;
                    }
                }

                if (lastFound)
                {//..The nodes are on the same branch
                    // Walks from the lower node up to and including a, stopping at a's parent
                    // (null when a is a root). Example: a = R and b = R/X/Y adds Y, X, R.
                    for (TreeNode tmpNode = b; tmpNode != a.Parent; tmpNode = tmpNode.Parent)
                    {
                        if (!mColl.Contains(tmpNode))
                            colNodes.Enqueue(tmpNode);
                    }
                }
                else //Not on the same branch
                    if (a.Parent != null && a.Parent.Nodes.Contains(b))
                    {
                        int iPosTarget = a.Index;
                        int iPosE = b.Index;
                        TreeNode tmp;
                        // Orders the siblings by index so the walk along NextNode runs forward
                        // from the lower index to the higher.
                        if (iPosE < iPosTarget)
                        {
                            // Swap A & B;
                            tmp = a;
                            a = b;
                            b = tmp;
                            iPosTarget = a.Index;
                            iPosE = b.Index;
                        }
                        TreeNode pNode = a;
                        while (iPosTarget <= iPosE)
                        {
                            if (!mColl.Contains(pNode))
                                colNodes.Enqueue(pNode);
                            pNode = pNode.NextNode;
                            iPosTarget++;
                        }
                    }
                    else// The parents are not same or in the same level
                    {
                        if (!mColl.Contains(a))
                            colNodes.Enqueue(a);
                        if (!mColl.Contains(b))
                            colNodes.Enqueue(b);
                    }

                // Nodes already selected were kept out of the queue, so none appears twice in
                // mColl. Their colors are saved before painting overwrites them.
                mColl.AddRange(colNodes);
                foreach (TreeNode tmp in colNodes)
                {
                    mCollColor.Add(tmp.ForeColor);
                }
                paintSelectedNodes();
                // The clicked node becomes the next anchor, so successive Shift clicks extend from
                // the last one.
                mFirstNode = e.Node;
            }
            else
            {
                // A plain selection unpaints and drops the old selection, then lists only this
                // node; that node is not passed through paintSelectedNodes here.
                if (mColl != null && mColl.Count > 0)
                {
                    removePaintFromNodes();
                    mColl.Clear();
                    mCollColor.Clear();
                }
                mColl.Add(e.Node);
                mCollColor.Add(e.Node.ForeColor);
            }
            if (!mBlock)
            {
                base.OnAfterSelect(e);
            }

        }
        
        /// <summary>
        /// True when both are the same node or parentNode appears among childNode's ancestors.
        /// </summary>
        protected static bool isParent(TreeNode parentNode, TreeNode childNode)
        {
            if (parentNode == childNode)
                return true;
            else
            {
                TreeNode tmpNode = childNode;
                bool result = false;
                while (!result && (tmpNode != null))
                {
                    tmpNode = tmpNode.Parent;
                    result = tmpNode == parentNode;
                }
                return result;
            }

        }

        protected void paintSelectedNodes()
        {
            //...At this point the color must be changed; in highlight.
            foreach (TreeNode node in mColl)
            {
                node.BackColor = SystemColors.Highlight;
                node.ForeColor = System.Drawing.SystemColors.HighlightText;
            }
        }

        /// <summary>
        /// Uses the owning tree's background, taken from the first selected node; if that node is
        /// no longer in a tree, nothing is restored.
        /// </summary>
        protected void removePaintFromNodes()
        {
            //...In this function the color must be cleared
            if (mColl.Count == 0)
                return;
            
            TreeNode tNode = (TreeNode)mColl[0];
            if (tNode.TreeView == null)
                return;
            
            Color colBack = tNode.TreeView.BackColor;
            TreeNode node;
            for (int Ctr = 0; Ctr < mColl.Count; Ctr++)
            {
                node = (TreeNode)mColl[Ctr];
                // Relies on mColl and mCollColor staying index-aligned.
                node.ForeColor = (Color)mCollColor[Ctr];
                node.BackColor = colBack;
            }
        }

        #region Implementation of IViewMgr

        public void BuildContextMenu()
        {
        }

        public void RemoveSelction()
        {
           // Empties the node list and the native selection without restoring node colors.
           SelectedNodes.Clear();
           SelectedNode = null;
        }

        public void SelectedPanelChanged(DeviceItemData currentPanel)
        {
            
        }
        #endregion
    }
}
