/*
 * Lets the user choose whether to convert the panel's template and, if so, to which model,
 * firmware version and template. The caller sets Model and Firmware from the connected panel,
 * shows the form, and then reads IsConvertionSelected and the ConverTo getters. Ticking the
 * checkbox fills the model list with upgrade targets that still have usable firmware. Picking a
 * model then fills the firmware list with versions whose DB version is not lower than the current
 * one, and fills the template list with templates for that model.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using DL500.Panel.Connection;
using DL500.Panel.Template;
using DL500.Utilities;
using DL500.Utilities.Configuration;
using DL500.Config;


namespace DL500GUI
{
    internal partial class PanelTemplateInfo : Form
    {
        // set model
        public string Model
        {
            // This text is later parsed with Enum.Parse as a PanelModel name, so it must be set
            // before the form loads. It must also match an enum member exactly, or the parse
            // throws.
            set { modelData.Text = value; }
        }

        // set firmware version
        public string Firmware
        {
            // The DB version read from this text by Utils.GetDBVer is the baseline that every
            // firmware list is filtered against.
            set { firmwareData.Text = value; }
        }

        /// <summary>
        /// Returns null when no model is selected, for example after the checkbox is cleared and
        /// the list is unbound.
        /// </summary>
        public string ConverToModel
        {
            get
            {
                return modelComboBox.SelectedItem == null ? null : modelComboBox.SelectedItem.ToString();
            }
        }

        public string ConverToFirmware
        { 
            get
            {
                return (firmwareComboBox.SelectedItem == null) ? null : firmwareComboBox.SelectedItem.ToString();
            }
        }


        /// <summary>
        /// The template list is bound to TemplateInfo objects, so this returns the selected
        /// template's Source rather than its display text.
        /// </summary>
        public string ConverToTemplate
        {
            get
            {
                var template = templateComboBox.SelectedItem as TemplateInfo;
                return template != null ? template.Source : null;
            }
        }

        public bool IsConvertionSelected
        {
            get { return conversionCheckBox.Checked; }
        }

        public PanelTemplateInfo()
        {
            InitializeComponent();
        }


        /// <summary>
        /// get compatible model lists
        /// </summary>
        /// <param name="model">Selected Model</param>
        /// <param name="dbVer">Selected Firmware DB version</param>
        /// <returns>Compatible model list</returns>
        private List<PanelModel> GetCompatibleModelList(PanelModel model, int dbVer)
        {
            // The candidates are the models listed in the current model's UpgradeList.
            var lowerModels = PanelModelData.ValueOf(model).UpgradeList;
            var compatibleList = new List<PanelModel>();

            foreach (var lowerModel in lowerModels)
            {
                 var fwList = PanelModelData.ValueOf(lowerModel).FirmwareList;

                 // Only the current model's own firmware is restricted by DB version here; other
                 // models keep their full list for this check.
                 if (lowerModel.ToString().Equals(model.ToString(), StringComparison.OrdinalIgnoreCase))
                     fwList = RemoveLowerDBVer(dbVer, fwList);

                // A model with no firmware left after filtering is not offered.
                if (fwList.Length >= 1)
                    compatibleList.Add(lowerModel);
            }

            return compatibleList;
        }

        /// <summary>
        /// get firmware version available lists
        /// </summary>
        /// <param name="model">Selected Model</param>
        /// <param name="dbVer">Selected Firmware DB version</param>
        /// <param name="fwList">firmware version available lists</param>
        /// <param name="temlateList">template available lists</param>
        private void GetFWverAndTemplateList(PanelModel model, int dbVer,
            out string [] fwList, out TemplateInfo[] temlateList)
        {
            fwList = PanelModelData.ValueOf(model).FirmwareList;

            // This compares against the label text, so the current model's list is narrowed in the
            // same way as in GetCompatibleModelList.
            if(model.ToString().Equals(modelData.Text, StringComparison.OrdinalIgnoreCase))
                fwList = RemoveLowerDBVer(dbVer, fwList);

            
            // A template's Model must equal the enum name exactly, using a case-sensitive ordinal
            // match.
            temlateList = Array.FindAll(TemplateInfo.Available(),
                o => (model.ToString().Equals(o.Model)));
        }
        

        /// <summary>
        /// remove lower version db based on selected firmware db ver
        /// </summary>
        /// <param name="dbVer">selected firmware's db version</param>
        /// <param name="allFirmwareVer">firmware ver available lists</param>
        /// <returns>firmware versions whose db version is not lower</returns>
        private string [] RemoveLowerDBVer(int dbVer, string [] allFirmwareVer)
        {
            var validFWList = new List<string>();

            foreach (var item in allFirmwareVer)
            {
                int fwDBver = Utils.GetDBVer(item);

                // For example, with dbVer 3 and firmware whose DB versions are 2, 3 and 5, the
                // last two are kept.
                if (fwDBver >= dbVer)
                    validFWList.Add(item);                
            }

            return validFWList.ToArray();
        }

           
        private void PanelTemplateInfo_Load(object sender, EventArgs e)
        {
            // Runs the same routine on load so the combos match the checkbox's initial state.
            ConversionCheckBoxChanged();
        }

        private void ConversionCheckBoxChanged()
        {
            if (conversionCheckBox.Checked == false)
            {
                modelComboBox.Enabled = false;
                // Unbinding empties the list, so the ConverTo getters return null.
                modelComboBox.DataSource = null;

                firmwareComboBox.Enabled = false;
                firmwareComboBox.DataSource = null;

                templateComboBox.Enabled = false;
                templateComboBox.DataSource = null;
                
                return;
            }            

            modelComboBox.Enabled = true;
            firmwareComboBox.Enabled = true;
            templateComboBox.Enabled = true;

            List<PanelModel> compatibleList = GetCompatibleModelList(
                (PanelModel)Enum.Parse(typeof(PanelModel), modelData.Text), Utils.GetDBVer(firmwareData.Text));
            
            // Binding raises SelectedIndexChanged, which fills the firmware and template lists for
            // the first model.
            modelComboBox.DataSource = compatibleList;
            modelComboBox.SelectedIndex = 0;
        }

        private void conversionCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ConversionCheckBoxChanged();
        }

        private void modelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            string selectedModel = cb.Text;
            
            // Text is empty while the list is unbound or has no item.
            if( selectedModel == string.Empty )
                return;


            string [] fwList, fulFilledFWList;
            TemplateInfo[] temlateList;
            GetFWverAndTemplateList(
                (PanelModel)Enum.Parse(typeof(PanelModel), selectedModel),
                Utils.GetDBVer(firmwareData.Text),
                out fwList,
                out temlateList);

            // This filter applies to every model, so the firmware list only ever shows versions at
            // or above the baseline DB version.
            fulFilledFWList = RemoveLowerDBVer(Utils.GetDBVer(firmwareData.Text), fwList);
            firmwareComboBox.DataSource = fulFilledFWList;
            // The guard is needed because setting index 0 on an empty list throws.
            if (fulFilledFWList.Length > 0)
                firmwareComboBox.SelectedIndex = 0;
            templateComboBox.DataSource = temlateList;
            if (temlateList.Length > 0)
                templateComboBox.SelectedIndex = 0;
        }
    }
}
