/*
 * Builds the WinForms device tree by walking a template tree taken from XmlDeviceTreeParser.
 * Template nodes that have a caption become fixed folder nodes. Template nodes without a caption
 * are filled from database rows, one tree node per row. ProcessNode recurses through the template.
 * It fills each node's SQL filter with the parent row's key or the inherited filter value, and it
 * stores on each node a TMenuNodeData that later calls use. RefreshTreeNodeChilds rebuilds one
 * level of a folder from the SQL stored on it, and ChangeIcons updates the warning and sync
 * bullets of nodes already built. BuildItemDescription forms the node captions for both
 * ProcessNode and RefreshTreeNodeChilds.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;

using DL500.Config;
using DL500.DB;
using DL500GUI.Reflection;

namespace DL500GUI
{
    class DeviceTreeBuilder
    {
        XmlDeviceTreeParser mXmlDeviceTreeParser;
        System.Collections.ArrayList mMenuAccessRight;
        TreeNode mProgrTreeNode;
        int mSystemId;
        DbCommand mDbComm;
        /// <summary>
        /// Passed to BuildItemDescription to resolve description enums. It is set through
        /// TypeBuilder, which has to happen before BuildTree when the templates use descrEnum.
        /// </summary>
        TypeMaker mTypeMaker;

        public DeviceTreeBuilder(XmlDeviceTreeParser menuTreeParser, DbCommand dbComm)
        {
            mXmlDeviceTreeParser = menuTreeParser;
            mDbComm = dbComm;
        }

        public TypeMaker TypeBuilder
        {
            set { mTypeMaker = value; }
        }



        /// <summary>
        /// Asks the parser to build its device tree from the XML schema.
        /// </summary>
        void ReadTreeSchema()
        {

            mXmlDeviceTreeParser.BuildDeviceTree();
            
        }



        /// <summary>
        /// Returns the template data of the first child under the section root. The section must
        /// have at least one child, or Nodes[0] throws.
        /// </summary>
        public TNodeData GetTreeData(string treeSection)
        {
            mProgrTreeNode = mXmlDeviceTreeParser.GetTreeNode(treeSection);
            TNodeData data = mProgrTreeNode.Nodes[0].Tag as TNodeData;

            return data;
        }

        /// <summary>
        /// Each top-level template node starts with no current parent node. SystemID becomes the
        /// filter parameter of the first SQL queries, and panelIndex is used as their second
        /// parameter.
        /// </summary>
        public void BuildTree(TreeNodeCollection nodeCollection, int SystemID, int panelIndex, int panelDBVer, string treeSection)
        {
            mProgrTreeNode = mXmlDeviceTreeParser.GetTreeNode(treeSection);
            mMenuAccessRight = new System.Collections.ArrayList();
            mSystemId = SystemID;
            
            for (int i = 0; i < mProgrTreeNode.Nodes.Count; i++)
            {
                TreeNode currentNode = null;
                ProcessNode(mProgrTreeNode.Nodes[i], ref currentNode, nodeCollection, SystemID, panelIndex, panelDBVer);
            }

            return;
        }


        /// <summary>
        /// Updates the bullet icons of every data node of type devType anywhere below nodes. Nodes
        /// that match a filter record get the warning bullet, and the others get a sync bullet.
        /// </summary>
        public void ModifyIcons( TreeNodeCollection nodes, List<FilterRecord> filterList, string devType, DbCommand dbCommand )
        {
            ChangeIcons( nodes, filterList, devType, dbCommand );
        }

        void ChangeIcons( TreeNodeCollection nodes, List<FilterRecord> filterList, string devType, DbCommand dbCommand )
        {
            TMenuNodeData data;
            bool updated;

            foreach( TreeNode node in nodes )
            {
                updated = false;
                data = node.Tag as TMenuNodeData;
                // Only data nodes (those with a row key) of the requested type are changed. Folder
                // nodes have a null devKeyValue and are skipped, but their children are still
                // visited below.
                if ( data.menuTemplate.devType != null && data.menuTemplate.devType.Equals( devType, StringComparison.InvariantCultureIgnoreCase )
                    && data.devKeyValue.HasValue )
                {
                    foreach ( FilterRecord filter in filterList )
                    {
                        // A filter record matches when its panel id equals the node's filter
                        // parameter and its index equals the row's sort value. The first match
                        // wins.
                        if ( Convert.ToInt32(data.filterParam) == filter.panelId && data.devKeyValue.HasValue
                            && data.sortFieldValue == filter.filterIndex )
                        {
                            node.ImageIndex = GlobalData.imageList.Images.IndexOfKey( "BulletWarning" );
                            node.SelectedImageIndex = GlobalData.imageList.Images.IndexOfKey( "BulletWarning" );
                            updated = true;
                            break;
                        }
                    }
                    if ( !updated )
                    {

                        // Without a warning, the node shows whether the SyncTableMgr record for
                        // this panel, type and index is synchronized.
                        if ( !SyncTableMgr.IsItemSynchronized( (int)data.filterParam, data.menuTemplate.devType, data.sortFieldValue, dbCommand ) )
                        {
                            node.ImageIndex = GlobalData.imageList.Images.IndexOfKey( "BulletUnsync");
                            node.SelectedImageIndex = GlobalData.imageList.Images.IndexOfKey( "BulletUnsync" );
                        }
                        else{
                            node.ImageIndex = GlobalData.imageList.Images.IndexOfKey("Bullet");
                            node.SelectedImageIndex = GlobalData.imageList.Images.IndexOfKey("Bullet");
                        }
                    }
                }
                // The walk is recursive and depth-first, so nested folders are covered.
                if ( node.Nodes.Count > 0 )
                {
                    ChangeIcons( node.Nodes, filterList, devType, dbCommand );
                }
            }
        }

        /// <summary>
        /// Rebuilds only the direct children of a folder node. It uses the fillSQLFilter and
        /// childMenuTemplate that ProcessNode stored on it, so the node must be a folder that was
        /// filled that way. The rebuilt rows get no grandchildren and no readKey data.
        /// </summary>
        public static void RefreshTreeNodeChilds( TreeNode treeNode, DbCommand dbComm, TypeMaker typeMaker )
        {
            if (treeNode.Nodes != null)
            {
                treeNode.Nodes.Clear();
            }

            TMenuNodeData nodeData = (TMenuNodeData)treeNode.Tag;
            List<object[]> valueList = DBMgr.GetArray(dbComm, nodeData.fillSQLFilter);
            string str;
            TMenuNodeData customnodeData;
            string descrString = null;
            int imIndex;

            TreeNode childTreeNode;

            foreach (object[] dataObj in valueList)
            {
                str = "";

                customnodeData = new TMenuNodeData();
                // The result columns are reached by the positions in EFieldsTypeTurn, so the fill
                // SQL must return the key, sort and description columns in that order.
                customnodeData.sortFieldValue = (int)dataObj[Convert.ToInt32(EFieldsTypeTurn.ftSort, CultureInfo.InvariantCulture)];
                descrString = null;
                if (nodeData.childMenuTemplate.descrField != null)
                {
                    descrString = dataObj[Convert.ToInt32(EFieldsTypeTurn.ftDescription, CultureInfo.InvariantCulture)].ToString();
                }
                else
                    descrString = null;

                str = BuildItemDescription(nodeData.childMenuTemplate, descrString, (int)dataObj[Convert.ToInt32(EFieldsTypeTurn.ftSort, CultureInfo.InvariantCulture)], typeMaker);

                // When the template uses an enum description, rows whose index has no enum name
                // come back as null and are left out of the tree.
                if ( nodeData.childMenuTemplate.descrEnum == null || str != null )
                {
                    imIndex = GlobalData.imageList.Images.IndexOfKey("Bullet");

                    // UserGrpDev rows always get the empty bullet. Other rows get the unsync
                    // bullet when SyncTableMgr reports them as not synchronized.
                    if (!nodeData.childMenuTemplate.devType.Equals("UserGrpDev", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if ( !SyncTableMgr.IsItemSynchronized( (int)nodeData.filterParam, nodeData.childMenuTemplate.devType, customnodeData.sortFieldValue, dbComm ) )
                        {
                            if ( imIndex != GlobalData.imageList.Images.IndexOfKey( GlobalData.panelDevice ) )
                                imIndex = GlobalData.imageList.Images.IndexOfKey( "BulletUnsync" );
                        }
                    }
                    else
                    {
                        imIndex = GlobalData.imageList.Images.IndexOfKey("BulletEmpty");
                    }

                    childTreeNode = new TreeNode(str, imIndex, imIndex);
                    customnodeData.devKeyValue = Convert.ToInt32(dataObj[Convert.ToInt32(EFieldsTypeTurn.ftKey, CultureInfo.InvariantCulture)], CultureInfo.InvariantCulture);
                    customnodeData.filterParam = nodeData.filterParam;
                    customnodeData.menuTemplate = nodeData.childMenuTemplate;
                    childTreeNode.Tag = customnodeData;
                    treeNode.Nodes.Add(childTreeNode);
                }
            }
        }

        /// <summary>
        /// Fills the parameters of readKey with values from paramList and returns the same values
        /// keyed by the names in extParams. Pairing is by position. For example, with readKey
        /// tokens "T.ID" and "P.ID" and extParams "A,B", the result is {A: value of T.ID, B: value
        /// of P.ID}.
        /// </summary>
        private static ListDictionary PrepareSQL(ref string readKey, Dictionary<string, int> paramList, string extParams)
        {
            ListDictionary listEntry = new ListDictionary();
            char[] charArray = new char[] { ',' };
            // Splits into at most 10 parts. Each token needs a matching name at the same position,
            // or the extParm[i] lookup fails.
            string[] extParm = extParams.Split(charArray, 10);

            // Each token must be a key in paramList, or the dictionary lookup throws
            // KeyNotFoundException.
            ArrayList arrTokens = SqlCommandBuilder.GetParam(readKey);
            object[] parmArray = new object[paramList.Count];

            for (int i = 0; i < arrTokens.Count; i++)
            {
                parmArray[i] = paramList[arrTokens[i].ToString()];
                listEntry.Add(extParm[i], paramList[arrTokens[i].ToString()]);
            }
            // Substitutes the collected values into readKey in place. The caller's field therefore
            // ends up holding runnable SQL.
            SqlCommandBuilder.SetParams(ref readKey, parmArray);

            return listEntry;
        }

        /// <summary>
        /// treeType must be a key of the parser's tree list, or the lookup throws. The template is
        /// then searched for the first node whose devType matches nodeType.
        /// </summary>
        public TNodeData GetTreeNodeByType(string treeType, string nodeType)
        {
            TreeNode tNode = mXmlDeviceTreeParser.GetTreeList()[treeType].MenuTree;

            return GetNodeData(tNode, nodeType);
        }

        /// <summary>
        /// Pre-order depth-first search. Each child is checked before its own descendants and
        /// before its later siblings, and null is returned when nothing matches.
        /// </summary>
        private TNodeData GetNodeData(TreeNode node, string nodeType)
        {
            TNodeData data;

            foreach (TreeNode childNode in node.Nodes)
            {
                data = (TNodeData)childNode.Tag;

                if ( data.devType != null && data.devType.Equals(nodeType, StringComparison.InvariantCultureIgnoreCase) )
                {
                    return data;
                }
                if ( childNode.Nodes.Count > 0 )
                {
                    data = GetNodeData(childNode, nodeType);
                    if (data != null)
                        return data;
                }
            }

            return null;
        }

        public Dictionary<string, MenuTreeData> GetTreeList()
        {
            return mXmlDeviceTreeParser.GetTreeList();
        }


        /// <summary>
        /// Builds the tree nodes for one template node under nodeCollection. currentNode is the
        /// tree node built for the parent template, or null at the top level. param is the filter
        /// value passed down from the parent: the system id at the top, then either a row key or an
        /// inherited value.
        /// </summary>
        private void ProcessNode( TreeNode dataNode, ref TreeNode currentNode, TreeNodeCollection nodeCollection,
                                    object param, int panelIndex, int panelDBVer )
        {
            TNodeData nodeData = (TNodeData)dataNode.Tag;
            string sqlFilter = nodeData.filterSQL;
            int sqlParamsCount;
            object[] param2;
            TMenuNodeData menuData;
            int imIndex;
            List<object[]> valueList;
            string str;
            TMenuNodeData customnodeData;
            string descrString;
            TreeNode childTreeNode;
            int loopParamsCount;
            Dictionary<string, int> keyValueList;
            object filterValue;
            int imgIndex;
            TreeNode treeNode;
            TMenuNodeData tempMenuData;


            // A template node without a caption is a data node. It produces one tree node per row
            // returned by its filter SQL.
            if (nodeData.caption == null)
            {
                sqlParamsCount = SqlCommandBuilder.CountParameters( nodeData.filterSQL );
                if (sqlParamsCount > 0)
                {
                    // With one parameter, only param is used. With more, param and panelIndex fill
                    // the first two positions.
                    if (sqlParamsCount == 1)
                    {
                        SqlCommandBuilder.SetParams(ref sqlFilter, param, 0);
                    }
                    else
                    {
                        param2 = new object[sqlParamsCount];
                        param2[0] = param;
                        param2[1] = panelIndex;

                        SqlCommandBuilder.SetParams(ref sqlFilter, param2);
                    }

                    if (currentNode != null)
                    {
                        menuData = (TMenuNodeData)currentNode.Tag;

                        // When the parent is a folder, the filled SQL and this template are stored
                        // on it so RefreshTreeNodeChilds can rebuild its children later. Data
                        // parents are left unchanged.
                        if (!menuData.devKeyValue.HasValue)
                        {
                            menuData.fillSQLFilter = sqlFilter;
                            menuData.menuTemplate.keyField = nodeData.keyField;
                            menuData.menuTemplate.descrField = nodeData.descrField;
                            menuData.childMenuTemplate = nodeData;
                            menuData.menuTemplate.tableName = nodeData.tableName;
                            menuData.menuTemplate.sortField = nodeData.sortField;
                            menuData.menuTemplate.filterField = nodeData.filterField;
                            menuData.menuTemplate.gridDataList = nodeData.gridDataList;
                            currentNode.Tag = menuData;
                        }
                    }
                }
                

                // The panel device keeps its own icon for every row. Other types get a bullet
                // chosen per row below.
                imIndex = GlobalData.imageList.Images.IndexOfKey("Bullet");

                // If it's panel device set the icon of device
                if (nodeData.devType.Equals(GlobalData.panelDevice, StringComparison.InvariantCultureIgnoreCase))
                {
                    imIndex = GlobalData.imageList.Images.IndexOfKey(GlobalData.panelDevice);
                }
                
                valueList = DBMgr.GetArray(mDbComm, sqlFilter);

                foreach (object[] dataObj in valueList)
                {
                    str = "";

                    customnodeData = new TMenuNodeData();
                    customnodeData.sortFieldValue = (int)dataObj[Convert.ToInt32(EFieldsTypeTurn.ftSort, CultureInfo.InvariantCulture)];
                    descrString = null;
                    if (nodeData.descrField != null)
                    {
                        descrString = dataObj[Convert.ToInt32(EFieldsTypeTurn.ftDescription, CultureInfo.InvariantCulture)].ToString();
                    }
                    else
                        descrString = null;

                    // The caption is the enum name and/or the description, and the row's sort
                    // value serves as the index.
                    str = BuildItemDescription( nodeData, descrString, (int)dataObj[Convert.ToInt32(EFieldsTypeTurn.ftSort, CultureInfo.InvariantCulture)], mTypeMaker);

                    // check if we can enumerate
                    if ( nodeData.descrEnum == null || str != null )
                    {
                        // For non-panel rows, the bullet is chosen again for each row, because
                        // imIndex carries over from the previous row.
                        if (imIndex != GlobalData.imageList.Images.IndexOfKey(GlobalData.panelDevice))
                        {
                            if (!nodeData.devType.Equals("UserGrpDev", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // param is cast to int here, so the filter value passed down must
                                // be a boxed int.
                                if (!SyncTableMgr.IsItemSynchronized((int)param, nodeData.devType, customnodeData.sortFieldValue, mDbComm))
                                {
                                    imIndex = GlobalData.imageList.Images.IndexOfKey("BulletUnsync");
                                }
                                else
                                {
                                    imIndex = GlobalData.imageList.Images.IndexOfKey("Bullet");
                                }
                            }
                            else
                            {
                                imIndex = GlobalData.imageList.Images.IndexOfKey("BulletEmpty");
                            }
                        }
                        childTreeNode = new TreeNode(str, imIndex, imIndex);
                        customnodeData.menuTemplate = nodeData;

                        customnodeData.devKeyValue = Convert.ToInt32(dataObj[Convert.ToInt32(EFieldsTypeTurn.ftKey, CultureInfo.InvariantCulture)], CultureInfo.InvariantCulture);
                        customnodeData.filterParam = param;

                        // When the template has readKeySQL, it is filled from two keys: this row's
                        // key under "table.keyField" and the parent node's key under its own table
                        // and key field. The parent must therefore be a data node with a key, or
                        // the cast of its null key throws.
                        if (customnodeData.menuTemplate.readKeySQL != null)
                        {
                            customnodeData.fillReadKeySQL = customnodeData.menuTemplate.readKeySQL;

                            tempMenuData = (TMenuNodeData)currentNode.Tag;

                            loopParamsCount = SqlCommandBuilder.CountParameters(customnodeData.menuTemplate.readKeySQL);
                            if (loopParamsCount > 0)
                            {
                                keyValueList = new Dictionary<string, int>();

                                keyValueList.Add( customnodeData.menuTemplate.tableName + "." + customnodeData.menuTemplate.keyField, (int)customnodeData.devKeyValue );
                                keyValueList.Add(tempMenuData.menuTemplate.tableName + "." + tempMenuData.menuTemplate.keyField, (int)tempMenuData.devKeyValue);
                                customnodeData.extKeys = PrepareSQL(ref customnodeData.fillReadKeySQL, keyValueList,
                                    customnodeData.menuTemplate.extFieldNames);
                            }
                        }
                        childTreeNode.Tag = customnodeData;

                        nodeCollection.Add(childTreeNode);

                        filterValue = null;
                        if (dataNode.Nodes.Count > 0)
                        {
                            // Child templates are filtered by either the value this node received
                            // (keepFilterValue) or this row's key, so nested lists can stay scoped
                            // to the panel or narrow to this row.
                            if (nodeData.keepFilterValue )
                            {
                                filterValue = param;
                            }
                            else
                            {
                                filterValue = customnodeData.devKeyValue;
                            }

                            // Each child template is processed with the new row node as its
                            // parent.
                            foreach (TreeNode node in dataNode.Nodes)
                            {
                                ProcessNode(node, ref childTreeNode, childTreeNode.Nodes, filterValue, panelIndex, panelDBVer);
                            }
                        }

                    }
                }
            }
            else
            {

                // Folder nodes use the icon keyed by their devType, or "Folder" when they have
                // none. IndexOfKey gives -1 when the key is missing from the image list.
                imgIndex = GlobalData.imageList.Images.IndexOfKey("Folder" );
                if (nodeData.devType != null)
                {
                    imgIndex = GlobalData.imageList.Images.IndexOfKey(nodeData.devType);
                    // Whole subtrees are left out for older panel databases: TriggerDev below
                    // version 11 and FobDev below version 18.
                    if (panelDBVer < 11 && nodeData.devType.Equals("TriggerDev",StringComparison.InvariantCultureIgnoreCase))
                    {
                        return;
                    }
					
                    if ( panelDBVer < 18 && nodeData.devType.Equals( "FobDev", StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        return;
                    }
                }
                else if (panelDBVer < 15 && nodeData.caption.Equals( CultureResources.GetString( "CALENDAR_NAME" ), StringComparison.InvariantCultureIgnoreCase ))
                {
                    // A calendar folder without a devType is left out below version 15. The match
                    // uses the localized caption.
                    return;
                }

                treeNode = new TreeNode(dataNode.Text, imgIndex, imgIndex);
                tempMenuData = new TMenuNodeData();

                // A null key marks this node as a folder. ProcessNode and ChangeIcons use that to
                // tell folders from data nodes.
                tempMenuData.devKeyValue = null;
                tempMenuData.menuTemplate = nodeData;
                tempMenuData.filterParam = param;
                treeNode.Tag = tempMenuData;
                treeNode.NodeFont = new Font(new FontFamily(GenericFontFamilies.SansSerif), 8f, FontStyle.Bold);

                nodeCollection.Add(treeNode);

                // Children of a folder inherit the folder's own filter value unchanged.
                if (dataNode.Nodes.Count > 0)
                {
                    foreach (TreeNode node in dataNode.Nodes)
                    {
                        ProcessNode( node, ref treeNode, treeNode.Nodes, param, panelIndex, panelDBVer );
                    }
                }

            }
        }

        /// <summary>
        /// Returns null when the enum has no member for index or when any exception is thrown.
        /// Otherwise it returns the caption, which may be empty when the template has neither
        /// descrEnum nor descrField.
        /// </summary>
        public static string BuildItemDescription(TNodeData tmpNodeData, string name, int index, TypeMaker typeMaker)
        {
            try
            {
                TMenuNodeData cloneNodeData;
                cloneNodeData = new TMenuNodeData();
                string str = "";

                if (tmpNodeData.descrEnum != null)
                {
                    Type enumType = typeMaker.GetDefType(tmpNodeData.descrEnum);
                    string enumName = Enum.GetName( enumType, index );
                    if ( enumName == null )
                    {
                        return null;
                    }
                    // The enum name keeps a trailing space, which carries into the combined
                    // caption below.
                    str = String.Format("{0} ", Enum.GetName(enumType, index));
                }

                if (tmpNodeData.descrField != null)
                {
                    if (str.Length > 0)
                    {
                        // With an enum and a description, for example index 3, enum name "Door"
                        // and name "Front", the result is "3. Door  - Front", with two spaces from
                        // the trailing space. Without an enum, the result is "3. Front".
                        str = String.Format("{0}. {1} - {2}", index, str, name);
                    }
                    else
                        str += String.Format("{0}. {1}", index, name);
                }
                return str;
            }
            catch ( Exception )
            {
                // When descrEnum is null, callers still create a node for this null result, and it
                // has no text.
                return null;
            }
        }
    }
}
