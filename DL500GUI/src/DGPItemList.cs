/*
 * Shows the zone or fob sensor slots of one DGP device as rows of a property grid, with each row's
 * value read from the database as a sensor name, and lets fob sensor data be copied from one slot
 * and pasted into another. The constructor takes the database command, parser and type maker from
 * the SystemExplorer and builds a PropertyBuilder. InitDataGrid then builds one tree node per
 * slot, turns them into a property bag and fills the names. The copy and paste handlers share the
 * copied sensor through SystemExplorer.fobDataCash, so a sensor copied in one grid can be pasted
 * into another grid. After a paste, the database is changed and the names are read again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using DL500GUI;
using System.Data.Common;

using DL500.Config;

using DL500GUI.Reflection;
using DL500.DB;

namespace DL500GUI
{
    class DGPItemList
    {
        DGPDeviceType mDevType;
        int mCount;
        /// <summary>
        /// Set by GenerateTreeNodeCollection and attached to the property bag in InitDataGrid. Its
        /// first key value is the DGP id, which OnPasteClick reads back to find the target device.
        /// </summary>
        TTableData mExtraData;
        int mDGPId;
        Type mDGPSensorType;
        PropBag mPropBag;
        SystemExplorer mSysExplorer;
        DGPType mDGPType;
        PropertyBuilder mPropBuilder;

        DbCommand mDbComm;
        XmlPropertyParser mPropParser;
        TypeMaker mTypeMaker;

        public PropertyBuilder PropBuilder { get { return mPropBuilder; } }

        /// <summary>
        /// itemsCount is the number of slots shown. The slot indexes run from 1 to itemsCount and
        /// are used as ID_INDEX in the WDGP_ZONE or WDGP_FOB tables.
        /// </summary>
        public DGPItemList( DGPType dgpType, DGPDeviceType type, int DGPid, int itemsCount, SystemExplorer sysExplorer )
        {
            mDevType = type;
            mCount = itemsCount;
            mDGPId = DGPid;
            mDbComm = sysExplorer.mDbCommand;
            mSysExplorer = sysExplorer;
            mDGPType = dgpType;
            mDbComm = sysExplorer.mDbCommand;
            mPropParser = sysExplorer.mCurrentDeviceParser;
            mTypeMaker = sysExplorer.mCurrentTypeMaker;

            mPropBuilder = new PropertyBuilder( mPropParser, mTypeMaker, mDbComm, null );
        }

        /// <summary>
        /// Runs each time the menu opens, so the enabled state of both items follows the current
        /// selection and the shared copy cache.
        /// </summary>
        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            GridItem item = ( menu.MenuItems[0].Tag as PropertyGrid ).SelectedGridItem;
            // Copy is enabled only when the selected slot shows a name, because an empty value
            // means no sensor was read for that index.
            if ( item.Value.ToString().Equals( string.Empty, StringComparison.InvariantCulture ) )
            {
                menu.MenuItems[0].Enabled = false;
            }
            else
            {
                menu.MenuItems[0].Enabled = true;

            }

            // The cache lives on the SystemExplorer, so it can hold a sensor copied from any DGP
            // grid. Its name is added to the Paste text so the user can see what will be written.
            if ( mSysExplorer.fobDataCash != null )
            {
                menu.MenuItems[1].Text = string.Format( "{0}: {1}", CultureResources.GetString( "PASTE_SENSOR_DATA" ), mSysExplorer.fobDataCash.GetName() );
                menu.MenuItems[1].Enabled = true;
            }
            else
            {
                menu.MenuItems[1].Text = CultureResources.GetString( "PASTE_SENSOR_DATA" );
                menu.MenuItems[1].Enabled = false;
            }
        }

        /// <summary>
        /// Both items keep the grid in Tag so their handlers can find the selected row. The
        /// returned array holds the same MenuItem objects that the new ContextMenu uses.
        /// </summary>
        public MenuItem[] CreateContextMenuForDGP1235(PropertyGrid propertyGrid)
        {
            MenuItem[] popUpItems = new MenuItem[2];

            MenuItem item = new MenuItem(CultureResources.GetString("COPY_SENSOR_DATA"), new EventHandler(OnCopyClick));
            item.Tag = propertyGrid;
            popUpItems[0] = item;

            item = new MenuItem(CultureResources.GetString("PASTE_SENSOR_DATA"), new EventHandler(OnPasteClick));
            item.Tag = propertyGrid;
            popUpItems[1] = item;

            propertyGrid.ContextMenu = new ContextMenu(popUpItems);
            propertyGrid.ContextMenu.Popup += new EventHandler(ContextMenu_Popup);

            return popUpItems;
        }


        private void OnCopyClick(object sender, EventArgs e)
        {
            // Only fob slots are copied, and they are always copied as a DGPSensorFob1235. For
            // zone lists the click does nothing.
            if ( mDevType == DGPDeviceType.DGPFob )
            {
                GridItem item = ((sender as MenuItem).Tag as PropertyGrid).SelectedGridItem;
                // The property id is the 1-based slot index set in GenerateTreeNodeCollection.
                int index = Convert.ToInt32( ( item.PropertyDescriptor as PropBag.PropertySpecDescriptor ).GetPropId );
                Dictionary<string, int>  keyValues = new Dictionary<string, int>();
                keyValues.Add( "ID_DGP", mDGPId );
                keyValues.Add( "ID_INDEX", index );
                DGPSensorFob1235 senFob = new DGPSensorFob1235( keyValues, "WDGP_FOB", mDbComm, mTypeMaker,
                    new PropBag.ServiceFunction( RefreshSensorNames ) );
                // Only the keys are stored here; the sensor object loads its data through the
                // database command given to it.
                mSysExplorer.fobDataCash = senFob;
            }
        }

        private void OnPasteClick( object sender, EventArgs e )
        {
            string query;

            // Nothing has been copied yet, so there is nothing to paste.
            if ( mSysExplorer.fobDataCash == null )
            {
                return;
            }
            GridItem item = ( ( sender as MenuItem ).Tag as PropertyGrid ).SelectedGridItem;
            PropBag propBag = ( (PropBag.PropertySpecDescriptor)item.PropertyDescriptor ).propertyBag;
            // The target DGP comes from the property bag that owns the selected row, through the
            // key list set in GenerateTreeNodeCollection, and not from mDGPId.
            int dgpId = Convert.ToInt32( ((TTableData)propBag.AdditionlData ).keyValuesList[0] );
            int index = Convert.ToInt32( ( (PropBag.PropertySpecDescriptor)item.PropertyDescriptor ).GetPropId );

            query = string.Empty;

	        // Stops before any database change when the target DGP already has the same sensor id
	        // and type. The message shows the id converted to GUI form.
	        if (mSysExplorer.fobDataCash.SensorAlreadyExists(mSysExplorer.fobDataCash.SensorId.Value, mSysExplorer.fobDataCash.SensorType.Value, dgpId))
            {
                string warning = string.Format( CultureResources.GetString( "s_sensorExists" ), DGPSensor.GetInvertedToGUI( mSysExplorer.fobDataCash.SensorId.Value ) );
                MessageBox.Show( null, warning, CultureResources.GetString( "s_error" ), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0 );
                return; // duplicate
            }

            // An occupied slot is replaced only after the user confirms. Its existing row is
            // deleted first, so SaveData then writes to an empty (ID_DGP, ID_INDEX) key.
            if ( !item.Value.ToString().Equals( string.Empty, StringComparison.InvariantCulture ) )
            {
                if (MessageBox.Show(null, CultureResources.GetString("SENSOR_REPLACE"), CultureResources.GetString("WARNING_NAME"), MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, 0) == DialogResult.Cancel)
                {
                    return;
                }
                query = string.Format( "DELETE FROM WDGP_FOB WHERE ID_DGP = {0} AND ID_INDEX = {1}", dgpId, index );
                DBMgr.ModifyData( mDbComm, query );
            }
            Dictionary<string, int> keyVals = new Dictionary<string, int>();
            keyVals.Add("ID_DGP", dgpId);
            keyVals.Add( "ID_INDEX", index );
            // Writes the copied sensor's data under the target keys. The names are then read again
            // so the grid shows the pasted sensor.
            mSysExplorer.fobDataCash.SaveData( keyVals );
            RefreshSensorNames();
            (( sender as MenuItem ).Tag as PropertyGrid).Invalidate();
            (( sender as MenuItem ).Tag as PropertyGrid).Refresh();
        }

        /// <summary>
        /// Builds the slot nodes that PropertyBuilder.PropertyCreator turns into grid properties,
        /// and sets mExtraData as a side effect. The nodes are children of a temporary parent, and
        /// that parent's collection is returned.
        /// </summary>
        private TreeNodeCollection GenerateTreeNodeCollection()
        {
            TreeNode tmpTreeNode = new TreeNode();

            mExtraData = new TTableData();
            mExtraData.keyValuesList = new System.Collections.ArrayList();
            mExtraData.keyValuesList.Add(mDGPId);
            mExtraData.keyFieldName = "ID_DGP";
            mExtraData.selectedFieldName = "ID_INDEX";

            string typeStr = null;

            // DGP1230 and DGP1234 share the older sensor types, and DGP1235 uses the 1235 types.
            // For any other DGPType, typeStr stays null and mExtraData.tableName is not set.
            switch ( mDGPType )
            {
                case DGPType.DGP1230:
                case DGPType.DGP1234:
                    mDGPSensorType = mSysExplorer.mCurrentTypeMaker.GetDefType( "WirelessDGPSensorType" );
                    if ( mDevType == DGPDeviceType.DGPZone )
                    {
                        typeStr = typeof( UIDGPZoneSensor ).AssemblyQualifiedName;
                        mExtraData.tableName = "WDGP_ZONE";
                    }
                    else
                    {
                        typeStr = typeof( UIDGPFobSensor ).AssemblyQualifiedName;
                        mExtraData.tableName = "WDGP_FOB";
                    }
                    break;

                case DGPType.DGP1235:
                    mDGPSensorType = mSysExplorer.mCurrentTypeMaker.GetDefType( "WirelessDGPSensorType1235" );
                    if ( mDevType == DGPDeviceType.DGPZone )
                    {
                        typeStr = typeof( UIDGPZoneSensor1235 ).AssemblyQualifiedName;
                        mExtraData.tableName = "WDGP_ZONE";
                    }
                    else
                    {
                        typeStr = typeof( UIDGPFobSensor1235 ).AssemblyQualifiedName;
                        mExtraData.tableName = "WDGP_FOB";
                    }
                    break;
                
            }

            for(int i=0; i < mCount; i++)
            {
                TreeNode treeNode = new TreeNode();

                TDeviceNodeData data = new TDeviceNodeData();
                // Slots are shown and stored 1-based. For example, with mCount = 3 the nodes get
                // Id "1", "2", "3" and captions built from the "s_DGPZone" or "s_DGPFob" resource
                // followed by the number.
                int zoneDispIndex = i + 1;

                string sensType = string.Format( "s_{0}", mDevType );

                data.Caption = string.Format("{0} {1}", CultureResources.GetString(sensType), zoneDispIndex);
                data.Type = typeStr;
                data.Id = zoneDispIndex.ToString();
                data.Ord = zoneDispIndex;
                data.Editor = typeStr;
                treeNode.Tag = data;
                tmpTreeNode.Nodes.Add( treeNode );
            }

            return tmpTreeNode.Nodes;
        }


        /// <summary>
        /// Must run before the menu handlers are used. It creates mPropBag, which
        /// RefreshSensorNames reads, and mExtraData, which the paste reads back from the bag.
        /// </summary>
        public void InitDataGrid()
        {
            mPropBuilder.PropertyCreator( GenerateTreeNodeCollection(), null );
            mPropBag = mPropBuilder.GetPropertyBag();
            // The bag can call this refresh itself, so the names follow changes made through the
            // bag.
            mPropBag.mOnServiceFun = new PropBag.ServiceFunction( RefreshSensorNames );
            mPropBag.SystemExplorerDlg = mSysExplorer;

            RefreshSensorNames();
            mPropBag.AdditionlData = mExtraData;

        }

        /// <summary>
        /// Reads every slot name again from the database, one sensor lookup per property.
        /// </summary>
        private void RefreshSensorNames()
        {
            foreach ( PropertySpec propSpec in mPropBag.PropertySpecList )
            {
                // The property Id is the 1-based slot index string, parsed back to the ID_INDEX
                // key.
                propSpec.Value = GetSensorName( int.Parse( propSpec.Id ) );
            }
        }

        private string GetSensorName( int index )
        {
            Dictionary<string, int> keyValues = new Dictionary<string,int>();
            keyValues.Add( "ID_DGP", mDGPId );
            keyValues.Add( "ID_INDEX", index );
            // Picks the sensor class that matches the device model and the list kind. Each class
            // reads its own table by ID_DGP and ID_INDEX.
            switch ( mDGPType )
            {
                case DGPType.DGP1230:
                case DGPType.DGP1234:
                    if ( mDevType == DGPDeviceType.DGPFob )
                    {
                        DGPSensorFob senFob = new DGPSensorFob( keyValues, "WDGP_FOB", mDbComm, mTypeMaker,
                            new PropBag.ServiceFunction( RefreshSensorNames ) );
                        return senFob.GetName();
                    }
                    else
                    {
                        DGPSensorZone senZone = new DGPSensorZone( keyValues, "WDGP_ZONE", mDbComm, mTypeMaker,
                            new PropBag.ServiceFunction( RefreshSensorNames ) );
                        return senZone.GetName();
                    }

                case DGPType.DGP1235:
                    if ( mDevType == DGPDeviceType.DGPFob )
                    {
                        DGPSensorFob1235 senFob = new DGPSensorFob1235( keyValues, "WDGP_FOB", mDbComm, mTypeMaker,
                            new PropBag.ServiceFunction( RefreshSensorNames ) );
                        return senFob.GetName();
                    }
                    else
                    {
                        DGPSensorZone1235 senZone = new DGPSensorZone1235( keyValues, "WDGP_ZONE", mDbComm, mTypeMaker,
                            new PropBag.ServiceFunction( RefreshSensorNames ) );
                        return senZone.GetName();
                    }

                // For models other than the three listed, every slot shows an empty name, which
                // also leaves Copy disabled in the popup.
                default:
                    return string.Empty;
            }
        }
    }
}
