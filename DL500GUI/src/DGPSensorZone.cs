/*
 * A sensor dialog that extends DGPSensor with a supervision flag, a multi-zone flag and a
 * reserved-zone flag. FillControls fills both combo boxes from enum types that TypeMaker looks up
 * by name, and it restores the saved selections. When OK is pressed on a new record,
 * IsCreationPossible checks that the next ID_INDEX slots for the same DGP are free and sets
 * SetNumberOfSensors. After that, ReadControlsData stores the supervision choice, while
 * ReadControlsSubData sets the two zone flags for each sensor index.
 */
using System.Windows.Forms;
using DL500.Config;
using DL500.DB;

namespace DL500GUI
{
    class DGPSensorZone : DGPSensor
    {
        protected System.Type mDGPZoneNo;
        private System.Type mDGPSVisionFlag;
        private System.ComponentModel.IContainer components;
        protected ComboBox zonesCmb;
        private Label label4;
        private Label label5;
        private ComboBox supevisionCmb;
        private string mCheckZoneExistsSQL = "SELECT ID_INDEX FROM {0} WHERE ID_INDEX = {1} AND ID_DGP = {2}";

        public DGPSensorZone()
        {
            InitializeComponent();
        }

        public DGPSensorZone(System.Collections.Generic.Dictionary<string, int> fields, string tableName,
            System.Data.Common.DbCommand dbComm, TypeMaker typeMaker, PropBag.ServiceFunction svrFun)
            : base(dbComm, typeMaker, fields, tableName)
        {
            InitializeComponent();
            mRefreshItemGrid = svrFun;
        }

        protected override void AddFields()
        {
            // These keys are added with null values before base.AddFields runs, and FillControls
            // and ReadControlsData read and set them later.
            mFieldsData.Add("SUPERVISION_FLAG", null);
            mFieldsData.Add("MULTIZONE", null);
            mFieldsData.Add("RESERVED_ZONE", null);

            base.AddFields();
        }

        protected override void FillControls()
        {
            base.FillControls();

            mDGPZoneNo = mTypeMaker.GetDefType("WirelessDGPZonesNo");
            mDGPSVisionFlag = mTypeMaker.GetDefType("WirelessDGPSvisionFlag");

            // fill combo box
            zonesCmb.DataSource = System.Enum.GetValues(mDGPZoneNo);
            supevisionCmb.DataSource = System.Enum.GetValues(mDGPSVisionFlag);

            // The allowed type range is taken from the first and last elements of the enum's
            // values, which Enum.GetValues returns sorted.
            var types = ((int[])System.Enum.GetValues(mAllSensorTypes));
            mDGPTypeMin = types[0];
            mDGPTypeMax = types[types.Length - 1];

            // An existing record cannot change its zone count. Only new records may choose a
            // multi-zone layout.
            if (!IsRecordEmpty)
                zonesCmb.Enabled = false;

            if (mFieldsData["SUPERVISION_FLAG"] != null)
                supevisionCmb.SelectedIndex = (int)mFieldsData["SUPERVISION_FLAG"];

            // If MULTIZONE is null or false, the first item (a single zone) is selected. If it is
            // true, index 3 is selected, which gives four sensors in IsCreationPossible.
            if (!System.Convert.ToBoolean(mFieldsData["MULTIZONE"]))
                zonesCmb.SelectedIndex = 0;
            else
                zonesCmb.SelectedIndex = 3;          

        }

        /// <summary>
        /// For example, with SelectedIndex 3, ID_INDEX 10 and ID_DGP 2, rows 11, 12 and 13 are
        /// queried, and any match returns false. SetNumberOfSensors is set to 4 even when the
        /// method returns false.
        /// </summary>
        protected bool IsCreationPossible()
        {
            // index + x. see if exists
            if (zonesCmb.SelectedIndex > 0)
            {
                // this is a multi-zones creation. first we need to check if it's possible 
                SetNumberOfSensors = zonesCmb.SelectedIndex + 1;

                string sql = "";
                // start at 1 since [0] is the main sensor
                for (int i = 1; i <= zonesCmb.SelectedIndex; i++)
                {
                    sql = string.Format(mCheckZoneExistsSQL, mTableName, mKeyFields["ID_INDEX"] + i, mKeyFields["ID_DGP"]);
                    var list = DBMgr.GetArray(mDbCommand, sql);

                    if (list.Count > 0)
                        return false;
                }
            }
            else
                SetNumberOfSensors = 1;

            return true;
        }

        protected override void ReadControlsData()
        {
            mFieldsData["SUPERVISION_FLAG"] = supevisionCmb.SelectedIndex;
            // The zone flags are reset here, and ReadControlsSubData supplies their values for
            // each sensor.
            mFieldsData["MULTIZONE"] = null;
            mFieldsData["RESERVED_ZONE"] = null;

            base.ReadControlsData();
        }

        protected internal override void ReadControlsSubData(bool multi, int index)
        {
            // With multi true, index 0 gets MULTIZONE 1 and RESERVED_ZONE 0, and index 2 gets 0
            // and 1. A single sensor (multi false, index 0) gets 0 for both.
            mFieldsData["MULTIZONE"] = multi && index == 0 ? 1 : 0;
            mFieldsData["RESERVED_ZONE"] = index > 0 ? 1 : 0;
        }

        public override string GetName()
        {
            string source = base.GetName();

            // An empty base name is returned as it is, without the supervision suffix.
            if (source == string.Empty)
                return source;

            string str = System.Enum.GetName(mTypeMaker.GetDefType("WirelessDGPSvisionFlag"), mFieldsData["SUPERVISION_FLAG"]);
            return string.Format("{0}, {1}: {2}", source, CultureResources.GetString("SUPERVISION_FLAG_NAME"), str);
        }

        #region Events

        protected override void OnOKClick()
        {
            // Only new records are checked. Edits go straight to saving.
            if (IsRecordEmpty && !IsCreationPossible())
            {
                MessageBox.Show(this, CultureResources.GetString("s_CannotAdd"), CultureResources.GetString("s_error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                // Setting DialogResult to None keeps the dialog open so the user can pick a
                // different zone count.
                DialogResult = DialogResult.None;
            }
            else
            {
                // The field values are read before the base handler runs, so the base handler sees
                // the current selections.
                ReadControlsData();
                base.OnOKClick();
            }

        }

        #endregion Events

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DGPSensorZone));
            zonesCmb = new ComboBox();
            label4 = new Label();
            supevisionCmb = new ComboBox();
            label5 = new Label();
            SuspendLayout();
            resources.ApplyResources(sensorLabel, "textBox1");
            resources.ApplyResources(sensorID, "sensorID");
            resources.ApplyResources(sensorType, "sensorType");
            zonesCmb.DropDownStyle = ComboBoxStyle.DropDownList;
            zonesCmb.FormattingEnabled = true;
            resources.ApplyResources(zonesCmb, "zonesCmb");
            zonesCmb.Name = "zonesCmb";
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            supevisionCmb.DropDownStyle = ComboBoxStyle.DropDownList;
            supevisionCmb.FormattingEnabled = true;
            resources.ApplyResources(supevisionCmb, "supevisionCmb");
            supevisionCmb.Name = "supevisionCmb";
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            resources.ApplyResources(this, "$this");
            Controls.Add(label5);
            Controls.Add(supevisionCmb);
            Controls.Add(zonesCmb);
            Controls.Add(label4);
            Name = "DGPSensorZone";
            Controls.SetChildIndex(Clear, 0);
            Controls.SetChildIndex(OKBtn, 0);
            Controls.SetChildIndex(sensorLabel, 0);
            Controls.SetChildIndex(sensorID, 0);
            Controls.SetChildIndex(sensorType, 0);
            Controls.SetChildIndex(label4, 0);
            Controls.SetChildIndex(zonesCmb, 0);
            Controls.SetChildIndex(supevisionCmb, 0);
            Controls.SetChildIndex(label5, 0);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
