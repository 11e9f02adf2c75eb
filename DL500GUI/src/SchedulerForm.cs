/*
 * Hosts a TaskSchedulerCtrl in panel1 and redraws it from three inputs: the chosen schedule, the
 * week or month period and the picker's date. Each handler ends in the same InputDataChanged call,
 * built from the selectedMode and selectedScheduleIndex fields, and the previous and next buttons
 * step the date by one period. The initInProgress flag keeps the selection handlers quiet while
 * the constructor fills the combo boxes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DL500.Config;
using DL500GUI.Reflection;

namespace DL500GUI
{
    internal partial class SchedulerForm : Form
    {
        #region Local vars
        private TaskSchedulerCtrl schedulerCtrl;
	    private List<ItemData2> scheduleList;
        private int selectedScheduleIndex=0;
        private OnDateChaged dateChangedFun;
        private TaskSchedulMode selectedMode;
        /// <summary>
        /// Stays true until both combo boxes are filled, because setting their SelectedIndex raises
        /// the handlers before schedulerCtrl exists.
        /// </summary>
        private bool initInProgress = true;
        #endregion

        #region Constructor + Initialization
        public SchedulerForm(List<ItemData2> scheduleList, int selectedScheduleIndex, OnDateChaged dateChengedFun)
        {
            InitializeComponent();
            this.scheduleList = scheduleList;
            this.selectedScheduleIndex = selectedScheduleIndex;
            this.dateChangedFun = dateChengedFun;

            scheduleName.Items.AddRange(scheduleList.ToArray());
            scheduleName.SelectedIndex = selectedScheduleIndex;

            (toolStrip1.Items["periode"] as ToolStripComboBox).Items.Add(CultureResources.GetString("WEEK_NAME"));
            (toolStrip1.Items["periode"] as ToolStripComboBox).Items.Add(CultureResources.GetString("MONTH_NAME"));
            (toolStrip1.Items["periode"] as ToolStripComboBox).SelectedIndex =0;
            
            schedulerCtrl = new TaskSchedulerCtrl(scheduleList, selectedScheduleIndex, dateChangedFun);
            this.panel1.Controls.Add(schedulerCtrl);
            schedulerCtrl.Dock = DockStyle.Fill;

            // Matches entry 0 of the period combo, which was selected above while the handlers
            // were still quiet.
            selectedMode = TaskSchedulMode.Week;
            initInProgress = false;
            // The first draw happens here, once, since every event raised during setup returned
            // early.
            schedulerCtrl.InputDataChanged(dateTimePicker1.Value, selectedMode, selectedScheduleIndex);
        }
        #endregion

        private void SchedulerForm_Load(object sender, EventArgs e)
        {

        }

        private void scheduleName_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
                return;
            // Passes the item's own index field, not its position in the combo, so the two differ
            // if the list is not in index order.
            selectedScheduleIndex = (scheduleName.SelectedItem as ItemData2).index;
            schedulerCtrl.InputDataChanged(dateTimePicker1.Value, selectedMode, selectedScheduleIndex);
        }

        private void periode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
                return;
            // The cast relies on combo positions 0 and 1 mapping to the enum values in the order
            // the week and month entries were added.
            selectedMode = ((TaskSchedulMode)(toolStrip1.Items["periode"] as ToolStripComboBox).SelectedIndex); ;
            schedulerCtrl.InputDataChanged(dateTimePicker1.Value, selectedMode, selectedScheduleIndex);
        }

        private void dateTimePicker1_ValueChanged(object sender, EventArgs e)
        {
            if (initInProgress)
                return;
            schedulerCtrl.InputDataChanged(dateTimePicker1.Value, selectedMode, selectedScheduleIndex);
        }

        private void nextBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedMode == TaskSchedulMode.Week)
                {
                    dateTimePicker1.Value = dateTimePicker1.Value + new TimeSpan(7, 0, 0, 0);
                }
                else
                {
                    // AddMonths clamps to the last valid day, so a step from the 31st into a
                    // 30-day month lands on the 30th, and later steps keep that day.
                    dateTimePicker1.Value = dateTimePicker1.Value.AddMonths(1);
                }
            }
            catch (Exception ex)
            {
                // Reached when the stepped value falls outside the range the picker accepts; the
                // view then jumps to today instead of staying where it was.
                dateTimePicker1.Value = DateTime.Now;
            }

            schedulerCtrl.InputDataChanged(dateTimePicker1.Value, selectedMode, selectedScheduleIndex);
        }

        private void PrevBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedMode == TaskSchedulMode.Week)
                {
                    dateTimePicker1.Value = dateTimePicker1.Value - new TimeSpan(7, 0, 0, 0);
                    
                }
                else
                {
                    dateTimePicker1.Value = dateTimePicker1.Value.AddMonths(-1);
                }
            }
            catch (Exception ex)
            {
                dateTimePicker1.Value = DateTime.Now;
            }
            schedulerCtrl.InputDataChanged(dateTimePicker1.Value, selectedMode, selectedScheduleIndex);
        }
    }
}
