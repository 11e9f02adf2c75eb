/*
 * Reads a namespaced XML menu description into a dictionary of menu trees keyed by tree id. The
 * constructor only loads the file through the base parser; BuildDeviceTree must be called next to
 * fill mTreeList, and only then do GetTreeNode and GetTreeList return content. BuildDeviceTree
 * walks the top-level tree elements and hands each one's first non-comment child to
 * BuildDeviceSubTree. That method recurses through nested item elements, attaches a TNodeData to
 * each TreeNode's Tag, and numbers items with a counter shared by reference across all trees.
 */
using System;
using DL500.Config;
using System.Xml;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using DL500GUI.Reflection;

namespace DL500GUI
{
    /// <summary>
    /// Used to store menu tree info
    /// </summary>
    internal class MenuTreeData
    {
        private TreeNode menuTree;

        public TreeNode MenuTree
        {
            get { return menuTree; }
            set { menuTree = value; }
        }
        string caption;

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        DeviceMenuControlType controlType;

        public DeviceMenuControlType ControlType
        {
            get { return controlType; }
            set { controlType = value; }
        }

        bool propEditorAssigned;

        public bool PropEditorAssigned
        {
            get { return propEditorAssigned; }
            set { propEditorAssigned = value; }
        }
    }

    /// <summary>
    /// Used to parse XML schema for the content viewer screen
    /// </summary>
    internal class XmlDeviceTreeParser : XmlBaseParser
    {
        /// <summary>
        /// Registered under the ats prefix; if the document's elements use a different namespace
        /// URI, the XPath in BuildDeviceTree selects nothing.
        /// </summary>
        private const string NAME_SPACE = "BridaFen\\ATS\\Downloader";

        /// <summary>
        /// Keyed by each tree element's id attribute; it stays empty until BuildDeviceTree runs.
        /// </summary>
        public Dictionary<string, MenuTreeData> mTreeList;

        public XmlDeviceTreeParser(string FilePath)
            : base(FilePath, NAME_SPACE)
        {
            mTreeList = new Dictionary<string, MenuTreeData>();
        }

        /// <summary>
        /// Build the list of trees and sub-trees
        /// </summary>
        public void BuildDeviceTree()
        {           
            // Passed by ref into every subtree build, so item ids keep counting across all trees
            // instead of restarting at 1 for each tree.
            int menuItemId = 1;
            XmlNodeList nodes;
            // Absolute path: only tree elements directly under a treelist root in the registered
            // namespace are found.
            nodes = mXmlRoot.SelectNodes("/ats:treelist/ats:tree", mNsmgr);
            foreach (XmlNode node in nodes)
            {
                XmlAttributeCollection aCollection = node.Attributes;
                string treeId = null;
                string caption = null;
                string control_type = "";
                // Attribute names match here regardless of case; a missing id leaves treeId null,
                // and the later Add then throws ArgumentNullException.
                foreach (XmlNode nodeA in aCollection)
                {
                    if (nodeA.Name.Equals("id", StringComparison.InvariantCultureIgnoreCase))
                    {
                        treeId = nodeA.InnerText;
                    }
                    else if (nodeA.Name.Equals("caption", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The attribute text is passed to CultureResources.GetString, and its
                        // result is stored as the caption.
                        caption = CultureResources.GetString(nodeA.InnerText);
                    }
                    else if (nodeA.Name.Equals("control_type", StringComparison.InvariantCultureIgnoreCase))
                    {
                        control_type = nodeA.InnerText;
                    }
                }


                MenuTreeData data = new MenuTreeData();
                if (!Enum.IsDefined(typeof(DeviceMenuControlType), control_type))
                {
                    break;
                }
                // IsDefined has already confirmed an exact, case-sensitive enum name, so Parse
                // cannot fail at this point.
                DeviceMenuControlType controlType = (DeviceMenuControlType)Enum.Parse(typeof(DeviceMenuControlType), control_type);
                data.ControlType = controlType;
                data.Caption = caption;

                // ChildNodes counts comment and whitespace nodes too, so a tree whose children are
                // all comments takes this branch but gets no dictionary entry.
                if (node.ChildNodes.Count > 0)
                {
                    TreeNode treeNode = new TreeNode();
                    data.MenuTree = treeNode;

                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.NodeType != XmlNodeType.Comment)
                        {
                            BuildDeviceSubTree(treeNode, childNode, ref menuItemId);
                            // Only the first non-comment child becomes the tree's content, and the
                            // break stops further children; a repeated tree id makes Add throw
                            // ArgumentException.
                            mTreeList.Add(treeId, data);
                            break;
                        }
                    }
                }
                else
                {
                    // A childless tree is still registered, but its MenuTree stays null.
                    mTreeList.Add(treeId, data);
                }
            }
        }
      
        /// <summary>
        /// Get a specified tree
        /// </summary>
        /// <param name="treeId"> the ID of the tree to get</param>
        /// <returns>The tree</returns>
        public TreeNode GetTreeNode(string treeId)
        {
            // Throws KeyNotFoundException for an unknown id and returns null for a tree declared
            // without children.
            return mTreeList[treeId].MenuTree;
        }

        /// <summary>
        /// Get the list of trees stored
        /// </summary>
        /// <returns>the list of trees</returns>
        public Dictionary<string, MenuTreeData> GetTreeList()
        {
            // Returns the parser's own dictionary, so changes made by the caller show up in later
            // GetTreeNode calls.
            return mTreeList;
        }
        /// <summary>
        /// Read the 'additionals' XML section
        /// <additionals> 
        /// <additional paramname="">
        /// <section> 
        /// <paramvalue> x </paramvalue>
        /// <device> x </deivce>
        /// <table> x </table?>
        /// <section>
        /// <additional>
        /// </summary>
        /// <param name="sectionChilds">Sections of data in the XML</param>
        /// <param name="gridList">the list of grid data</param>
        private static void ReadAdditionalsSection(XmlNodeList sectionChilds, out ArrayList gridList)
        {
            // Always assigned, so a null node list yields an empty list rather than null.
            gridList = new ArrayList();

            if (sectionChilds != null)
            {
                AdditionalGridData gridData = null;
                foreach (XmlNode item in sectionChilds)
                {
                    // LocalName ignores any prefix; siblings with other names are skipped.
                    if (item.LocalName == "additional")
                    {
                        gridData = new AdditionalGridData();

                        XmlAttributeCollection tmp = item.Attributes;
                        foreach (XmlNode xNode in tmp)
                        {
                            if (xNode.Name == "paramname")
                            {
                                gridData.FieldName = xNode.InnerText;
                            }
                        }

                        foreach (XmlNode childNode in item.ChildNodes)
                        {
                            if (childNode.LocalName == "section")
                            {
                                // Reset for each section, so a missing paramvalue, device or table
                                // reaches AddDeviceData as null; a repeated element keeps the last
                                // text.
                                object value = null;
                                string table = null, device = null;
                                foreach (XmlNode xNode in childNode.ChildNodes)
                                {
                                    if (xNode.LocalName == "paramvalue")
                                    {
                                        value = xNode.InnerText;
                                    }
                                    else if (xNode.LocalName == "device")
                                    {
                                        device = xNode.InnerText;
                                    }
                                    else if (xNode.LocalName == "table")
                                    {
                                        table = xNode.InnerText;
                                    }
                                }
                                // One call per section element, in document order, all on the same
                                // grid entry.
                                gridData.AddDeviceData(value, device, table);
                            }
                        }

                        gridList.Add(gridData);
                    }
                }
            }
        }

        /// <summary>
        /// Build the data tree
        /// </summary>
        /// <param name="node">The tree node</param>
        /// <param name="nodeList">The list of nodes</param>
        /// <param name="menuItemId">The ID of the menu item</param>
        private void BuildDeviceSubTree(TreeNode node, XmlNode nodeList, ref int menuItemId)
        {
            // nodeList is the XML element for this item and node is the parent TreeNode that
            // receives the new node at the end.
            XmlNodeList nodeChilds = nodeList.ChildNodes;
            if (nodeChilds != null)
            {
                TreeNode node1 = new TreeNode();

                TNodeData nodeData = new  TNodeData();
                XmlAttributeCollection attrCollection = nodeList.Attributes;
                foreach (XmlNode attr in attrCollection)
                {
                    if (attr.Name == "keep_filter_value")
                    {
                        // Convert.ToBoolean accepts true or false in any case; other text throws
                        // FormatException and stops the whole build.
                        nodeData.keepFilterValue = Convert.ToBoolean(attr.InnerText,CultureInfo.InvariantCulture);
                    }
                    else if (attr.Name == "text")
                    {
                        nodeData.text = attr.InnerText;
                    }
                }

                foreach (XmlNode child in nodeChilds)
                {
                    if (child.NodeType != XmlNodeType.Comment)
                    {
                        // Most fields below are set only when the element has text, so an empty
                        // element leaves the field at its default.
                        if (child.LocalName == "caption")
                        {
                            if (child.InnerText.Length > 0)
                            {
                                nodeData.caption = CultureResources.GetString(child.InnerText);
                                // Only captioned items get visible text, which also decides the
                                // SQL branch after the loop.
                                node1.Text = nodeData.caption;
                            }
                        }
                        else if (child.LocalName == "device")
                        {
                            if (child.InnerText.Length > 0)
                            {
                                nodeData.devType = child.InnerText;
                            }
                        }
                        else if (child.LocalName == "key")
                        {
                            if (child.InnerText.Length > 0)
                            {
                                nodeData.keyField = child.InnerText;
                            }
                        }
                        else if (child.LocalName == "readkey")
                        {
                            if (child.InnerText.Length > 0)
                            {
                                nodeData.readKeySQL = child.InnerText;
                            }
                            // The readkey attributes are read even when the element's text is
                            // empty.
                            XmlAttributeCollection attrCollection1 = child.Attributes;
                            foreach (XmlNode attr in attrCollection1)
                            {
                                if (attr.Name == "fields")
                                {
                                    nodeData.extFieldNames = attr.InnerText;
                            }
                                else if (attr.Name == "keyname")
                                {
                                    nodeData.extKeyName =  attr.InnerText;
                        }
                    }

                        }
                        else if (child.LocalName == "descr")
                        {
                            if (child.InnerText.Length > 0)
                            {
                                nodeData.descrField = child.InnerText;
                            }
                        }
                        else if (child.LocalName == "enum_name")
                        {
                            if (child.InnerText.Length > 0)
                            {
                                nodeData.descrEnum = child.InnerText;
                            }
                        }
                        else if (child.LocalName == "table")
                        {
                            if (child.InnerText.Length > 0)
                            {
                                nodeData.tableName = child.InnerText;
                            }
                        }
                        else if (child.LocalName == "sort")
                        {
                            if (child.InnerText.Length > 0)
                            {
                                nodeData.sortField = child.InnerText;
                            }
                        }
                        else if (child.LocalName == "filter-field")
                        {
                            if (child.InnerText.Length > 0)
                            {
                                nodeData.filterField = child.InnerText;
                            }
                        }
                        else if (child.LocalName == "additionals")
                        {
                            // The out argument writes straight into the field, so a second
                            // additionals element replaces the first list.
                            ReadAdditionalsSection(child.ChildNodes, out nodeData.gridDataList);
                        }
                        else if (child.LocalName == "context-menu")
                        {
                            XmlNodeList data = child.ChildNodes;
                            if (data != null)
                            {
                                // A new list is created for each context-menu element, with one
                                // entry per child node's text in document order.
                                nodeData.contextMenuItems = new System.Collections.ArrayList();
                                foreach (XmlNode item in data)
                                {
                                    nodeData.contextMenuItems.Add(item.InnerText);
                                }
                            }
                        }
                        else if (child.LocalName.Equals("read-cash-sql",StringComparison.InvariantCultureIgnoreCase))
                        { 
                            nodeData.readCashSQL = child.InnerText;
            }
                        else if (child.LocalName.Equals("read-sql", StringComparison.InvariantCultureIgnoreCase))
                        { 
                            nodeData.readSQL = child.InnerText;
        }
                        else if (child.LocalName == "item")
                        {
                            // The recursion runs before this item takes its own id, so ids come
                            // out in post-order: for an item with two child items starting at 1,
                            // the children get 1 and 2 and the parent gets 3.
                            BuildDeviceSubTree(node1, child, ref menuItemId);
                }
                    }

                }

                // A caption-less item builds its filter query from the gathered fields. Example:
                // table T, key K, sort S, no descr and filter field F gives the select list T.K,
                // T.S, the condition F = {0} and the sort field S.
                if (nodeData.caption == null)
                {
                    ArrayList selList = new ArrayList();
                    selList.Add(nodeData.tableName + "." + nodeData.keyField);
                    selList.Add(nodeData.tableName + "." + nodeData.sortField);
                    if (nodeData.descrField != null)
                    {
                        selList.Add(nodeData.tableName + "." + nodeData.descrField);
                    }
                    ArrayList orderList = new ArrayList();
                    orderList.Add(nodeData.tableName + "." + nodeData.sortField);

                    // For the panel device type, compared regardless of case, the condition gets a
                    // second placeholder, e.g. F = {0} AND ID_INDEX = {1}.
                    if (nodeData.devType.Equals(GlobalData.panelDevice, StringComparison.InvariantCultureIgnoreCase))
                    {
                        nodeData.filterSQL = SqlCommandBuilder.BuildSelectSQLCommand(nodeData.tableName, selList,
                                                                        nodeData.filterField + " = {0} AND ID_INDEX = {1}", nodeData.sortField);
                    }
                    else
                    {
                        nodeData.filterSQL = SqlCommandBuilder.BuildSelectSQLCommand(nodeData.tableName, selList,
                                                                        nodeData.filterField + " = {0}", nodeData.sortField);
                    }
                }
                // Post-increment: this item keeps the current counter value, and the next item
                // built anywhere gets the following number.
                nodeData.itemUniqueId = menuItemId++;
                node1.Tag = nodeData;

                // Appended after all of its own children are built, so sibling order in the tree
                // matches document order.
                node.Nodes.Add(node1);
            }
        }
    }
}
