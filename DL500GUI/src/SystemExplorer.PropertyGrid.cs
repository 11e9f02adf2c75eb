/*
 * Loads the database records behind the selected device tree nodes into property grid pages, and
 * writes edits made in those grids back to the database. UpdatePropGrid checks that all selected
 * nodes share one device type and filter value. It collects their record keys into the shared
 * mSelectedKeyList, creating missing extended records, then fills the main grid and one detail
 * page for each sub-device type the record selects. When a grid value changes,
 * OnDevicePropertyValueChanged passes control to DevicePropertyValueChanged. That method marks the
 * nodes unsynchronised, writes the value for every key in mSelectedKeyList, swaps detail records
 * when the sub-type changes, and reapplies gray-out, type-modifier and access rules.
 * mSelectedKeyList must be filled by UpdatePropGrid before any edit handler runs, because every
 * read and write here uses it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using DL500.Config;
using DL500.DB;
using DL500.CommandControl;
using DL500.Utilities;
using DL500.Utilities.Configuration;
using DL500.Panel.Connection;
using DL500.Panel.Template;
using DL500.Api;
using DL500GUI.Reflection;

namespace DL500GUI
{
    internal partial class SystemExplorer : Form, IDBEditor
    {
        /// <summary>
        /// Rebuilds the grid pages from the tree's current multi-selection; every early return
        /// inside the try comes after mPropGrids.RemoveAll, so an invalid selection leaves no stale
        /// grid, and any exception is traced and shown in an error box.
        /// </summary>
        private void UpdatePropGrid(TreeViewMS treeView)
        {
            string deviceType = "";
            string keyField = "";
            object filterValue = null;

            if (treeView == null)
            {
                // something will craseh without making it
                mPropGrids.RemoveAll();
                return;
            }

            try
            {
                // The tab index is saved now because grid pages may be removed and added below; it
                // is restored near the end so the user stays on the same page.
                int selectedPage = deviceTabControl.SelectedIndex;

                // Keys are added in selection order, one per selected node (possibly null), so
                // later index k in mSelectedKeyList matches SelectedNodes[k].
                mSelectedKeyList.Clear();

                ArrayList gridDataList = null;
                if (treeView.SelectedNodes.Count == 0)
                {
                    mPropGrids.RemoveAll();
                    return;
                }
                TreeNode node;
                TMenuNodeData menuNodeData = new TMenuNodeData();
                int? devKeyValue = null;
                bool check4Ext = false;

                // Get panel model from selected panel
                DeviceItemData selectedPanel = GetSelectedCBPanelData();

                // The device definition parser is rebuilt only when the selected panel's model
                // differs from the cached one; otherwise the cached parser is reused.
                if (mCurrentPanelModel != selectedPanel.Model)
                {
                    mCurrentPanelModel = selectedPanel.Model;

                    mCurrentDeviceParser = DeviceDefsSelector.GetDeviceDefParser(selectedPanel);
                }

                UpdateFWVersionStatus(GetSelectedCBPanelIndex());

                // Every selected node is checked; a node without a key, with a read-only template,
                // or whose type may not be edited for this selection count ends the update with no
                // grid shown.
                for (int i = 0; i < treeView.SelectedNodes.Count; i++)
                {
                    node = treeView.SelectedNodes[i] as TreeNode;
                    menuNodeData = node.Tag as TMenuNodeData;
                    
                    if (!menuNodeData.devKeyValue.HasValue || menuNodeData.menuTemplate.readOnly || NotAllowedToEdit(menuNodeData.menuTemplate.devType, treeView.SelectedNodes.Count))
                    {
                        mPropGrids.RemoveAll();
                        treeView.Focus();
                        return;
                    }

                    // The first node sets the reference device type, filter value and detail grid
                    // list that all other nodes must match.
                    if (i == 0)
                    {
                        deviceType = menuNodeData.menuTemplate.devType;
                        filterValue = menuNodeData.filterParam;
                        gridDataList = menuNodeData.menuTemplate.gridDataList;
                    }

                    // For example, two detectors with the same filterParam pass, but a detector
                    // together with a zone, or two detectors whose filterParam values differ,
                    // clear the grids and stop.
                    if (menuNodeData.menuTemplate.devType != deviceType || !menuNodeData.filterParam.Equals(filterValue))
                    {
                        mPropGrids.RemoveAll();
                        return;
                    }

                    // By default the key is the node's own tree key and the template's keyField.
                    devKeyValue = menuNodeData.devKeyValue;
                    keyField = menuNodeData.menuTemplate.keyField;

                    // get db record key like EXT_ID_DETECTOR, ...
                    if (menuNodeData.menuTemplate.readKeySQL != null)
                    {
                        // GetKeyValue returns null when the read-key query yields no row, so a
                        // null entry later marks a node whose extended record does not exist yet.
                        check4Ext = true;
                        // get item db key
                        devKeyValue = GetKeyValue(menuNodeData.fillReadKeySQL, mDbCommand);
                        keyField = menuNodeData.menuTemplate.extKeyName; // let's call extended data keyfield
                    }

                    // A null may be added here; it is replaced in the extended-record loop below.
                    mSelectedKeyList.Add(devKeyValue);
                }

                // A grid for a device type is built once and then reused; selecting a type with no
                // grid clears all pages first.
                if (!mPropGrids.IsPropGridDefined(deviceType))
                {
                    mPropGrids.RemoveAll();

                    // Check if user has access right
                    if (GlobalData.mSecurityRights.GetStatus(deviceType, "cmiEdit") == false)
                    {
                        mPropGrids.DisplayMessage(CultureResources.GetString("s_noRights"));
                        treeView.Focus();
                        return;
                    }

                    // New grids route edits to OnDevicePropertyValueChanged and data requests to
                    // DeviceDataNeeds; if creation fails the method returns with the grids already
                    // cleared.
                    if (!mPropGrids.AddPropGrid(deviceType, new PropertyValueChangedEventHandler(OnDevicePropertyValueChanged), new OnDeviceDataNeeds(DeviceDataNeeds), mCurrentDeviceParser, mCurrentTypeMaker))
                    {
                        return;
                    }
                }

                PropertyBuilder pb = mPropGrids.GetPropertyBuilder(deviceType);
                // The builder receives a reference to this form before any data is read into it.
                pb.SetSEDlgPointer(this);

                // An extended record is missing, so it is created first and then its new key is
                // read back. That key replaces the node's null placeholder in the key list.
                if (check4Ext && mSelectedKeyList.Contains(null))
                {
                    // create dependent record in database using SQL defined in config file
                    TMenuNodeData parentNodeData;

                    // Each missing record is created from its own node, while the parent is taken
                    // from SelectedNode.
                    parentNodeData = treeView.SelectedNode.Parent.Tag as TMenuNodeData;
                    // Missing records are created only when the parent of SelectedNode carries
                    // TMenuNodeData.
                    if (parentNodeData != null)
                    {
                        // For example, keys [12, null, 30] create a record only for
                        // SelectedNodes[1]; the same read-key SQL is then run again and its result
                        // fills slot 1.
                        for (int k = 0; k < mSelectedKeyList.Count; k++)
                        {
                            if (mSelectedKeyList[k] != null)
                                continue;

                            TMenuNodeData extNodeData = (treeView.SelectedNodes[k] as TreeNode).Tag as TMenuNodeData;
                            DataStoreMgr.CreateNewRec(extNodeData.extKeys, pb, mDbCommand);

                            // After creation of dependent rec we need to collect database key of new record
                            devKeyValue = GetKeyValue(extNodeData.fillReadKeySQL, mDbCommand);
                            mSelectedKeyList[k] = devKeyValue;
                        }
                    }
                }

                // Read main table
                DataStoreMgr.ReadData(pb.GerPropertyMainTable(), keyField, mSelectedKeyList, pb, mDbCommand, mCurrentTypeMaker);

                // multiEdit is passed to the access limits so the grid can differ when several
                // records are edited at once.
                bool multiEdit = mSelectedKeyList.Count > 1;

                // Change property and types depending on fields values
                pb.ApplyAccessLimits(deviceType, (int)menuNodeData.filterParam, multiEdit);
                pb.ApplyTypesModifiers();

                // Refresh property grid
                mPropGrids.RefreshGridData(deviceType);

                // With parents "System" > "Panel 1", the caption becomes "System \ Panel 1 \ <node
                // text>" for one node, or "System \ Panel 1 \  ... " for several.
                string pageDescr = BuildDescriptionFromParent(treeView.SelectedNode.Parent);
                if (pageDescr.Length > 0)
                    pageDescr += " \\ ";

                if (mSelectedKeyList.Count == 1)
                {
                    mPropGrids.UpdataPageCaption(pageDescr + treeView.SelectedNode.Text, deviceType);
                }
                else
                {
                    mPropGrids.UpdataPageCaption(pageDescr + " ... ", deviceType);
                }

                // Read data for filtered devices
                if (gridDataList != null)
                {
                    mPropGrids.RemoveAllExceptFirst();
                    object filteredDevType;
                    AdditionalGridData gridData;
                    AdditionalDeviceData subDeviceData;                    
                    
                    foreach (object gridDataObj in gridDataList)
                    {                        
                        gridData = (AdditionalGridData)gridDataObj;
                        pb.GetPropertyValue(gridData.FieldName, SpecType.value, out filteredDevType);
                        
                        // An empty selector value clears every page, including the main one, and
                        // stops.
                        if (filteredDevType.ToString().Length == 0)
                        {
                            mPropGrids.RemoveAll();
                            return;
                        }
                        
                        // The selector value is converted to Int16 with the invariant culture; if
                        // no sub-device matches, no detail page is shown for this entry.
                        if(gridData.FindDeviceDataByParam(Convert.ToInt16(filteredDevType,CultureInfo.InvariantCulture),out subDeviceData))
                        {                                
                            if (!mPropGrids.IsPropGridDefined(subDeviceData.deviceType))
                            {
                                mPropGrids.AddPropGrid(subDeviceData.deviceType, new PropertyValueChangedEventHandler(OnDevicePropertyValueChanged), new OnDeviceDataNeeds(DeviceDataNeeds), mCurrentDeviceParser, mCurrentTypeMaker);
                                mPropGrids.UpdataPageCaption(CultureResources.GetString("s_details"), subDeviceData.deviceType);
                            }

                            PropertyBuilder pb1 = mPropGrids.GetPropertyBuilder(subDeviceData.deviceType);

                            // The detail table is read with the same keyField and keys as the main
                            // table, so detail rows share the main record's key.
                            DataStoreMgr.ReadData(subDeviceData.tableName, keyField, mSelectedKeyList, pb1, mDbCommand, mCurrentTypeMaker);

                            pb1.ApplyAccessLimits(subDeviceData.deviceType,(int)menuNodeData.filterParam, multiEdit);
                            pb1.ApplyTypesModifiers();

                            mPropGrids.RefreshGridData(subDeviceData.deviceType);

                            //special case for 1230 DGP
                            if (subDeviceData.deviceType.Equals("WirelessDGP", StringComparison.InvariantCultureIgnoreCase) || subDeviceData.deviceType.Equals("WirelessDGP_1230", StringComparison.InvariantCultureIgnoreCase))
                            {   
                                DGPItemList extPropBuilder;
                                extPropBuilder = Utils.GetDGPDetailsPropBuilder(DGPType.DGP1230, DGPDeviceType.DGPZone, (int)menuNodeData.devKeyValue, mDbCommand, mCurrentDeviceParser,this);                                
                                mPropGrids.AddPropGrid(extPropBuilder.PropBuilder, "DgpSubDevZones", null, null, this);
                                mPropGrids.UpdataPageCaption(CultureResources.GetString("ZONES_NAME"),  "DgpSubDevZones");

                                extPropBuilder = Utils.GetDGPDetailsPropBuilder(DGPType.DGP1230, DGPDeviceType.DGPFob, (int)menuNodeData.devKeyValue, mDbCommand, mCurrentDeviceParser,this);                                
                                mPropGrids.AddPropGrid(extPropBuilder.PropBuilder, "DgpSubDevFobs", null, null, this);
                                mPropGrids.UpdataPageCaption(CultureResources.GetString("FOBS_NAME"), "DgpSubDevFobs");
                            }

                            //special case for 1235 DGP
                            if (subDeviceData.deviceType.Equals("WirelessDGP_1235", StringComparison.InvariantCultureIgnoreCase))
                            {
                                DGPItemList dgp1235PropBuilder;
                                dgp1235PropBuilder = Utils.GetDGPDetailsPropBuilder(DGPType.DGP1235, DGPDeviceType.DGPZone, (int)menuNodeData.devKeyValue, mDbCommand, mCurrentDeviceParser,this);                                
                                mPropGrids.AddPropGrid(dgp1235PropBuilder.PropBuilder, "DgpSubDevZones", null, null, this);
                                mPropGrids.UpdataPageCaption(CultureResources.GetString("ZONES_NAME"), "DgpSubDevZones");

                                dgp1235PropBuilder = Utils.GetDGPDetailsPropBuilder(DGPType.DGP1235, DGPDeviceType.DGPFob, (int)menuNodeData.devKeyValue, mDbCommand, mCurrentDeviceParser,this);
                                PropertyGrid pgrid = mPropGrids.AddPropGrid(dgp1235PropBuilder.PropBuilder, "DgpSubDevFobs", null, null,this);
                                dgp1235PropBuilder.CreateContextMenuForDGP1235(pgrid);

                                mPropGrids.UpdataPageCaption(CultureResources.GetString("FOBS_NAME"),  "DgpSubDevFobs");
                            }
                            
                        }
                    }                 

                }


                // Retore selection of page in device tab control
                if (selectedPage != -1)
                    deviceTabControl.SelectedIndex = selectedPage;

                // Invalidate followed by Update repaints the tree at once, and focus goes back to
                // the tree so keyboard navigation continues there.
                treeView.Invalidate();
                treeView.Update();                
                treeView.Focus();
            }
            catch (Exception e)
            {
                // Every failure in the update ends here: it is written to the trace and shown to
                // the user, and the method then returns normally.
                Trace.WriteLine(e.Message);
                MessageBox.Show(this, e.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0);
            }
        }

        /// <summary>
        /// Returns the selected panel's ID_INDEX and gives its ID_PANEL in panelId. A node whose
        /// template has no devType, or any non-panel device, takes the panel id from filterParam
        /// and looks up the index. A panel node itself uses its own key as panelId and its
        /// sortFieldValue as the index. With no selection, both values are -1.
        /// </summary>
        private int GetSelectedPanelIndex(TreeViewMS treeView, out int panelId)
        {
            panelId = -1;
            
            if (treeView.SelectedNode == null)
                return -1;


            TMenuNodeData nodeData = treeView.SelectedNode.Tag as TMenuNodeData;

            // panelId is set from filterParam first; the panel-node branch below overwrites it
            // with the node's key.
            panelId = Convert.ToInt32(nodeData.filterParam);

            if (nodeData.menuTemplate.devType == null)
            {                
                return ConvertPanelIdToIndex((int)nodeData.filterParam);                
            }


            if (nodeData.menuTemplate.devType.Equals(GlobalData.panelDevice, StringComparison.InvariantCultureIgnoreCase))
            {                
                panelId = (int)nodeData.devKeyValue;                
                return nodeData.sortFieldValue;
            }

            return ConvertPanelIdToIndex((int)nodeData.filterParam);
        }

        /// <summary>
        /// Looks up PANELS by ID_PANEL and returns the first row's ID_INDEX; for example panelId 5
        /// runs "... WHERE ID_PANEL = 5", and no matching row gives -1.
        /// </summary>
        private int ConvertPanelIdToIndex(int panelId)
        {
            string sqlSelect = "SELECT ID_INDEX FROM PANELS WHERE ID_PANEL = " + panelId;

            ArrayList panelList = DBMgr.GetSingleValuesArray(mDbCommand, sqlSelect);

            if (panelList.Count > 0)
                return (int)panelList[0];


            return -1;
        }





        /// <summary>
        /// Runs the query and returns the first column of the first row cast to int, ignoring any
        /// further rows; no rows gives null, which UpdatePropGrid treats as a missing extended
        /// record.
        /// </summary>
        private static int? GetKeyValue(string readKeySql, DbCommand dbComm)
        {
            List<object[]> recList = null;

            recList = DBMgr.GetArray(dbComm, readKeySql);

            if (recList.Count == 0)
                return null;

            return (int)recList[0][0];
        }

        /// <summary>
        /// The edited grid's Text is passed as the edited device type; DevicePropertyValueChanged
        /// compares it with the node template's devType to tell main edits from detail edits.
        /// </summary>
        private void OnDevicePropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            DevicePropertyValueChanged(GetActiveTree(), ((PropertyGrid)s).Text, (PropBag.PropertySpecDescriptor)e.ChangedItem.PropertyDescriptor, e.OldValue);
        }

        /// <summary>
        /// Handles one edited value for all selected records. A detail-page edit is written to the
        /// detail table. A main-page edit may first replace detail records or delete panel users
        /// after the user confirms, then writes the value and applies the exceptional and
        /// additional rules. It may also rename tree nodes or reload the panel list. Cancelling a
        /// confirmation rereads the stored values so the grid drops the edit.
        /// </summary>
        private void DevicePropertyValueChanged(TreeViewMS deviceTree, string editedDevType, PropBag.PropertySpecDescriptor propDescr, object oldValue)
        {
            AdditionalGridData gridData;
            AdditionalDeviceData subDeviceData;

            PropertyBuilder pb;
            string keyField;

            bool stateChanged = false;

            // The new value is read from the descriptor before any database work; oldValue comes
            // from the grid event.
            object newValue = propDescr.GetValue(null);

            try
            {

                // Change synchronization status for modified device
                TMenuNodeData menuNodeData = (TMenuNodeData)deviceTree.SelectedNode.Tag;
                // The SelectedNode's tag stands for the whole selection, because UpdatePropGrid
                // only builds a grid when all selected nodes share type and filter.
                string tableName = menuNodeData.menuTemplate.tableName;

                TMenuNodeData nodeTag;

                foreach (TreeNode node in deviceTree.SelectedNodes)
                {
                    nodeTag = node.Tag as TMenuNodeData;

                    SyncTableMgr.RemoveSynchFlag(nodeTag, editedDevType, mDbCommand);

                    int curImageIndex = node.SelectedImageIndex;

                    // Do not change image if device item is not asigned to panel or
                    // if it's Ext_info data                    
                    if (curImageIndex != GlobalData.imageList.Images.IndexOfKey("BulletEmpty") && (curImageIndex != GlobalData.imageList.Images.IndexOfKey("BulletWarning")) && !propDescr.GetPropId.Equals("EXTRA_INFO"))
                        curImageIndex = GlobalData.imageList.Images.IndexOfKey("BulletUnsync");

                    // Both image indexes get the same value, so the node keeps one bullet whether
                    // or not it is selected; a skipped node keeps its selected image in both.
                    node.ImageIndex = curImageIndex;
                    node.SelectedImageIndex = curImageIndex;
                }

                // If device type master device (for example Zone for Detector) is edited then update detail sub data editors
                if (editedDevType != menuNodeData.menuTemplate.devType)
                {
                    for (int i = 0; i < menuNodeData.menuTemplate.gridDataList.Count; i++)
                    {
                        // Find edited filtered device
                        gridData = (AdditionalGridData)menuNodeData.menuTemplate.gridDataList[i];

                        if (gridData.FindDeviceDataByDevType(editedDevType, out subDeviceData))
                        {
                            pb = mPropGrids.GetPropertyBuilder(editedDevType);
                            keyField = menuNodeData.menuTemplate.keyField;
                            tableName = subDeviceData.tableName;

                            // If device is UDC update all grid states from pb, because of gray out properties 
                            if (propDescr.pSpec.EditorTypeName != null)
                            {
                                // Editor-backed detail properties are not written here; the detail
                                // builder's table is reread instead. Other detail values are
                                // written to the detail table for every selected key.
                                DataStoreMgr.ReadData(pb.GerPropertyMainTable(), keyField, mSelectedKeyList, pb, mDbCommand, mCurrentTypeMaker);
                            }
                            else
                                DataStoreMgr.WriteDataToDB(tableName, menuNodeData.menuTemplate.keyField, mSelectedKeyList, propDescr.GetPropId, newValue, false, mDbCommand);

                            // Detail rules use the template's plain keyField, not the extended key
                            // name.
                            AdditionlRulesApply(pb, propDescr.pSpec, keyField, editedDevType, oldValue, (int)menuNodeData.filterParam);

                            break;
                        }
                    }
                }
                else // Edited device type is main one
                {
                    pb = mPropGrids.GetPropertyBuilder(editedDevType);


                    // if filtered device property has bee changed display more details in second or more tab page 
                    if (menuNodeData.menuTemplate.gridDataList != null)
                    {
                        for (int i = 0; i < menuNodeData.menuTemplate.gridDataList.Count; i++)
                        {
                            gridData = (AdditionalGridData)menuNodeData.menuTemplate.gridDataList[i];

                            // Only a change of a selector field whose Int16 value really differs
                            // triggers the detail swap; re-entering the same value does nothing
                            // here.
                            if (propDescr.GetPropId.Equals(gridData.FieldName, StringComparison.InvariantCultureIgnoreCase) && (Convert.ToInt16(oldValue, CultureInfo.InvariantCulture) != Convert.ToInt16(newValue, CultureInfo.InvariantCulture)))
                            {
                                // Only the first detail entry asks for confirmation; Cancel
                                // rereads the main table so the grid shows the stored value again,
                                // and nothing is written.
                                if (i == 0)
                                {
                                    if (MessageBox.Show(this, CultureResources.GetString("s_dataLost"), CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0) == DialogResult.Cancel)
                                    {
                                        // because of type change cell set old values back
                                        DataStoreMgr.ReadData(pb.GerPropertyMainTable(), menuNodeData.menuTemplate.keyField, mSelectedKeyList, pb, mDbCommand, mCurrentTypeMaker);

                                        return;
                                    }
                                }


                                // Delete record of old filtered device type
                                if (gridData.FindDeviceDataByParam(Convert.ToInt16(oldValue, CultureInfo.InvariantCulture), out subDeviceData))
                                {
                                    // Detail records of the old sub-type are deleted for every
                                    // selected node, and their page is removed, before the new
                                    // sub-type is created.
                                    DataStoreMgr.DeleteRec(deviceTree.SelectedNodes, subDeviceData.tableName, mDbCommand);

                                    // remove no more used property grid                                     
                                    mPropGrids.RemoveAllExceptFirst();

                                }
                                // Create another one by FirstOrdefault tableName 

                                gridData.FindDeviceDataByParam(Convert.ToInt16(newValue, CultureInfo.InvariantCulture), out subDeviceData);

                                // A new detail record and page are created only when the entry
                                // found for the new value has a device type.
                                if (subDeviceData.deviceType != null)
                                {
                                    if (!mPropGrids.IsPropGridDefined(subDeviceData.deviceType))
                                        if (!mPropGrids.AddPropGrid(subDeviceData.deviceType, new PropertyValueChangedEventHandler(OnDevicePropertyValueChanged), new OnDeviceDataNeeds(DeviceDataNeeds), mCurrentDeviceParser, mCurrentTypeMaker))
                                            return;


                                    PropertyBuilder pb1 = mPropGrids.GetPropertyBuilder(subDeviceData.deviceType);

                                    try
                                    {                                        
                                        // Any exception while adding related records is ignored,
                                        // and stateChanged is still set, so the grids are rebuilt
                                        // at the end regardless.
                                        DataStoreMgr.AddReletedRec(deviceTree.SelectedNodes, pb1, mDbCommand);
                                    }
                                    catch (Exception)
                                    {};

                                    // set must update all grids
                                    stateChanged = true;
                                }

                            }
                        }
                    }

                    // Changing SYO_DURESS or SYS_PINLENGTH on a panel deletes all of that panel's
                    // users after confirmation; this happens before the new value is written
                    // below.
                    if (editedDevType.Equals(GlobalData.panelDevice, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // check if user wants to preserve old data
                        if (propDescr.GetPropId.Equals("SYO_DURESS", StringComparison.InvariantCultureIgnoreCase) || propDescr.GetPropId.Equals("SYS_PINLENGTH", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (MessageBox.Show(this, CultureResources.GetString("s_deleteUsers"), CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0) == DialogResult.Cancel)
                            {
                                // because of type change cell set old values back
                                DataStoreMgr.ReadData(pb.GerPropertyMainTable(), menuNodeData.menuTemplate.keyField, mSelectedKeyList, pb, mDbCommand, mCurrentTypeMaker);

                                return;
                            }

                            DeleteUsers((int)menuNodeData.devKeyValue);
                        }
                    }


                    // Writes use the extended key name when the template has a read-key SQL,
                    // matching the keys UpdatePropGrid collected into mSelectedKeyList.
                    keyField = menuNodeData.menuTemplate.keyField;
                    if (menuNodeData.menuTemplate.readKeySQL != null)
                        keyField = menuNodeData.menuTemplate.extKeyName; // let's call extended data keyfield

                    if (propDescr.pSpec.EditorTypeName != null)
                    {
                        // proprty with editor
                        
                        if (propDescr.pSpec.ExtEditorData.EditWriteSQL != null)
                        {
                            // special case for DGP 1230 or 1235 with its direct write mechanizam
                     
                            DataStoreMgr.WriteDataToDB(pb.GerPropertyMainTable(),
                                                       propDescr.pSpec,
                                                       keyField,
                                                       mSelectedKeyList,
                                                       mDbCommand);
                            
                        }
                        else
                        {
                            // load data from property for other cases
                            DataStoreMgr.ReadData(pb.GerPropertyMainTable(), keyField, mSelectedKeyList, pb, mDbCommand, mCurrentTypeMaker);
                        }
                    }
                    else
                        DataStoreMgr.WriteDataToDB(pb.GerPropertyMainTable(), keyField, mSelectedKeyList, propDescr.GetPropId, newValue, false, mDbCommand);

                    // The key list comes from the builder's table data, and the template devType
                    // must name an ATSDevices member, or Enum.Parse throws into the catch below
                    // after the write has already happened.
                    ExceptionalRules(propDescr.pSpec, oldValue, ((TTableData)pb.GetPropertyBag().AdditionlData).keyValuesList, mDbCommand, (ATSDevices)Enum.Parse(typeof(ATSDevices), menuNodeData.menuTemplate.devType));

                    AdditionlRulesApply(pb, propDescr.pSpec, keyField, editedDevType, oldValue, (int)menuNodeData.filterParam);


                    // Editing the description field renames the selected tree nodes; for a panel,
                    // the panel list is reloaded with this panel's index remembered, and the tree
                    // root is selected and expanded.
                    if (propDescr.GetPropId == menuNodeData.menuTemplate.descrField)
                    {
                        RefreshSelectedTreeNodes(deviceTree, newValue.ToString());

                        if (editedDevType.Equals(GlobalData.panelDevice, StringComparison.InvariantCultureIgnoreCase))
                        {
                            DeviceItemData selectedPanel = GetSelectedCBPanelData();

                            mNewAddedPanelIndex = selectedPanel.Index;
                            GetPanelList(mActiveSystemId);
                            deviceTree.SelectedNode = deviceTree.Nodes[0];

                            deviceTree.Nodes[0].Expand();
                        }
                    }   
                                             

                    // After a detail swap, the whole grid set is rebuilt so the new sub-type page
                    // appears.
                    if (stateChanged)
                        UpdatePropGrid(deviceTree);

                }


            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                MessageBox.Show(this, e.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0);
            }
            finally
            {
                // The cursor is reset on every exit, including the early returns after Cancel.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Deletes every PANELUSERS row whose ID_PANEL equals the given key.
        /// </summary>
        private void DeleteUsers(int panelId)
        {
            string delUsersSql = "DELETE FROM PANELUSERS WHERE ID_PANEL = " + panelId;

            DBMgr.ModifyData(mDbCommand, delUsersSql);

        }

        /// <summary>
        /// Order matters: gray-out defaults and type-modifier defaults are written first. The table
        /// is then reread so the grid shows those writes, and only after that are access limits
        /// reapplied and the grid refreshed.
        /// </summary>
        private void AdditionlRulesApply(PropertyBuilder pb, PropertySpec propSpec, string keyField, string editedDevType, object oldValue, int panelId)
        {
            //check for gray out or types modifier
            StoreGrayDefaultValues(propSpec, oldValue, pb, keyField, mSelectedKeyList);

            ModifyTypes(propSpec, pb, keyField);

            // reload values from db to reflect proper gray properties
            DataStoreMgr.ReadData(pb.GerPropertyMainTable(), keyField, mSelectedKeyList, pb, mDbCommand, mCurrentTypeMaker);

            bool multiEdit = mSelectedKeyList.Count > 1;

            pb.ApplyAccessLimits(editedDevType, panelId, multiEdit);

            mPropGrids.RefreshGridData(editedDevType);
        }
  

        /// <summary>
        /// Panel-only clean-up of ACCOUNTS rows. It runs for a changed CSA_PROT that meets the
        /// value test, or for any change of "dialler". Each key in keyList is used as ID_CS, and
        /// every account that fails the pattern below is deleted.
        /// </summary>
        private void ExceptionalRules(PropertySpec propSpec, object oldValue, ArrayList keyList, DbCommand dbComm, ATSDevices deviceType)
        {
            // special rules for panel
            if (deviceType == ATSDevices.PanelDev)
            {

                if (propSpec.Id.Equals("CSA_PROT", StringComparison.InvariantCultureIgnoreCase))
                {
                    // An empty old value is treated as 2, which counts as greater than 1 in the
                    // test below.
                    if (oldValue.ToString().Equals(string.Empty))
                        oldValue = 2;

                    // if CS A or B type changed from primary to electronic or to APS SIA FF then remove all accounts which doesn't meet the needs of electronic protocol i.e. it has "any" characters
                    if ((Convert.ToInt32(propSpec.Value) == 1 && Convert.ToInt32(oldValue) > 1) || (Convert.ToInt32(propSpec.Value) == 9 && Convert.ToInt32(oldValue) > 1))
                    {
                        // foreach casts each key to int, so keyList must hold int values.
                        foreach (int keyField in keyList)
                        {
                            string sqlAccount = "SELECT ACCOUNT " +
                                                " FROM ACCOUNTS" +
                                                " WHERE ID_CS = " + keyField;

                            ArrayList accList = DBMgr.GetSingleValuesArray(dbComm, sqlAccount);

                            foreach (string acc in accList)
                            {
                                // checkthe string for some number
                                if (!Regex.IsMatch(acc, "^[0-9B-F]{0,4}$"))
                                {
                                    string sqlRemove = "DELETE FROM ACCOUNTS" +
                                                       " WHERE ID_CS = " + keyField + " AND ACCOUNT = " + "'" + acc.Replace("'", "''") + "'";

                                    DBMgr.ModifyData(dbComm, sqlRemove);
                                }
                            }

                        }
                    }
                }
                else
                    if (propSpec.Id.Equals("dialler", StringComparison.InvariantCultureIgnoreCase))
                    {


                        foreach (int keyField in keyList)
                        {

                            string sqlAccount = "SELECT ACCOUNT " +
                                                " FROM ACCOUNTS" +
                                                " WHERE ID_CS = " + keyField;

                            ArrayList accList = DBMgr.GetSingleValuesArray(dbComm, sqlAccount);

                            foreach (string acc in accList)
                            {
                                // checkthe string for some number
                                if (!Regex.IsMatch(acc, "^[0-9B-F]{0,4}$"))
                                {
                                    string sqlRemove = "DELETE FROM ACCOUNTS" +
                                                       " WHERE ID_CS = " + keyField + " AND ACCOUNT = " + "'" + acc.Replace("'", "''") + "'";

                                    DBMgr.ModifyData(dbComm, sqlRemove);
                                }
                            }
                        }
                    }
            }
        }



        /// <summary>
        /// Runs each rule's SQL with every parameter set to keyFieldId and compares the row count
        /// (or, for compare, the first row's value) with vr.result. The first rule that matches
        /// returns its localized text. A null result means no rule matched or no rules were given.
        /// For example, relation grater with result 0 and two returned rows yields that rule's
        /// message.
        /// </summary>
        private string ApllyValidationRules(List<ValidationRule> rulesList, object keyFieldId, out int index)
        {
            index = -1;
            if (rulesList == null)
                return null;

            foreach (ValidationRule vr in rulesList)
            {
                string sqlCheckStr = vr.sql;
                int paramCount = SqlCommandBuilder.CountParameters(sqlCheckStr);

                if (paramCount != 0)
                {
                    object[] paramsData = new object[paramCount];
                    for (int i = 0; i < paramsData.Length; i++)
                        paramsData[i] = keyFieldId;

                    SqlCommandBuilder.SetParams(ref sqlCheckStr, paramsData);
                }

                ArrayList validationList = DBMgr.GetSingleValuesArray(mDbCommand, sqlCheckStr);

                switch (vr.relation)
                {
                    case CompSign.equal:
                        if (validationList.Count == vr.result)
                            return CultureResources.GetString(vr.text);
                        break;
                    case CompSign.grater:
                        if (validationList.Count > vr.result)
                            return CultureResources.GetString(vr.text);
                        break;
                    case CompSign.smaller:
                        if (validationList.Count < vr.result)
                            return CultureResources.GetString(vr.text);
                        break;
                    case CompSign.compare:
                        // compare matches the first returned value against result's text, ignoring
                        // case.
                        if (validationList[0].ToString().Equals(vr.result.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            return CultureResources.GetString(vr.text);
                        break;
                }
            }

            return null;
        }


        /// <summary>
        /// Applies the type changes configured for the selected value. For editor properties that
        /// value is the first DeviceDataCollection item's Index, otherwise the Int32 or enum value.
        /// It returns false when there is no modifier data, the collection is missing or empty, the
        /// value has another type, or no entry exists for it. Otherwise it updates each listed
        /// property and writes its default for all selected keys, then returns true.
        /// </summary>
        private bool ModifyTypes(PropertySpec ps, PropertyBuilder pb, string keyField)
        {
            if (ps.TypeModifierData != null)
            {
                int selIndex = -1;


                if (ps.EditorTypeName != null)
                {
                    DeviceDataCollection ddc = ps.Value as DeviceDataCollection;
                    if (ddc == null)
                        return false;

                    if (ddc.Count > 0)
                        selIndex = ddc[0].Index;
                    else
                        return false;
                }
                else if (ps.Value is Int32 || ps.Value is Enum)
                    selIndex = Convert.ToInt32(ps.Value, CultureInfo.InvariantCulture);
                else
                    return false;

                if (ps.TypeModifierData.ContainsKey(selIndex))
                {
                    List<NameType> ntList = ps.TypeModifierData[selIndex];
                    object defValue = "";

                    foreach (NameType nt in ntList)
                    {
                        if (nt.TypeName.Length > 0)
                        {
                            // An empty TypeName leaves the property's current type unchanged.
                            pb.SetProperty(PropertyType.propType, nt.Name, nt.TypeName);
                        }

                        if (nt.Mask != null && nt.Mask.Length > 0)
                        {
                            // A non-empty mask is stored in the property's propMin slot.
                            pb.SetProperty(PropertyType.propMin, nt.Name, nt.Mask);
                        }


                        if (nt.DefValue != null)
                        {
                            defValue = nt.DefValue;
                        }
                        else
                        {
                            // A missing default writes DBNull, clearing the column for every
                            // selected record.
                            defValue = DBNull.Value;
                        }

                        DataStoreMgr.WriteDataToDB(pb.GerPropertyMainTable(), keyField, mSelectedKeyList, nt.Name, defValue, false, mDbCommand);
                    }
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Writes the gray-out defaults configured for the selected value: the first
        /// DeviceDataCollection item's Index for editor properties, or the value converted to int
        /// otherwise. Nothing happens if there is no gray-out data, the collection is missing or
        /// empty, or no entry exists for that value. Writes go to the main table for every key in
        /// mSelectedKeyList.
        /// </summary>
        private void StoreGrayDefaultValues(PropertySpec ps, object oldValue, PropertyBuilder pb, string keyField, ArrayList selectedKeyList)
        {

            if (ps.GrayOutData != null)
            {
                // Get value from prop spec for normal properties or from DeviceDataCollection for UDC                
                int selIndex = 0;
                if (ps.EditorTypeName != null)
                {
                    DeviceDataCollection ddc = ps.Value as DeviceDataCollection;
                    if (ddc == null)
                        return;

                    if (ddc.Count > 0)
                        selIndex = ddc[0].Index;
                    else
                        return;
                }
                else selIndex = Convert.ToInt32(ps.Value, CultureInfo.InvariantCulture);

                // make influence if status property changed                
              
                if (!ps.GrayOutData.ContainsKey(selIndex))
                    return;

                // get all default values included in GrayUp
                List<NameDefValue> ysValue = ps.GrayOutData[selIndex];
                if (ysValue != null)
                {
                    foreach (NameDefValue nysVal in ysValue)
                    {
                        // Null defaults are skipped entirely; empty-string defaults are not
                        // written but still lead to the value read below.
                        if (nysVal.DefValue != null)
                        {
                            if (nysVal.DefValue.ToString().Length > 0)
                            {
                                DataStoreMgr.WriteDataToDB(pb.GerPropertyMainTable(), keyField, mSelectedKeyList, nysVal.Name, nysVal.DefValue, false, mDbCommand);
                            }
                            // get updated value from PropBag of PropertyBuilder
                            pb.GetPropertyValue(nysVal.Name, SpecType.value, out oldValue);
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Rebuilds each selected node's text, passing the new caption only when the template has a
        /// description field. It then sets the grid page caption the same way UpdatePropGrid does,
        /// using the parent path and device type of the last node in the loop.
        /// </summary>
        private void RefreshSelectedTreeNodes(TreeViewMS treeView, string caption)
        {
            TreeNode node = null;
            TMenuNodeData menuNodeData = new TMenuNodeData();

            for (int i = 0; i < treeView.SelectedNodes.Count; i++)
            {
                node = (TreeNode)treeView.SelectedNodes[i];
                menuNodeData = (TMenuNodeData)node.Tag;

                string descr;
                if (menuNodeData.menuTemplate.descrField != null)
                {
                    descr = caption;
                }
                else
                    descr = null;

                node.Text = DeviceTreeBuilder.BuildItemDescription(menuNodeData.menuTemplate, descr, menuNodeData.sortFieldValue, mCurrentTypeMaker);
            }

            string pageDescr = BuildDescriptionFromParent(node.Parent);
            if (pageDescr.Length > 0)
                pageDescr += " \\ ";


            if (treeView.SelectedNodes.Count == 1)
            {
                mPropGrids.UpdataPageCaption(pageDescr + treeView.SelectedNode.Text, menuNodeData.menuTemplate.devType);
            }
            else
            {
                mPropGrids.UpdataPageCaption(pageDescr + " ... ", menuNodeData.menuTemplate.devType);
            }

        }

        /// <summary>
        /// Joins the node's text with those of its ancestors, root first, separated by " \ "; for
        /// example root "Site" with child "Panel A" gives "Site \ Panel A", and a null node gives
        /// "".
        /// </summary>
        private string BuildDescriptionFromParent(TreeNode node)
        {
            string parentStr = null;

            if (node == null)
                return "";

            if (node.Parent != null)
            {
                parentStr = BuildDescriptionFromParent(node.Parent);

                return parentStr + " \\ " + node.Text;
            }

            return node.Text;
        }
    }

}
