/*
 * A dialog that shows, adds, replaces or clears one wireless sensor record for a DGP in a database
 * table. The constructor reads the row picked by the key fields into a column-to-value dictionary,
 * and loading the form copies those values into the text boxes. The user types a seven-character
 * hex label: the first two digits are the sensor type and the last five are the sensor ID. OK
 * checks a newly typed label for a duplicate and then rewrites the slot, while Clear deletes the
 * record. Virtual hooks let derived dialogs add columns, add per-sensor data and change the
 * allowed type range.
 */
namespace DL500GUI
{
    using DL500.Config;
    using DL500.Utilities;
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Drawing;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;

    internal class DGPSensor : Form
    {
        private const string mDeleteSql = "DELETE FROM {0} WHERE ID_DGP = {1} AND SENSOR_ID = {2} AND SENSOR_TYPE = {3}";
        private const string mDeleteByIndexSql = "DELETE FROM {0} WHERE ID_DGP = {1} AND ID_INDEX = {2}";
        private const string mCheckSensorExistsSql = "SELECT SENSOR_ID FROM {0} WHERE SENSOR_ID = {1} AND ID_DGP = {2} AND SENSOR_TYPE = {3}";
        protected Type mAllSensorTypes;
        /// <summary>
        /// Inclusive bounds checked by IsSensorTypeValid. Nothing here sets them, so they stay zero
        /// unless a derived class assigns them.
        /// </summary>
        protected int mDGPTypeMin;
        protected int mDGPTypeMax;
        /// <summary>
        /// Holds the type parsed from the label or read from the database; -1 means the current
        /// label holds no valid type.
        /// </summary>
        protected int mSensorType = -1;
        protected string mTableName;
        /// <summary>
        /// Set while FillControls writes the label, so that its TextChanged event does not re-parse
        /// the text and change the buttons.
        /// </summary>
        private bool mDoNotCheck;
        /// <summary>
        /// Run after a save or a clear, but only when it is non-null.
        /// </summary>
        protected PropBag.ServiceFunction mRefreshItemGrid;
        /// <summary>
        /// The number of consecutive ID_INDEX rows that SaveData inserts.
        /// </summary>
        private int mNumberOfSensors = 1;
        protected Button Clear;
        /// <summary>
        /// Maps column name to value. Both the SELECT column list and ReadDBData's position-based
        /// mapping depend on this dictionary's enumeration order.
        /// </summary>
        protected Dictionary<string, object> mFieldsData;
        protected Dictionary<string, int> mKeyFields;
        protected TypeMaker mTypeMaker;
        protected DbCommand mDbCommand;
        protected TextBox sensorID;
        protected TextBox sensorLabel;
        protected TextBox sensorType;
        protected Button OKBtn;
        private Button cancelBtn;
        private GroupBox groupBox1;
        /// <summary>
        /// Two hex digits of type plus five hex digits of ID.
        /// </summary>
        private const int SENSOR_LABEL_LEN = 7;
        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;

        public DGPSensor()
        {
            this.InitializeComponent();
        }

        public DGPSensor(DbCommand dbComm, TypeMaker typeMaker, Dictionary<string, int> keyFields, string tableName)
        {
            this.InitializeComponent();
            this.Load += new EventHandler(this.DGPSensor_Load);
            this.mDbCommand = dbComm;
            this.mTypeMaker = typeMaker;
            this.mKeyFields = keyFields;
            this.mTableName = tableName;
            this.mFieldsData = new Dictionary<string, object>();
            this.AddFields();
            // ReadDBData returns false when no row matches the key conditions. In that case every
            // value stays null.
            this.IsRecordEmpty = !this.ReadDBData();
            this.SetSensorTypes();
            // Convert.ToInt32 turns a null value into 0, so an empty record gives type 0.
            // FillControls skips that type because it needs a value above zero.
            this.mSensorType = Convert.ToInt32(this.mFieldsData["SENSOR_TYPE"]);
        }

        protected internal void HideSensorIDEditor()
        {
            this.label2.Enabled = false;
            this.label2.Visible = false;
            this.sensorID.Enabled = false;
            this.sensorID.Visible = false;
        }

        protected internal Point GetSensorIDLabelLocation()
        {
            return this.label2.Location;
        }

        protected internal Point GetSensorIDTextLocation()
        {
            return this.sensorID.Location;
        }

        protected virtual void AddFields()
        {
            this.mFieldsData.Add("SENSOR_TYPE", null);
            this.mFieldsData.Add("SENSOR_ID", null);
        }

        /// <summary>
        /// Runs on Load, after the constructor has read the record. OK and Clear are enabled only
        /// when a record exists.
        /// </summary>
        public void OnFormLoad()
        {
            this.OKBtn.Enabled = false;
            this.cancelBtn.Focus();
            if (this.IsRecordEmpty)
            {
                this.Clear.Enabled = false;
                this.OKBtn.Enabled = false;
            }
            else
            {
                this.Clear.Enabled = true;
                this.OKBtn.Enabled = true;
            }
            this.FillControls();
        }

        /// <summary>
        /// Null when there is no record or after Clear.
        /// </summary>
        public int? SensorId
        {
            get
            {
                return (int?) this.mFieldsData["SENSOR_ID"];
            }
        }

        protected virtual void SetExtraData(int index)
        {
        }

        public int? SensorType
        {
            get
            {
                return (int?) this.mFieldsData["SENSOR_TYPE"];
            }
        }

        /// <summary>
        /// Uppercases each typed character and drops any that is not a hex digit or backspace.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.KeyChar = char.ToUpper(e.KeyChar);
            if (!(char.IsDigit(e.KeyChar) || ((e.KeyChar == '\b') || (((e.KeyChar == 'A') || (e.KeyChar == 'B')) || ((e.KeyChar == 'C') || (e.KeyChar == 'D') || (e.KeyChar == 'E') || (e.KeyChar == 'F'))))))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Splits a label such as "1A0012F" into type 0x1A (26) and ID text "0012F". The label must
        /// have at least seven characters.
        /// </summary>
        private int CheckTypeVlidity(string sensorLabel, out string sensorID)
        {
            string str = sensorLabel.Substring(0, 2);
            int num = int.Parse(str, NumberStyles.AllowHexSpecifier);
            sensorID = sensorLabel.Substring(2, 5);
            return num;
        }

        public virtual bool IsSensorTypeValid(int type)
        {
            if ((type >= this.mDGPTypeMin) && (type <= this.mDGPTypeMax))
            {
                return true;
            }
            return false;
        }

        public virtual void AfterSensorLabelEntered(bool valid)
        {
        }

        /// <summary>
        /// A seven-character label with a type in range fills the ID and type boxes and enables OK
        /// and Clear. A seven-character label with a type out of range only resets mSensorType,
        /// leaving the boxes and buttons as they were. Any other length empties the boxes and
        /// disables both buttons.
        /// </summary>
        private void SensorLabelChanged(string sensor)
        {
            string str;
            if (sensor.Length == SENSOR_LABEL_LEN)
            {
                this.mSensorType = this.CheckTypeVlidity(sensor, out str);
                if (this.IsSensorTypeValid(this.mSensorType))
                {
                    this.sensorID.Text = str;
                    string name = Enum.GetName(this.mAllSensorTypes, this.mSensorType);
                    this.sensorType.Text = name;
                    this.OKBtn.Enabled = true;
                    this.Clear.Enabled = true;
                    this.AfterSensorLabelEntered(true);
                    return;
                }
            }
            else
            {
                this.sensorID.Text = "";
                this.sensorType.Text = "";
                this.OKBtn.Enabled = false;
                this.Clear.Enabled = false;
            }
            this.mSensorType = -1;
            this.AfterSensorLabelEntered(false);
        }

        public bool IsRecordEmpty { get; set;}

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (!this.mDoNotCheck)
            {
                this.SensorLabelChanged(((TextBox) sender).Text);
            }
        }

        /// <summary>
        /// Reads the ID box as hex, so "0012F" gives 303.
        /// </summary>
        protected virtual int GetDBSensorID()
        {
            return int.Parse(this.sensorID.Text, NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// Formats the stored ID as five hex digits. A null ID formats to an empty string, and
        /// GetName relies on that.
        /// </summary>
        protected virtual string GetGUISensorID()
        {
            return string.Format("{0:X5}", this.mFieldsData["SENSOR_ID"]);
        }

        /// <summary>
        /// Deletes by DGP, ID and type, which all come from the controls, then clears the sync flag
        /// on the DGP's panel and index. The DGPS lookup expects a row for this DGP.
        /// </summary>
        private void RemoveDGPSensor()
        {
            int dBSensorID = this.GetDBSensorID();
            string sql = string.Format("DELETE FROM {0} WHERE ID_DGP = {1} AND SENSOR_ID = {2} AND SENSOR_TYPE = {3}", new object[] { this.mTableName, this.mKeyFields["ID_DGP"], dBSensorID, this.mSensorType });
            DBMgr.ModifyData(this.mDbCommand, sql);
            this.sensorID.Text = "";
            this.sensorType.Text = "";
            this.OKBtn.Enabled = false;
            string str2 = "SELECT ID_PANEL, ID_INDEX FROM DGPS WHERE ID_DGP = " + this.mKeyFields["ID_DGP"];
            List<object[]> array = DBMgr.GetArray(this.mDbCommand, str2);
            SyncTableMgr.RemoveSynchFlag((int) array[0][0], ATSDevices.DgpDev.ToString(), (int) array[0][1], this.mDbCommand);
        }

        /// <summary>
        /// Deletes by slot index rather than by ID and type; SaveData uses it to clear the slot it
        /// writes, which is on another DGP when a copied sensor is pasted.
        /// </summary>
        private void RemoveDGPSensor(Dictionary<string, int> keyFields)
        {
            string sql = string.Format("DELETE FROM {0} WHERE ID_DGP = {1} AND ID_INDEX = {2}", this.mTableName, keyFields["ID_DGP"], keyFields["ID_INDEX"]);
            DBMgr.ModifyData(this.mDbCommand, sql);
            this.sensorID.Text = "";
            this.sensorType.Text = "";
            this.OKBtn.Enabled = false;
            string str2 = "SELECT ID_PANEL, ID_INDEX FROM DGPS WHERE ID_DGP = " + keyFields["ID_DGP"];
            List<object[]> array = DBMgr.GetArray(this.mDbCommand, str2);
            SyncTableMgr.RemoveSynchFlag((int) array[0][0], ATSDevices.DgpDev.ToString(), (int) array[0][1], this.mDbCommand);
        }

        private void ClearFieldsData()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in this.mFieldsData)
            {
                dictionary.Add(pair.Key, null);
            }
            this.mFieldsData = dictionary;
        }

        private void Clear_Click(object sender, EventArgs e)
        {
            this.RemoveDGPSensor();
            // Values are nulled but the keys are kept, so the column set stays intact for later
            // reads and inserts.
            this.ClearFieldsData();
            if (this.mRefreshItemGrid != null)
            {
                this.mRefreshItemGrid();
            }
        }

        /// <summary>
        /// An existing ID makes the label read-only, so a stored sensor cannot be retyped.
        /// OKBtn_Click also relies on this to skip the duplicate check. For type 26 and ID "0012F",
        /// the label becomes "1A0012F".
        /// </summary>
        protected virtual void FillControls()
        {
            this.mDoNotCheck = true;
            if (this.mFieldsData["SENSOR_ID"] != null)
            {
                this.sensorLabel.ReadOnly = true;
            }
            this.sensorID.Text = this.GetGUISensorID();
            if (this.mSensorType > 0)
            {
                this.sensorType.Text = Enum.GetName(this.mAllSensorTypes, this.mSensorType);
                this.sensorLabel.Text = string.Format("{0:X2}{1}", this.mSensorType, this.sensorID.Text);
            }
            this.mDoNotCheck = false;
        }

        private void DGPSensor_Load(object sender, EventArgs e)
        {
            this.OnFormLoad();
        }

        protected virtual void SetSensorTypes()
        {
            this.mAllSensorTypes = this.mTypeMaker.GetDefType("WirelessDGPSensorType");
        }

        /// <summary>
        /// Returns "0012F, TypeName", or empty when there is no ID.
        /// </summary>
        public virtual string GetName()
        {
            string gUISensorID = this.GetGUISensorID();
            if (string.IsNullOrEmpty(gUISensorID))
            {
                return string.Empty;
            }
            return string.Format("{0}, {1}", this.GetGUISensorID(), Enum.GetName(this.mAllSensorTypes, this.mSensorType));
        }

        protected int SetNumberOfSensors
        {
            set
            {
                this.mNumberOfSensors = value;
            }
        }

        /// <summary>
        /// Column values are matched by position: the n-th dictionary key takes the n-th column of
        /// the first row. DBNull becomes null. Only the first row is used.
        /// </summary>
        private bool ReadDBData()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            string sql = this.BuildReadSQLString();
            List<object[]> array = DBMgr.GetArray(this.mDbCommand, sql);
            if (array.Count == 0)
            {
                return false;
            }
            int num = 0;
            foreach (KeyValuePair<string, object> pair in this.mFieldsData)
            {
                if (array[0][num] == DBNull.Value)
                {
                    dictionary.Add(pair.Key, null);
                }
                else
                {
                    dictionary.Add(pair.Key, array[0][num]);
                }
                num++;
            }
            this.mFieldsData = dictionary;
            return true;
        }

        protected virtual void OnOKClick()
        {
            this.SaveData(this.mKeyFields);
        }

        /// <summary>
        /// Clears the sync flag and the target slot, then inserts mNumberOfSensors rows. Each row
        /// gets the key fields, with ID_INDEX offset by the loop index. For example, ID_INDEX 4
        /// with three sensors writes rows 4, 5 and 6. The key entries are removed after each insert
        /// so that the next Add does not throw on a duplicate key. mFieldsData must not already
        /// hold any key-field name.
        /// </summary>
        public void SaveData(Dictionary<string, int> keyFields)
        {
            string str = "SELECT ID_PANEL, ID_INDEX FROM DGPS WHERE ID_DGP = " + keyFields["ID_DGP"];
            List<object[]> array = DBMgr.GetArray(this.mDbCommand, str);
            SyncTableMgr.RemoveSynchFlag((int) array[0][0], ATSDevices.DgpDev.ToString(), (int) array[0][1], this.mDbCommand);
            string str2 = null;
            this.RemoveDGPSensor(keyFields);
            for (int i = 0; i < this.mNumberOfSensors; i++)
            {
                int num2 = 0;
                foreach (KeyValuePair<string, int> pair in keyFields)
                {
                    num2 = pair.Value;
                    if (pair.Key.Equals("ID_INDEX", StringComparison.InvariantCultureIgnoreCase))
                    {
                        num2 += i;
                    }
                    this.mFieldsData.Add(pair.Key, num2);
                }
                // The hooks run after the keys are added, so they can see them, and before the
                // INSERT is built from mFieldsData.
                this.SetExtraData(i);
                this.ReadControlsSubData(this.mNumberOfSensors > 1, i);
                str2 = SqlCommandBuilder.BuildInsertSQLCommand(this.mTableName, this.mFieldsData);
                DBMgr.ModifyData(this.mDbCommand, str2);
                foreach (KeyValuePair<string, int> pair2 in keyFields)
                {
                    this.mFieldsData.Remove(pair2.Key);
                }
            }
        }

        protected internal virtual void ReadControlsSubData(bool multi, int index)
        {
        }

        /// <summary>
        /// Any query failure counts as "exists", which makes OKBtn_Click refuse to save.
        /// </summary>
        public bool SensorAlreadyExists(int sensorId, int sensorType, int dgpId)
        {
            string sql = string.Format("SELECT SENSOR_ID FROM {0} WHERE SENSOR_ID = {1} AND ID_DGP = {2} AND SENSOR_TYPE = {3}", new object[] { this.mTableName, sensorId, dgpId, sensorType });
            try
            {
                System.Collections.ArrayList singleValuesArray = DBMgr.GetSingleValuesArray(this.mDbCommand, sql);
                if (singleValuesArray.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private void OKBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Only a newly typed label (label not read-only) is checked for a duplicate. On a
                // duplicate the dialog shows the message and does not save. Because OKBtn has
                // DialogResult.OK, a modal dialog still closes after this handler returns.
                if (!this.sensorLabel.ReadOnly && this.ValidateSensorType())
                {
                    string format = CultureResources.GetString("s_sensorExists");
                    MessageBox.Show(this, string.Format(format, this.sensorLabel.Text), CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, (MessageBoxOptions) 0);
                    this.sensorID.Text = "";
                    this.sensorType.Text = "";
                }
                else
                {
                    this.OnOKClick();
                    if (this.mRefreshItemGrid != null)
                    {
                        this.mRefreshItemGrid();
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private bool ValidateSensorType()
        {
            return this.SensorAlreadyExists(this.GetDBSensorID(), this.mSensorType, this.mKeyFields["ID_DGP"]);
        }

        /// <summary>
        /// Produces "K1 = v1 AND K2 = v2". The loop adds a trailing " AND ", and its five
        /// characters are then cut off. No keys give an empty string.
        /// </summary>
        private string BuildKeyConditions()
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, int> pair in this.mKeyFields)
            {
                builder.Append(string.Format("{0} = {1}", pair.Key, pair.Value));
                builder.Append(string.Format(" AND ", new object[0]));
            }
            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 5, 5);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The comma-joined column list follows the same dictionary order that ReadDBData uses to
        /// read the row. The last key is passed as the final argument.
        /// </summary>
        private string BuildReadSQLString()
        {
            string columnName = "";
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in this.mFieldsData)
            {
                builder.Append(pair.Key.ToString());
                builder.Append(", ");
                columnName = pair.Key;
            }
            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 2, 2);
            }
            return SqlCommandBuilder.BuildSelectSQLCommand(this.mTableName, builder.ToString(), this.BuildKeyConditions(), columnName);
        }

        protected virtual void ReadControlsData()
        {
            // The type is parsed back from the enum name in the type box, and the ID from its hex
            // text.
            this.mFieldsData["SENSOR_TYPE"] = (int) Enum.Parse(this.mAllSensorTypes, this.sensorType.Text);
            this.mFieldsData["SENSOR_ID"] = this.GetDBSensorID();
        }

        /// <summary>
        /// Reorders five hex digits d0d1d2d3d4 into d3d4d1d2d0, so 0x12345 gives "45231". IDs above
        /// 0xFFFFF lose digits, because only the first five characters are used.
        /// </summary>
        public static string GetInvertedToGUI(int sensorId)
        {
            string str = string.Format("{0:X5}", sensorId);
            return (str[3].ToString() + str[4].ToString() + str[1].ToString() + str[2].ToString() + str[0].ToString());
        }

        /// <summary>
        /// The inverse of GetInvertedToGUI: it takes digits 4, 2, 3, 0 and 1 and parses them as
        /// hex, so 0x45231 gives 0x12345.
        /// </summary>
        public static int GetInvertedToDB(int sensorId)
        {
            string str = string.Format("{0:X5}", sensorId);
            str = str[4].ToString() + str[2].ToString() + str[3].ToString() + str[0].ToString() + str[1].ToString();
            return int.Parse(str, NumberStyles.AllowHexSpecifier);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls from resources and wires the label's TextChanged and KeyPress events
        /// and the Clear and OK clicks. The ID and type boxes are read-only and cannot be tabbed
        /// to. OK is the accept button, and Cancel is the cancel button. Clear has DialogResult.No,
        /// so it also closes a modal dialog.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DGPSensor));
            this.Clear = new Button();
            this.OKBtn = new Button();
            this.sensorLabel = new TextBox();
            this.sensorID = new TextBox();
            this.sensorType = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.groupBox1 = new GroupBox();
            this.cancelBtn = new Button();
            base.SuspendLayout();
            this.Clear.DialogResult = DialogResult.No;
            resources.ApplyResources(this.Clear, "Clear");
            this.Clear.Name = "Clear";
            this.Clear.UseVisualStyleBackColor = true;
            this.Clear.Click += new EventHandler(this.Clear_Click);
            this.OKBtn.DialogResult = DialogResult.OK;
            resources.ApplyResources(this.OKBtn, "OKBtn");
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.UseVisualStyleBackColor = true;
            this.OKBtn.Click += new EventHandler(this.OKBtn_Click);
            resources.ApplyResources(this.sensorLabel, "sensorLabel");
            this.sensorLabel.Name = "sensorLabel";
            this.sensorLabel.TextChanged += new EventHandler(this.textBox1_TextChanged);
            this.sensorLabel.KeyPress += new KeyPressEventHandler(this.textBox1_KeyPress);
            resources.ApplyResources(this.sensorID, "sensorID");
            this.sensorID.Name = "sensorID";
            this.sensorID.ReadOnly = true;
            this.sensorID.TabStop = false;
            resources.ApplyResources(this.sensorType, "sensorType");
            this.sensorType.Name = "sensorType";
            this.sensorType.ReadOnly = true;
            this.sensorType.TabStop = false;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            this.cancelBtn.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.cancelBtn, "cancelBtn");
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.UseVisualStyleBackColor = true;
            base.AcceptButton = this.OKBtn;
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.cancelBtn;
            base.Controls.Add(this.cancelBtn);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.sensorType);
            base.Controls.Add(this.sensorID);
            base.Controls.Add(this.sensorLabel);
            base.Controls.Add(this.OKBtn);
            base.Controls.Add(this.Clear);
            base.Controls.Add(this.groupBox1);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.Name = "DGPSensor";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
