/*
 * Edits a fob sensor whose two button sets each pair a type with a device number, on top of the
 * DGPSensor dialog. FillControls binds both type lists to the FobButtonSet enum and then restores
 * the stored values. Each type change rebuilds that set's device list, either from panel users in
 * the database or as output numbers 1 to 255. The mAfterInit flag makes type changes raised before
 * FillControls reset to Unused instead of building lists. On OK, CanStore checks any typed device
 * numbers, ReadControlsData writes the BS1/BS2 fields, and GetName adds them to the sensor's
 * display name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
    internal class DGPSensorFob : DGPSensor
    {
        /// <summary>
        /// The position chosen in a button set combo is cast to this type, so the FobButtonSet
        /// entries are taken in this order: position 0 lists panel users, 1 lists outputs, and 2
        /// means the set is unused.
        /// </summary>
        enum DeviceType {PanelUsers = 0, Outputs, Unused};
        private const string SelectPanelSql = "SELECT ID_PANEL FROM DGPS WHERE ID_DGP = {0}";
        private const string SelectOutputSql = "SELECT ID_INDEX, OUTA_NAME FROM {0} WHERE ID_PANEL = {1}";
        private const string SelectUserSql = "SELECT ID_INDEX, USER_NAME FROM {0} WHERE ID_PANEL = {1}";
        
        private Type mFobButtonSet;
        /// <summary>
        /// Bound to deviceNo1 and rebuilt on each buttonSet1 change after init; FillControls
        /// searches it to reselect a stored value.
        /// </summary>
        private ArrayList mDeviceList1; //list of DevcieItem
        private ArrayList mDeviceList2; //list of DevcieItem
        /// <summary>
        /// False until FillControls has bound the type lists; until then the change handlers reset
        /// the set to Unused instead of querying.
        /// </summary>
        private bool mAfterInit;

        private IContainer components;
        private Label label4;
        private ComboBox buttonSet1;
        protected Label label5;
        protected ComboBox buttonSet2;
        private Label label6;
        private Label label7;
        protected ComboBox deviceNo1;
        protected ComboBox deviceNo2;

        public DGPSensorFob()
        {
            InitializeComponent();
        }

        public DGPSensorFob(Dictionary<string, int> fields, string tableName, DbCommand dbComm,
            TypeMaker typeMaker, PropBag.ServiceFunction svrFun)
            : base(dbComm, typeMaker, fields, tableName)
        {
            InitializeComponent();
            mRefreshItemGrid = svrFun;
        }

        // used by DGPSensorFob1235 to show Fob1235 specific controls
        protected internal void HideButtonSetEditors()
        {
            label4.Enabled = false;
            label5.Enabled = false;
            label6.Enabled = false;
            label7.Enabled = false;
            buttonSet1.Enabled = false;
            buttonSet2.Enabled = false;
            deviceNo1.Enabled = false;
            deviceNo2.Enabled = false;
            
            label4.Visible = false;
            label5.Visible = false;
            label6.Visible = false;
            label7.Visible = false;
            buttonSet1.Visible = false;
            buttonSet2.Visible = false;
            deviceNo1.Visible = false;
            deviceNo2.Visible = false;

            // Both edges are read from the current layout, so the form shrinks by the block's
            // laid-out height rather than a fixed amount.
            int bsTop = label4.Location.Y; // label 4 = "Button Set 1"
            int bsBottom = buttonSet2.Location.Y + buttonSet2.Size.Height;  // 2nd button set = last visible control
            this.Height -= (bsBottom - bsTop);
        }

        protected override void AddFields()
        {
            // Null marks a button set as not configured; FillControls tests for it before
            // restoring the combos.
            mFieldsData.Add("BS1_TYPE", null);
            mFieldsData.Add("BS1_VALUE", null);
            mFieldsData.Add("BS2_TYPE", null);
            mFieldsData.Add("BS2_VALUE", null);
            
            base.AddFields();
        }

        private void BuildDeviceList(DeviceType devType, ref ArrayList deviceList)
        // updates a passed ArrayList to either panel user list or output list, depending on the passed 'devType'
        {
            deviceList.Clear();

            // The panel lookup runs first for every kind; for panel users records[0][0] below
            // needs at least one row here.
            string sql = string.Format(SelectPanelSql, mKeyFields["ID_DGP"]);
            List<object[]> records = DBMgr.GetArray(mDbCommand, sql);

            if (devType == DeviceType.Outputs)
            {
                // Outputs are not read from the database: the list is 1 to 255, each shown as its
                // own number.
                for (int i = 1; i <= 255; i++)
                {
                    DeviceItem deviceItem = new DeviceItem(i, i.ToString());
                    deviceList.Add(deviceItem);
                }
                return;
            }

            // For panel 3 this gives SELECT ID_INDEX, USER_NAME FROM PanelUsers WHERE ID_PANEL =
            // 3, the table name coming from the enum name.
            if (devType == DeviceType.PanelUsers)
                sql = string.Format(SelectUserSql, devType.ToString(), records[0][0]);

            records = DBMgr.GetArray(mDbCommand, sql);
            foreach (object[] record in records)
            {
                // Each user keeps its index as DeviceIndex and is shown as the index, ". ", then
                // USER_NAME, e.g. "4. " plus the name.
                DeviceItem deviceItem = new DeviceItem((int)record[0],
                                record[0].ToString() + ". " + record[1].ToString());
                deviceList.Add(deviceItem);
            }
        }

        private void buttonSet1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Events raised before FillControls sets mAfterInit, such as from binding the
            // DataSource, end here: the set falls back to Unused and its device box is cleared and
            // disabled.
            if (!mAfterInit)
            {
                ((ComboBox)sender).SelectedIndex = (int)DeviceType.Unused;
                deviceNo1.SelectedIndex = -1;
                deviceNo1.Enabled = false;
                return;
            }

            int selectedindex = ((ComboBox)sender).SelectedIndex;
            // Positions 0 and 1 get a fresh list; the DataSource is cleared first so the combo
            // rebinds to the rebuilt contents of the same ArrayList, and SelectedIndex -1 leaves
            // no device chosen.
            if (selectedindex < (int)DeviceType.Unused)
            {
                deviceNo1.Enabled = true;
                BuildDeviceList((DeviceType)selectedindex, ref mDeviceList1);
                deviceNo1.DataSource = null;
                deviceNo1.DataSource = mDeviceList1;
                deviceNo1.SelectedIndex = -1;
            }
            else
            {
                // Unused clears and disables the device box, so ReadControlsData leaves the stored
                // value alone.
                deviceNo1.Text = string.Empty;
                deviceNo1.SelectedIndex = -1;
                deviceNo1.Enabled = false;
            }
        }

        private void buttonSet2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!mAfterInit)
            {
                ((ComboBox)sender).SelectedIndex = (int)DeviceType.Unused;
                deviceNo2.SelectedIndex = -1;
                deviceNo2.Enabled = false;    
                return;
            }
            
            int selectedindex = ((ComboBox)sender).SelectedIndex;
            if (selectedindex < (int)DeviceType.Unused)
            {
               
                deviceNo2.Enabled = true;
                BuildDeviceList((DeviceType)selectedindex, ref mDeviceList2);
                deviceNo2.DataSource = null;
                deviceNo2.DataSource = mDeviceList2;
                deviceNo2.SelectedIndex = -1;
            }
            else
            {
                deviceNo2.Text = string.Empty;
                deviceNo2.SelectedIndex = -1;
                deviceNo2.Enabled = false;
            }
        }

        protected override void ReadControlsData()
        {
            // The type is stored as the combo position. A value is written only while the device
            // box is enabled; otherwise the BS1_VALUE already in mFieldsData stays.
            mFieldsData["BS1_TYPE"] = buttonSet1.SelectedIndex;
            if (deviceNo1.Enabled)
            {
                if (deviceNo1.SelectedItem != null) // user list item selected
                {
                    DeviceItem deviceItem = (DeviceItem)deviceNo1.SelectedItem;
                    mFieldsData["BS1_VALUE"] = deviceItem.DeviceIndex;
                }
                else
                {
                    // No selected item means the number was typed into the editable box; this
                    // parse relies on CanStore, which OnOKClick runs first.
                    int bs1value = Int32.Parse(deviceNo1.Text);
                    mFieldsData["BS1_VALUE"] = bs1value;
                }
            }
            mFieldsData["BS2_TYPE"] = buttonSet2.SelectedIndex;
            if (deviceNo2.Enabled)
            {
                if (deviceNo2.SelectedItem != null) // user list item selected
                {
                    DeviceItem deviceItem = (DeviceItem)deviceNo2.SelectedItem;
                    mFieldsData["BS2_VALUE"] = deviceItem.DeviceIndex;
                }
                else
                {
                    int bs2value = Int32.Parse(deviceNo2.Text);
                    mFieldsData["BS2_VALUE"] = bs2value;
                }
            }
            
            base.ReadControlsData();
        }

        private int GetSelectedItem(int deviceIndex, ArrayList deviceList)
        // returns the index of the specified device index Item, used with device index fields
        {
            int i = 0;
            foreach (DeviceItem item in deviceList)
            {
                // Returns the first match; -1 makes FillControls show the raw number as text
                // instead, e.g. a user index with no matching row.
                if (item.DeviceIndex == deviceIndex)
                    return i;
                i++;
            }
            return -1;
        }

        protected override void FillControls()
        {
            base.FillControls();

            mFobButtonSet = mTypeMaker.GetDefType("FobButtonSet");
            // Binding happens while mAfterInit is still false, so any change event it raises
            // resets the set to Unused instead of querying the database.
            buttonSet1.DataSource = Enum.GetValues(mFobButtonSet);
            buttonSet2.DataSource = Enum.GetValues(mFobButtonSet);
           
            // fob 5700, 5600
            mDGPTypeMin = 15;
            // Both bounds are set to one value; DGPSensorFob1235 overwrites them after calling
            // this method.
            mDGPTypeMax = 15;

            // Created before mAfterInit turns true, since the restore below raises change events
            // that fill these lists.
            mDeviceList1 = new ArrayList();
            mDeviceList2 = new ArrayList();
            mAfterInit = true; // this helps to filter the events that triggerd by report tool load

            // Not Config Sensor => ""
            if (mFieldsData["BS1_TYPE"] != null)
          
            {
                // Setting the stored type raises buttonSet1_SelectedIndexChanged with mAfterInit
                // now true, which fills mDeviceList1; the search below needs that list built
                // first.
                buttonSet1.SelectedIndex = (int)mFieldsData["BS1_TYPE"];
            }
            // Not Config Sensor => -1
            if (mFieldsData["BS1_VALUE"] != null)
            {
                // A value with type Unused shows nothing chosen. Otherwise the value is reselected
                // by DeviceIndex, e.g. stored 4 selects the item whose DeviceIndex is 4, or is
                // typed into the box when no item matches.
                if ((int)mFieldsData["BS1_TYPE"]
                                        == (int)DeviceType.Unused)
                    deviceNo1.SelectedIndex = -1;
                else
                {
                    // the data might not be in ListItem formate
                    int selectedItem = GetSelectedItem(
                             (int)mFieldsData["BS1_VALUE"], mDeviceList1);
                    if (selectedItem != -1)
                        deviceNo1.SelectedIndex = selectedItem;
                    else
                        deviceNo1.Text = mFieldsData["BS1_VALUE"].ToString();
                }
            }
            else
                deviceNo1.SelectedIndex = -1;

            // Not Config Sensor => ""
            if (mFieldsData["BS2_TYPE"] != null)
            {
                buttonSet2.SelectedIndex = (int)mFieldsData["BS2_TYPE"];
            }
            // Not Config Sensor => -1
            if (mFieldsData["BS2_VALUE"] != null)
            {
                if ((int)mFieldsData["BS2_TYPE"] == (int)DeviceType.Unused)
                    deviceNo2.SelectedIndex = -1;
                else
                {
                    // the data might not be in ListItem formate
                    int selectedItem = GetSelectedItem(
                        (int)mFieldsData["BS2_VALUE"], mDeviceList2);
                    if (selectedItem != -1)
                        deviceNo2.SelectedIndex = selectedItem;
                    else
                        deviceNo2.Text = mFieldsData["BS2_VALUE"].ToString();
                }
            }
            else
                deviceNo2.SelectedIndex = -1;
        }

        protected override void OnOKClick()
        {
            // Runs before ReadControlsData so its Int32.Parse never sees bad text; DialogResult
            // None keeps the dialog open for correction.
            if (! CanStore())
            {
                MessageBox.Show(this, CultureResources.GetString(
                        "s_FillDevice"), CultureResources.GetString("s_error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1, 0);
                this.DialogResult = DialogResult.None;
                return;
            }
                        
            ReadControlsData();
            base.OnOKClick();
        }

        public override string GetName()
        {
            string sensorName = base.GetName();
            if (sensorName == String.Empty)
                return sensorName;

            string buttonStr1 = null;
            // Unused sets are left out; others show their FobButtonSet name. Types 0 and 1 with
            // values 4 and 12 give "name, A: 4, B: 12", where A and B are the enum names.
            if ((int)mFieldsData["BS1_TYPE"] != (int)DeviceType.Unused)
                buttonStr1 = Enum.GetName(mTypeMaker.GetDefType(
                    "FobButtonSet"), mFieldsData["BS1_TYPE"]);

            string buttonStr2 = null;
            if ((int)mFieldsData["BS2_TYPE"] != (int)DeviceType.Unused)
                buttonStr2 = Enum.GetName(mTypeMaker.GetDefType(
                    "FobButtonSet"), mFieldsData["BS2_TYPE"]);

            if (buttonStr1 != null && buttonStr2 != null)
                return String.Format("{0}, {1}: {2}, {3}: {4}", sensorName,
                    buttonStr1, mFieldsData["BS1_VALUE"],
                    buttonStr2, mFieldsData["BS2_VALUE"]);
            else if (buttonStr1 == null && buttonStr2 == null)
                return String.Format("{0}", sensorName);
            else if (buttonStr1 != null && buttonStr2 == null)
                return String.Format("{0}, {1}: {2}", sensorName,
                    buttonStr1, mFieldsData["BS1_VALUE"]);
            else
                return String.Format("{0}, {1}: {2}", sensorName,
                    buttonStr2, mFieldsData["BS2_VALUE"]);
        }

        /// <summary>
        /// Only a set that is not Unused and has no list item selected is checked: its typed text
        /// must parse as an Int32, so empty text fails.
        /// </summary>
        private bool CanStore()
        {
            if (buttonSet1.SelectedIndex != (int)DeviceType.Unused
                            && deviceNo1.SelectedIndex == -1)
            {
                try
                {
                    Int32.Parse(deviceNo1.Text);
                }
                catch(Exception)
                {
                    return false;
                }
            }
            if (buttonSet2.SelectedIndex != (int)DeviceType.Unused
                            && deviceNo2.SelectedIndex == -1)
            {
                try
                {
                    Int32.Parse(deviceNo2.Text);
                }
                catch(Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shared by deviceNo1 and deviceNo2. Since &amp;&amp; binds tighter than ||, a key is
        /// dropped when it is neither a digit nor backspace (8), or when it is '0' typed into an
        /// empty box; "0" alone is blocked, "10" is allowed. The test looks at the whole text, not
        /// the caret.
        /// </summary>
        private void deviceNo1_KeyPress(object sender, KeyPressEventArgs e)
        {
            string value = ((ComboBox)sender).Text;
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != 8 
                    || (e.KeyChar == '0' && value.Length == 0))
                e.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The type boxes are DropDownList, so only listed types can be picked; the device boxes
        /// stay editable, which is why numbers can be typed and are parsed from Text. Each
        /// SetChildIndex(x, 0) moves x to the front, so the last call's control ends up on top.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DGPSensorFob));
            this.label4 = new Label();
            this.buttonSet1 = new ComboBox();
            this.label5 = new Label();
            this.buttonSet2 = new ComboBox();
            this.label6 = new Label();
            this.label7 = new Label();
            this.deviceNo1 = new ComboBox();
            this.deviceNo2 = new ComboBox();
            this.SuspendLayout();
            // 
            // sensorLabel
            // 
            resources.ApplyResources(this.sensorLabel, "textBox1");
            // 
            // sensorID
            // 
            resources.ApplyResources(this.sensorID, "sensorID");
            // 
            // sensorType
            // 
            resources.ApplyResources(this.sensorType, "sensorType");
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // buttonSet1
            // 
            this.buttonSet1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.buttonSet1.FormattingEnabled = true;
            resources.ApplyResources(this.buttonSet1, "buttonSet1");
            this.buttonSet1.Name = "buttonSet1";
            this.buttonSet1.SelectedIndexChanged += new EventHandler(this.buttonSet1_SelectedIndexChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // buttonSet2
            // 
            this.buttonSet2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.buttonSet2.FormattingEnabled = true;
            resources.ApplyResources(this.buttonSet2, "buttonSet2");
            this.buttonSet2.Name = "buttonSet2";
            this.buttonSet2.SelectedIndexChanged += new EventHandler(this.buttonSet2_SelectedIndexChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // deviceNo1
            // 
            this.deviceNo1.FormattingEnabled = true;
            resources.ApplyResources(this.deviceNo1, "deviceNo1");
            this.deviceNo1.Name = "deviceNo1";
            this.deviceNo1.KeyPress += new KeyPressEventHandler(this.deviceNo1_KeyPress);
            // 
            // deviceNo2
            // 
            this.deviceNo2.FormattingEnabled = true;
            resources.ApplyResources(this.deviceNo2, "deviceNo2");
            this.deviceNo2.Name = "deviceNo2";
            this.deviceNo2.KeyPress += new KeyPressEventHandler(this.deviceNo1_KeyPress);
            // 
            // DGPSensorFob
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.deviceNo2);
            this.Controls.Add(this.deviceNo1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.buttonSet1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.buttonSet2);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label7);
            this.Name = "DGPSensorFob";
            this.Controls.SetChildIndex(this.Clear, 0);
            this.Controls.SetChildIndex(this.OKBtn, 0);
            this.Controls.SetChildIndex(this.sensorLabel, 0);
            this.Controls.SetChildIndex(this.sensorID, 0);
            this.Controls.SetChildIndex(this.sensorType, 0);
            this.Controls.SetChildIndex(this.label7, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.buttonSet2, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.buttonSet1, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.deviceNo1, 0);
            this.Controls.SetChildIndex(this.deviceNo2, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
