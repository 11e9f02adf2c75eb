/*
 * Edits a fob model by its encryption key, reusing the DGPSensorFob dialog. The constructor builds
 * the key controls, then AdjustNewLayout calls HideButtonSetEditors and HideSensorIDEditor, moves
 * the key label and box to the sensor ID positions and shrinks the dialog. The key is shown and
 * stored as six hex digits in STRONG_KEY. OnOKClick validates it before the base OK path calls
 * ReadControlsData, which parses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
    internal class DGPSensorFob1235 : DGPSensorFob
    {
        private const int FOB_TYPE = 1;
        private const int ENC_KEY_LEN = 6;

        private IContainer components;
        protected TextBox encKeyTextBox;
        protected Label encKeyLabel;

        public DGPSensorFob1235()
        {
            InitializeComponent();
        }

        public DGPSensorFob1235(Dictionary<string, int> fields, string tableName, DbCommand dbComm,
            TypeMaker typeMaker, PropBag.ServiceFunction svrFun)
            : base(fields, tableName, dbComm, typeMaker, svrFun)
        {
            InitializeComponent();
            // Layout is adjusted only after InitializeComponent has created the key controls; the
            // length limit matches the check in EncryptionKeyValidation.
            AdjustNewLayout();
            encKeyTextBox.MaxLength = ENC_KEY_LEN;
        }

        // The class using the exsiting winforms class for fob, and adding stuffs
        // So I need to hide some stuffs and moving the control few pixels down.
        private void AdjustNewLayout()
        {
            // Sensor ID positions are read before the editors are hidden.
            Point sensorIDLabelLoc = GetSensorIDLabelLocation();
            Point sensorIDTextLoc = GetSensorIDTextLocation();
            
            // hide fob 5700, 5600  control
            HideButtonSetEditors();
            // hide the sensorID textBox
            HideSensorIDEditor();

            // Captured before the move; with the designer values the key block spans 162 + 20 -
            // 141 = 41 pixels, the amount the dialog shrinks.
            int encKeyLabelTopY = encKeyLabel.Location.Y;
            int downY = encKeyTextBox.Location.Y + encKeyTextBox.Height;        
           
            // Move the encryption key controls to the sensor ID location
            encKeyLabel.SetBounds(sensorIDLabelLoc.X, sensorIDLabelLoc.Y, 0, 0,
                                    BoundsSpecified.Location);
            encKeyTextBox.SetBounds(sensorIDTextLoc.X, sensorIDTextLoc.Y, 0, 0,
                                    BoundsSpecified.Location);

            //Adjust dialog height
            this.Height -= (downY - encKeyLabelTopY);
        }

        protected override void FillControls()
        {
            base.FillControls();
            // 1235 - 1st fob
            mDGPTypeMin = FOB_TYPE;
            mDGPTypeMax = FOB_TYPE;
            if (mFieldsData["STRONG_KEY"] != null)
            {
                // X6 pads to six upper-case hex digits, e.g. 0xAB12 shows as 00AB12.
                encKeyTextBox.Text = String.Format("{0:X6}", 
                    mFieldsData["STRONG_KEY"]);
            }
        }

        protected override void SetSensorTypes()
        {
            mAllSensorTypes = mTypeMaker.GetDefType("WirelessDGPSensorType1235");
        }

        protected override String GetGUISensorID()
        {
            if (mFieldsData["SENSOR_ID"] == null)
                return null; // no sensor id assigned
            return DGPSensor.GetInvertedToGUI((int)mFieldsData["SENSOR_ID"]);
        }

        protected override int GetDBSensorID()
        {
            // The text is read as hex before DGPSensor.GetInvertedToDB converts it.
            return DGPSensor.GetInvertedToDB(Int32.Parse(sensorID.Text,
                System.Globalization.NumberStyles.AllowHexSpecifier));
        }

        protected override void OnOKClick()
        {
            // An empty string means valid; anything else is the message to show.
            string invalidMessage = EncryptionKeyValidation();
            if (invalidMessage != string.Empty)
            {    
                this.DialogResult = DialogResult.None;
                MessageBox.Show(this, invalidMessage, CultureResources.GetString("s_error"),
                                MessageBoxButtons.OK, MessageBoxIcon.Hand,
                                MessageBoxDefaultButton.Button1, 0);
                return;
            }
            base.OnOKClick();
        }

        protected override void ReadControlsData()
        {
            // Safe to parse only after EncryptionKeyValidation, which checks for exactly six hex
            // digits.
            mFieldsData["STRONG_KEY"] = Int32.Parse(encKeyTextBox.Text,
                    System.Globalization.NumberStyles.AllowHexSpecifier);
            // The key is stored before the base reads the button-set fields.
            base.ReadControlsData();
        }

        protected override void AddFields()
        {
            mFieldsData.Add("STRONG_KEY", null);
            base.AddFields();
        }

        private string EncryptionKeyValidation()
        {
            // The length and the hex digits are both checked, since pasted text skips the key press
            // filter; focus moves to the box so the user can correct it.
            int parsedKey;
            // Six hex digits reach at most FFFFFF = 16777215, so a key that passes never overflows
            // Int32; "00ab12" also passes, as hex parsing accepts either case.
            if (encKeyTextBox.Text.Length != ENC_KEY_LEN ||
                !Int32.TryParse(encKeyTextBox.Text, System.Globalization.NumberStyles.AllowHexSpecifier,
                    System.Globalization.CultureInfo.InvariantCulture, out parsedKey))
            {
                encKeyTextBox.Focus();
                return CultureResources.GetString("ENCRYPTION_KEY_VALIDATION");
            }
            return String.Empty;
        }

        public override string GetName()
        {
            string sensorName = base.GetName();
            if (sensorName == String.Empty)
                return sensorName;
            // Adds the key after the base name, e.g. "name, 00AB12"; an empty base name is
            // returned alone.
            return String.Format("{0}, {1}", sensorName, String.Format("{0:X6}", mFieldsData["STRONG_KEY"]));
        }

        private void encKeyTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Upper-casing KeyChar makes typed a to f enter as A to F; keys other than hex digits
            // and backspace are dropped.
            e.KeyChar = Char.ToUpper(e.KeyChar);
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != (char)Keys.Back &&
                    e.KeyChar != 'A' && e.KeyChar != 'B' && e.KeyChar != 'C' &&
                    e.KeyChar != 'D' && e.KeyChar != 'E' && e.KeyChar != 'F')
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

        private void InitializeComponent()
        {
            this.encKeyTextBox = new TextBox();
            this.encKeyLabel = new Label();
            this.SuspendLayout();
            // 
            // sensorLabel
            // 
            this.sensorLabel.Margin = new Padding(4, 4, 4, 4);
            // 
            // sensorID
            // 
            this.sensorID.Margin = new Padding(4, 4, 4, 4);
            // 
            // sensorType
            // 
            this.sensorType.Margin = new Padding(4, 4, 4, 4);
            // 
            // encKeyTextBox
            // 
            this.encKeyTextBox.Location = new Point(9, 162);
            this.encKeyTextBox.Margin = new Padding(2, 2, 2, 2);
            this.encKeyTextBox.Name = "encKeyTextBox";
            this.encKeyTextBox.Size = new Size(128, 20);
            this.encKeyTextBox.TabIndex = 21;
            this.encKeyTextBox.KeyPress += new KeyPressEventHandler(this.encKeyTextBox_KeyPress);
            // 
            // encKeyLabel
            // 
            this.encKeyLabel.AutoSize = true;
            this.encKeyLabel.Location = new Point(9, 141);
            this.encKeyLabel.Margin = new Padding(2, 0, 2, 0);
            this.encKeyLabel.Name = "encKeyLabel";
            this.encKeyLabel.Size = new Size(77, 13);
            this.encKeyLabel.TabIndex = 22;
            this.encKeyLabel.Text = "Encryption key";
            // 
            // DGPSensorFob1235
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(334, 271);
            this.Controls.Add(this.encKeyTextBox);
            this.Controls.Add(this.encKeyLabel);
            this.Margin = new Padding(3, 3, 3, 3);
            this.Name = "DGPSensorFob1235";
            this.Controls.SetChildIndex(this.buttonSet2, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.deviceNo1, 0);
            this.Controls.SetChildIndex(this.deviceNo2, 0);
            this.Controls.SetChildIndex(this.encKeyLabel, 0);
            this.Controls.SetChildIndex(this.encKeyTextBox, 0);
            this.Controls.SetChildIndex(this.Clear, 0);
            this.Controls.SetChildIndex(this.OKBtn, 0);
            this.Controls.SetChildIndex(this.sensorLabel, 0);
            this.Controls.SetChildIndex(this.sensorID, 0);
            this.Controls.SetChildIndex(this.sensorType, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
