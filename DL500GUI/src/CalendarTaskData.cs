using System;
using System.Text;

namespace DL500GUI
{
    /// <summary>
    /// One scheduled action of a calendar day as the scheduler view shows it. Time is in minutes
    /// from midnight; the action may come from an action list and from an exception.
    /// </summary>
    internal class CalendarTaskData
    {
        public string Name { get; set; }
        public string Function { get; set; }
        public int Time { get; set; }
        public DayOfWeek WeekDay { get; set; }
        public bool ActionList { get; set; }
        public string ActionListName { get; set; }
        public bool Exception { get; set; }
        public string ExceptionName { get; set; }

        /// <summary>
        /// "HH:MM name", the text of the task in a view cell.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0:00}:{1:00} {2}", Time / 60, Time % 60, Name);
        }

        /// <summary>
        /// The cell text followed by the function, the action list and the exception the task
        /// comes from, for example "09:30 Open: Unset 1, 2 (List 1) [Holiday]".
        /// </summary>
        public string GetSmartDescription()
        {
            StringBuilder result = new StringBuilder(ToString());
            if (!string.IsNullOrEmpty(Function))
                result.Append(": ").Append(Function);
            if (ActionList)
                result.Append(" (").Append(ActionListName).Append(')');
            if (Exception)
                result.Append(" [").Append(ExceptionName).Append(']');
            return result.ToString();
        }
    }
}
