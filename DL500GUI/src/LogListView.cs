/*
 * A ListView that acts as a view manager by forwarding view events to the EventLogMgr given at
 * construction; it keeps no other state.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;
using DL500.Panel.Template;

namespace DL500GUI
{
    class LogListView : ListView, IViewMgr
    {
        private EventLogMgr eventLog;

        public LogListView(EventLogMgr eventLog)
        {
            this.eventLog = eventLog;
        }

        #region IViewMgr
        public void RemoveSelction()
        {
            
        }

        public void BuildContextMenu()
        {
            eventLog.BuildContextMenu();
        }

        /// <summary>
        /// Stores the new panel on the event log first, then builds time zone information only when
        /// a panel is selected; a null panel is still stored.
        /// </summary>
        public void SelectedPanelChanged(DeviceItemData currentPanel)
        {
            eventLog.CurrentPanel = currentPanel;

            if (currentPanel != null)
            {
                // Timezone
                eventLog.CreateTimeZoneInfo();
            }
        }

        #endregion 
    }
   
}
