/*
 * Shows a schedule's tasks in a calendar grid, either as a week view (a header row of day numbers
 * above 24 hour rows) or as a month view (six rows of day numbers, Monday first). InputDataChanged
 * drives each refresh. It stops grid painting, rebuilds the rows with Init and fetches tasks
 * through the callback given to the constructor. Month results are cached by year and month. It
 * then colours the cells with DisplayActions and turns painting back on. Each cell that has tasks
 * keeps its task list in its Tag. Entering such a cell sorts that list by Time and writes the
 * tasks' descriptions into the side text box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DL500.Config;
using DL500GUI.Reflection;

namespace DL500GUI
{
    internal partial class TaskSchedulerCtrl : UserControl
    {
        /// <summary>
        /// Win32 message that turns a window's redrawing off when wParam is zero and back on when
        /// it is nonzero.
        /// </summary>
        private const int WM_SETREDRAW = 0x0B;

        /// <summary>
        /// Set by InputDataChanged before any rows are built; CellFormatting, GetCurrentTaskList
        /// and DisplayActions all branch on it.
        /// </summary>
        private TaskSchedulMode selectedMode;
        private List<ItemData2> scheduleList=null;
        /// <summary>
        /// Schedule whose tasks are shown; the month cache keys carry no schedule, so a change of
        /// this index must clear the cache.
        /// </summary>
        private int selectedScheduleIndex = -1;
        /// <summary>
        /// In week view DisplayActions reads keys 0 to 6; in month view each key is a day of the
        /// month.
        /// </summary>
        private Dictionary<int, List<CalendarTaskData>> taskList;
        /// <summary>
        /// Supplies the tasks for a start date, schedule index and mode; called for every week
        /// refresh and for each month not in the cache.
        /// </summary>
        private OnDateChaged dateChagedFun;

        //<table of all scheduled per month>
        private Dictionary<string, Dictionary<int, List<CalendarTaskData>>> cashTaskList;
        /// <summary>
        /// Monday of the displayed week, set by Init; used as the fetch date and to rebuild the day
        /// numbers in the header row.
        /// </summary>
        private DateTime firstDayOnWeekView;
        private DateTime currentDateTime;

        #region Redraw

        //Call Suspend function to do not flick on repaint .
        private void Suspend()
        {
            // Posting WM_SETREDRAW with wParam zero straight to the grid's default window
            // procedure stops it repainting while rows and styles change, so the user does not see
            // the grid flicker.
            Message msgSuspendUpdate = Message.Create(this.dataGridView1.Handle,
                WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
            NativeWindow window = NativeWindow.FromHandle(this.dataGridView1.Handle);
            window.DefWndProc(ref msgSuspendUpdate);
        }

        //Call Resume function after redraw .
        private void Resume()
        {
            // wParam 1 turns drawing back on; changes made while drawing was off were not painted,
            // so the Invalidate below forces a full repaint.
            IntPtr wparam = new IntPtr(1);
            Message msgResumeUpdate = Message.Create(this.dataGridView1.Handle,
               WM_SETREDRAW, wparam, IntPtr.Zero);
            NativeWindow window = NativeWindow.FromHandle(this.dataGridView1.Handle);
            window.DefWndProc(ref msgResumeUpdate);

            this.dataGridView1.Invalidate();
        }

        #endregion

        /// <summary>
        /// Eviction runs only when the count is above this value before an add, so the cache levels
        /// off at 13 entries.
        /// </summary>
        private int TASK_LIST_CASH_SIZE = 12;
        /// <summary>
        /// Stores the callback and the starting schedule index and creates an empty cache; the grid
        /// has no rows until InputDataChanged is first called.
        /// </summary>
        public TaskSchedulerCtrl(List<ItemData2> scheduleList
            , int selectedScheduleIndex, OnDateChaged dateChengedFun)
        {
            InitializeComponent();
            this.scheduleList = scheduleList;
            dateChagedFun = dateChengedFun;
            this.selectedScheduleIndex = selectedScheduleIndex;
            cashTaskList = new Dictionary<string, Dictionary<int, List<CalendarTaskData>>>();

            // Column 0 is Monday and column 6 is Sunday, the same order GetWeeks, WholeWeek and
            // AddActionToWeekView use for placing days.
            dataGridView1.Columns[0].HeaderText = CultureResources.GetString("MONF_NAME");
            dataGridView1.Columns[1].HeaderText = CultureResources.GetString("TUEF_NAME");
            dataGridView1.Columns[2].HeaderText = CultureResources.GetString("WEDF_NAME");
            dataGridView1.Columns[3].HeaderText = CultureResources.GetString("THUF_NAME");
            dataGridView1.Columns[4].HeaderText = CultureResources.GetString("FRIF_NAME");
            dataGridView1.Columns[5].HeaderText = CultureResources.GetString("SATF_NAME");
            dataGridView1.Columns[6].HeaderText = CultureResources.GetString("SUNF_NAME");
        }

        /// <summary>
        /// The order matters: the mode and the date are stored first, Init then builds the rows
        /// and, in week view, sets firstDayOnWeekView, and only then is the fetch date worked out.
        /// Suspend and Resume bracket the whole rebuild.
        /// </summary>
        public void InputDataChanged(DateTime selectedDatetime, TaskSchedulMode selectedPeriode
            , int selectedSchedule)
        {
            Suspend();
            selectedMode = selectedPeriode;
            currentDateTime = selectedDatetime;
            if (selectedScheduleIndex != selectedSchedule)
            {
                cashTaskList.Clear();
            }
            selectedScheduleIndex = selectedSchedule;
            DateTime date=selectedDatetime;

            Init(currentDateTime, selectedMode);
            if (selectedMode == TaskSchedulMode.Month)
            {
                // Moves back to the first of the month, for example 17 March plus (-17 + 1) days
                // gives 1 March.
                date = currentDateTime.AddDays(-currentDateTime.Day + 1);
            }
            else
            {
                // Valid only because Init has just set the Monday of the week that holds the
                // selected date.
                date = firstDayOnWeekView;
            }
            taskList = GetCurrentTaskList(date, selectedSchedule);

            DisplayActions();
            Resume();
        }

        /// <summary>
        /// Every call replaces all rows, so the cells start with no Tag, value or style left from
        /// the previous view. Week view gets 25 rows: row 0 holds day numbers and row r holds hour
        /// r-1.
        /// </summary>
        private void Init(DateTime dt, TaskSchedulMode mode)
        {
            dataGridView1.Rows.Clear();

            if (mode == TaskSchedulMode.Week)
            {
                DateTime[] week = WholeWeek(dt);
                firstDayOnWeekView = week[0];
                dataGridView1.Rows.Add(new object[]
                                           {
                                               week[0].Day, week[1].Day, week[2].Day, week[3].Day, week[4].Day,
                                               week[5].Day, week[6].Day
                                           });

                for (int i = 0; i < 24; i++)
                {
                    dataGridView1.Rows.Add(new object[7]);
                }
            }
            else
            {
                int lastDay = GetLastDayOfMonth(dt);
                // The second argument is the weekday of the first day of the month.
                Dictionary<int, object[]> weeks = GetWeeks(lastDay, dt.AddDays(-dt.Day + 1).DayOfWeek);
                foreach (KeyValuePair<int, object[]> item in weeks)
                {
                    dataGridView1.Rows.Add(item.Value);
                }
            }

            // Blocks header-click sorting, which would reorder rows and break the fixed
            // row-to-week and row-to-hour layout.
            foreach (DataGridViewColumn column in dataGridView1.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// Steps forward one day at a time until the day number is no longer above dt's, which
        /// means it has crossed into the next month, then steps back one day. For example, 30
        /// January goes to 31 January, then 1 February, and the result is 31.
        /// </summary>
        private int GetLastDayOfMonth(DateTime dt)
        {
            DateTime lastDate = dt;
            do
            {
                lastDate = lastDate.AddDays(1);
            } while (lastDate.Day > dt.Day);

            return lastDate.AddDays(-1).Day;
        }

        /// <summary>
        /// Always returns six rows keyed 1 to 6, each with seven cells that hold a day number or
        /// null. The first row starts at the Monday-based column of the first day and later rows
        /// start at column 0. A 31-day month that begins on a Sunday needs all six rows: day 1
        /// alone, then 2–29 over four rows, then 30 and 31.
        /// </summary>
        private Dictionary<int, object[]> GetWeeks(int lastDay, DayOfWeek startDayOfWeek)
        {
            Dictionary<int, object[]> weeks = new Dictionary<int, object[]>();
            int maxWeekCount = 6;
            int week = 0;

            int currentDay = 0;

            // DayOfWeek counts Sunday as 0, so it is moved to the last column; Monday (1) through
            // Saturday (6) map to columns 0 through 5.
            if (startDayOfWeek == DayOfWeek.Sunday)
            {
                currentDay = 6;
            }
            else
            {
                currentDay = (int)startDayOfWeek - 1;
            }

            int current = 1;
            for (int i = 1; i <= maxWeekCount; i++)
            {
                week++;
                object[] days = new object[] { null, null, null, null, null, null, null };
                for (int j = 0; j <= 6; j++)
                {
                    // Once the last day is placed, the remaining cells stay null, so a trailing
                    // row can be entirely empty.
                    if (current > lastDay)
                    {
                        break;
                    }

                    if (week == 1)
                    {
                        if (j >= currentDay)
                        {
                            days[j] = current;
                            current++;
                        }
                    }
                    else
                    {
                        days[j] = current;
                        current++;
                    }

                }

                weeks.Add(week, days);
            }

            return weeks;
        }


        /// <summary>
        /// Returns the Monday-to-Sunday week that holds dt, with dt at its own weekday's index and
        /// the time of day kept. For example, Thursday the 14th gives Monday the 11th through
        /// Sunday the 17th.
        /// </summary>
        private DateTime[] WholeWeek(DateTime dt)
        {
            DateTime[] wholeWeek = new DateTime[7];
            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    wholeWeek[0] = dt;
                    for (int i = 1; i <= 6; i++)
                    {
                        wholeWeek[i] = dt.AddDays(i);
                    }
                    break;
                case DayOfWeek.Tuesday:
                    wholeWeek[0] = dt.AddDays(-1);
                    wholeWeek[1] = dt;
                    for (int i = 1; i <= 5; i++)
                    {
                        wholeWeek[i + 1] = dt.AddDays(i);
                    }
                    break;
                case DayOfWeek.Wednesday:
                    wholeWeek[0] = dt.AddDays(-2);
                    wholeWeek[1] = dt.AddDays(-1);
                    wholeWeek[2] = dt;
                    for (int i = 1; i <= 4; i++)
                    {
                        wholeWeek[i + 2] = dt.AddDays(i);
                    }
                    break;
                case DayOfWeek.Thursday:
                    wholeWeek[0] = dt.AddDays(-3);
                    wholeWeek[1] = dt.AddDays(-2);
                    wholeWeek[2] = dt.AddDays(-1);
                    wholeWeek[3] = dt;
                    for (int i = 1; i <= 3; i++)
                    {
                        wholeWeek[i + 3] = dt.AddDays(i);
                    }
                    break;
                case DayOfWeek.Friday:
                    wholeWeek[0] = dt.AddDays(-4);
                    wholeWeek[1] = dt.AddDays(-3);
                    wholeWeek[2] = dt.AddDays(-2);
                    wholeWeek[3] = dt.AddDays(-1);
                    wholeWeek[4] = dt;
                    for (int i = 1; i <= 2; i++)
                    {
                        wholeWeek[i + 4] = dt.AddDays(i);
                    }
                    break;
                case DayOfWeek.Saturday:
                    wholeWeek[0] = dt.AddDays(-5);
                    wholeWeek[1] = dt.AddDays(-4);
                    wholeWeek[2] = dt.AddDays(-3);
                    wholeWeek[3] = dt.AddDays(-2);
                    wholeWeek[4] = dt.AddDays(-1);
                    wholeWeek[5] = dt;
                    wholeWeek[6] = dt.AddDays(1);
                    break;
                case DayOfWeek.Sunday:
                    wholeWeek[0] = dt.AddDays(-6);
                    wholeWeek[1] = dt.AddDays(-5);
                    wholeWeek[2] = dt.AddDays(-4);
                    wholeWeek[3] = dt.AddDays(-3);
                    wholeWeek[4] = dt.AddDays(-2);
                    wholeWeek[5] = dt.AddDays(-1);
                    wholeWeek[6] = dt;
                    break;
            }

            return wholeWeek;
        }

        /// <summary>
        /// Only week view uses this. It labels row 0 "[hh:mm]" and row r as hour r-1, so row 1 is
        /// "00:00" and row 24 is "23:00". It also writes the day numbers back into row 0 after
        /// ClearWeekView has emptied it.
        /// </summary>
        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (selectedMode == TaskSchedulMode.Week)
            {
                // A value is set only when it changes: setting one repaints the cell, which formats
                // it again, so under mono the window would never finish painting.
                if (e.RowIndex > 0)
                {
                    string message = string.Format("{0:00}:00", e.RowIndex - 1);
                    if (!message.Equals(dataGridView1.Rows[e.RowIndex].HeaderCell.Value))
                        dataGridView1.Rows[e.RowIndex].HeaderCell.Value = message;
                }
                else
                {
                    if (!"[hh:mm]".Equals(dataGridView1.Rows[e.RowIndex].HeaderCell.Value))
                        dataGridView1.Rows[e.RowIndex].HeaderCell.Value = "[hh:mm]";

                    int day = (firstDayOnWeekView.AddDays(e.ColumnIndex)).Day;
                    // Init stores row 0 days as ints, and a string never equals an int, so the
                    // first pass replaces each one with its string form; later passes then find it
                    // equal and write nothing.
                    if (!day.ToString().Equals(dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value))
                        dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = day.ToString();
                }

            }
        }

        /// <summary>
        /// Week view always calls the callback directly and skips the cache. Month view scans the
        /// cache for the year-month key and returns a hit. On a miss it fetches, evicts if needed
        /// and stores the result, which is null when no callback was given.
        /// </summary>
        private Dictionary<int, List<CalendarTaskData>> GetCurrentTaskList(DateTime date, int selectedScheduleIndex)
        {
            string year = String.Format("{0}{1}", date.Year, date.Month);
            string firstKey = string.Empty;
            if (selectedMode == TaskSchedulMode.Week)
            {
                return dateChagedFun(date, selectedScheduleIndex, selectedMode);
            }

            foreach (KeyValuePair<string, Dictionary<int, List<CalendarTaskData>>> item in cashTaskList)
            {
                if (firstKey == string.Empty)
                {
                    firstKey = item.Key;
                }

                if (item.Key.Equals(year) == true)
                {
                    return item.Value;
                }
            }

            Dictionary<int, List<CalendarTaskData>> task = null;

            if (dateChagedFun != null)
            {
                task = dateChagedFun(date, selectedScheduleIndex, selectedMode);
            }

            // Drops the first key met while enumerating the cache to make room for the new month.
            if (cashTaskList.Count > TASK_LIST_CASH_SIZE)
            {
                cashTaskList.Remove(firstKey);
            }
            cashTaskList.Add(year, task);


            return task;
        }

        /// <summary>
        /// Week view reads keys 0 to 6 in turn, so the callback's week result must contain all
        /// seven keys or the lookup throws. A task is placed by its own WeekDay and Time, not by
        /// its key.
        /// </summary>
        private void DisplayActions()
        {
            if (selectedMode == TaskSchedulMode.Week)
            {
                ClearWeekView();
                for (int i = 0; i < 7; ++i)
                {
                    List<CalendarTaskData> calendarActions = taskList[i];
                    foreach (CalendarTaskData calendarAction in calendarActions)
                    {
                        AddActionToWeekView(calendarAction);
                    }
                }
            }
            else
            {
                ClearMonthView();
                foreach (KeyValuePair<int, List<CalendarTaskData>> keyValuePair in taskList)
                {
                    AddActionToMonthView(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// Finds the single cell whose value equals the day, stores the list in its Tag for
        /// CellEnter and colours it. It returns after the first match because each day number
        /// appears only once. A null or empty list leaves the cell white with no Tag.
        /// </summary>
        private void AddActionToMonthView(int day, List<CalendarTaskData> taskList)
        {
            foreach (DataGridViewRow dataGridViewRow in dataGridView1.Rows)
            {
                foreach (DataGridViewCell dataGridViewCell in dataGridViewRow.Cells)
                {
                    int? value = (int?) dataGridViewCell.Value;
                    if (value != null && value == day
                        && value != null)
                    {
                        if (taskList != null
                            && taskList.Count > 0)
                        {
                            dataGridViewCell.Tag = taskList;
                            TaskViewType taskViewType = TaskViewType.None;
                            // The first task sets Regular or Exceptional, and the first later task
                            // of the other kind turns the result into Mixed, which then stays. For
                            // example, regular, regular, exception gives Mixed, shown in yellow.
                            foreach (CalendarTaskData task in taskList)
                            {
                                switch (taskViewType)
                                {
                                    case TaskViewType.None:
                                        if (task.Exception)
                                        {
                                            taskViewType = TaskViewType.Exceptional;
                                        }
                                        else
                                        {
                                            taskViewType = TaskViewType.Regular;
                                        }
                                        break;
                                    case TaskViewType.Exceptional:
                                        if (!task.Exception)
                                        {
                                            taskViewType = TaskViewType.Mixed;
                                        }
                                        break;
                                    case TaskViewType.Regular:
                                        if (task.Exception)
                                        {
                                            taskViewType = TaskViewType.Mixed;
                                        }
                                        break;
                                }
                            }
                            switch (taskViewType)
                            {
                                case TaskViewType.Regular:
                                    dataGridViewCell.Style.BackColor = Color.LightGreen;
                                    break;
                                case TaskViewType.Exceptional:
                                    dataGridViewCell.Style.BackColor = Color.OrangeRed;
                                    break;
                                case TaskViewType.Mixed:
                                    dataGridViewCell.Style.BackColor = Color.Yellow;
                                    break;
                            }
                        }

                        return;
                    }
                }
            }
        }

        #region Add Action

        /// <summary>
        /// Resets rows 0–23 to white and empty text but leaves each Tag as it is.
        /// AddActionToWeekView adds to any list already in a Tag, so each cell must come from the
        /// fresh rows built by Init.
        /// </summary>
        private void ClearWeekView()
        {
            for (int i = 0; i < 24; i++)
            {
                foreach (DataGridViewCell cell in dataGridView1.Rows[i].Cells)
                {
                    cell.Style.BackColor = Color.White;
                    cell.Value = string.Empty;
                }
            }
        }

        /// <summary>
        /// Only the colour is reset; the day numbers must stay because AddActionToMonthView finds
        /// cells by them.
        /// </summary>
        private void ClearMonthView()
        {
            foreach (DataGridViewRow dataGridViewRow in dataGridView1.Rows)
            {
                foreach (DataGridViewCell dataGridViewCell in dataGridViewRow.Cells)
                {
                    dataGridViewCell.Style.BackColor = Color.White;
                }
            }
        }

        /// <summary>
        /// WeekDay 0 goes to the last column and WeekDay n to column n-1. The row is Time / 60 + 1
        /// with integer division, because row 0 holds the dates: a Time of 135 gives 2 + 1 = row 3,
        /// labelled "02:00". The row index exists only for Time values up to 1439.
        /// </summary>
        private void AddActionToWeekView(CalendarTaskData calendarAction)
        {

            int column = (int)calendarAction.WeekDay - 1;
            if (calendarAction.WeekDay == 0)
            {
                column = 6;
            }
            int row = calendarAction.Time / 60 + 1;
            // Adds to the list already in the cell so that several tasks in the same hour share
            // one cell.
            List<CalendarTaskData> tasks = null;
            if (dataGridView1.Rows[row].Cells[column].Tag != null)
            {
                tasks = dataGridView1.Rows[row].Cells[column].Tag as List<CalendarTaskData>;
            }
            else
            {
                tasks = new List<CalendarTaskData>();
            }

            tasks.Add(calendarAction);
            dataGridView1.Rows[row].Cells[column].Tag = tasks;
            string message = string.Empty;

            TaskViewType taskViewType = TaskViewType.None;
            foreach (CalendarTaskData task in tasks)
            {
                switch (taskViewType)
                {
                    case TaskViewType.None:
                        if (task.Exception)
                        {
                            taskViewType = TaskViewType.Exceptional;
                        }
                        else
                        {
                            taskViewType = TaskViewType.Regular;
                        }
                        break;
                    case TaskViewType.Exceptional:
                        if (!task.Exception)
                        {
                            taskViewType = TaskViewType.Mixed;
                        }
                        break;
                    case TaskViewType.Regular:
                        if (task.Exception)
                        {
                            taskViewType = TaskViewType.Mixed;
                        }
                        break;
                }


                // Each task's text comes from its ToString, and the texts are joined with a comma
                // and a line break.
                string taskDescription = String.Format("{0}", task);
                if (message == string.Empty)
                {
                    message = String.Format("{0}", taskDescription);
                }
                else
                {
                    message = String.Format("{0},\n{1}", message, taskDescription);
                }

            }
            switch (taskViewType)
            {
                case TaskViewType.Regular:
                    dataGridView1.Rows[row].Cells[column].Style.BackColor = Color.LightGreen;
                    break;
                case TaskViewType.Exceptional:
                    dataGridView1.Rows[row].Cells[column].Style.BackColor = Color.OrangeRed;
                    break;
                case TaskViewType.Mixed:
                    dataGridView1.Rows[row].Cells[column].Style.BackColor = Color.Yellow;
                    break;
            }
            // The cell text and its tooltip both get the full joined text.
            dataGridView1.Rows[row].Cells[column].Value = message;
            dataGridView1.Rows[row].Cells[column].ToolTipText = message;
        }

        #endregion

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
        }

        private void dataGridView1_CellEnter
          (object sender, DataGridViewCellEventArgs e)
        {
            // Row 0 cells and cells without tasks have no Tag, so the details box stays empty for
            // them.
            List<CalendarTaskData> tasks = (sender as DataGridView).CurrentCell.Tag as List<CalendarTaskData>;
            taksDetailsTextBox.Text = string.Empty;
            if (tasks == null)
            {
                return;
            }

            // Sorts the list held in the cell's Tag in place, so that list keeps the Time order
            // afterwards; the cell's own text keeps the order in which tasks were added.
            tasks.Sort(delegate(CalendarTaskData item1, CalendarTaskData item2){
                return item1.Time.CompareTo(item2.Time); });

            foreach (CalendarTaskData data in tasks)
            {
                // Puts each description after the previous one on a new line, with no separator
                // before the first.
                if (taksDetailsTextBox.Text != string.Empty)
                {
                    taksDetailsTextBox.Text =
                        string.Format("{0}\n{1}", taksDetailsTextBox.Text, data.GetSmartDescription());
                }
                else
                {
                    taksDetailsTextBox.Text = string.Format("{0}", data.GetSmartDescription());
                }
            }
        }
    }
}
