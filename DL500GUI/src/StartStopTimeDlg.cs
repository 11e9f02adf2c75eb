/*
 * Lets the user pick a start and a stop day of the year as month and day pairs, and keeps the
 * dialog open while the stop comes before the start. The constructor stores the four starting
 * values, binds both month combos to the names of a MonthsEnum type and selects the stored
 * entries. Each month selection refills its day combo through FillDays.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using DL500.Config;
using DL500GUI.Reflection;

namespace DL500GUI
{
    internal partial class StartStopTimeDlg : Form
    {
        #region Local vars
        Type monthEnum;
        int _startMonth = 0;
        int _startDay = 0;
        int _stopMonth = 0;
        int _stopDay = 0;
        #endregion

        #region Constructor + Initial
        /// <summary>
        /// The getter reads the combo, so index 0 becomes 1 and no selection gives 0. The setter
        /// only stores the value for the constructor's first selection, so setting it later does
        /// not move the combo. The other three properties follow this pattern.
        /// </summary>
        public int StartMonth
        {
            get
            {
                return startMonthCombo.SelectedIndex + 1;
            }
            set
            {
                this._startMonth = value;
            }
        }
        public int StartDay
        {
            get
            {
                return startDayCombo.SelectedIndex + 1;
            }
            set
            {
                this._startDay = value;
            }
        }
        public int StopMonth
        {
            get
            {
                return stopMonthCombo.SelectedIndex + 1;
            }
            set
            {
                this._stopMonth = value;
            }
        }
        public int StopDay
        {
            get
            {
                return stopDayCombo.SelectedIndex + 1;
            }
            set
            {
                this._stopDay = value;
            }
        }

        public StartStopTimeDlg(TypeMaker typeMaker, int startM, int startD, int stopM,  int stopD)
        {
            InitializeComponent();

            this.label1.Text = CultureResources.GetString("START_MONTH_NAME");
            this.label2.Text = CultureResources.GetString("START_DAY_NAME");
            this.label3.Text = CultureResources.GetString("STOP_MONTH_NAME");
            this.label4.Text = CultureResources.GetString("STOP_DAY_NAME");
            this.Text = CultureResources.GetString("TIME_NAME");
            this.OkBtn.Text = CultureResources.GetString("OK_NAME");
            this.CancelBtn.Text = CultureResources.GetString("CANCEL_NAME");

            this.StartMonth = startM;
            this.StartDay = startD;
            this.StopMonth = stopM;
            this.StopDay = stopD;

            monthEnum = typeMaker.GetDefType("MonthsEnum");
            startMonthCombo.DataSource = Enum.GetNames(monthEnum);
            startMonthCombo.SelectedIndex = _startMonth - 1;
            stopMonthCombo.DataSource = Enum.GetNames(monthEnum);
            stopMonthCombo.SelectedIndex = _stopMonth - 1;
            // Days are selected last because their lists are filled only when a month selection
            // calls FillDays; the stored values are 1-based, hence the minus one.
            startDayCombo.SelectedIndex = _startDay - 1;
            stopDayCombo.SelectedIndex = _stopDay - 1;
        }
        #endregion

        private void startMonthCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillDays((sender as ComboBox).SelectedIndex, startDayCombo);
        }

        /// <summary>
        /// month is the 0-based combo index. The list always starts as 1 to 29. Indices 0, 2, 4, 6,
        /// 7, 9 and 11 add 30 and 31, and indices 3, 5, 8, 10 and 12 add 30. Index 1, -1 and any
        /// other value keep 29.
        /// </summary>
        private void FillDays(int month, ComboBox daysCombo)
        {
            daysCombo.DataSource = new ArrayList() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29 };
            ArrayList days = daysCombo.DataSource as ArrayList;
            switch (month)
            {
                case 0:
                case 2:
                case 4:
                case 6:
                case 7:
                case 9:
                case 11:
                    // Unbinding and then rebinding makes the combo show the added days, since the
                    // ArrayList sends no change notice.
                    daysCombo.DataSource = null;
                    days.Add(30);
                    days.Add(31);
                    daysCombo.DataSource = days;
                    break;
                case 3:
                case 5:
                case 8:
                case 10:
                case 12:
                    daysCombo.DataSource = null;
                    days.Add(30);
                    daysCombo.DataSource = days;
                    break;
                case 1:
                default:
                    break;
            }
        }

        private void stopMonthCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillDays((sender as ComboBox).SelectedIndex, stopDayCombo);
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            // Each date becomes one number, with 30 days per month on 0-based indices: month index
            // 1, day index 27 gives 57, and month index 2, day index 0 gives 60, which passes.
            // Equal values pass too.
            int start = startMonthCombo.SelectedIndex * 30 + startDayCombo.SelectedIndex;
            int stop = stopMonthCombo.SelectedIndex * 30 + stopDayCombo.SelectedIndex;
            if (stop < start)
            {
                // The OK button's own DialogResult would close the form; resetting it to None
                // keeps the dialog open so the dates can be corrected.
                DialogResult = DialogResult.None;
                MessageBox.Show(this, CultureResources.GetString("START_STOP_DATE_NAME"), CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0);
                return;
            }
        }
    }
}
