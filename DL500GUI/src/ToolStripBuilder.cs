/*
 * Abstract base for building toolbars from an action callback and a database command, then reading
 * and updating the panel and filter selection.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.Common;

namespace DL500GUI
{
    abstract class ToolStripBuilder
    {
        //Return null if connection is closed
        public abstract ToolStrip[] BuildToolStrip(PreformDeviceAction performActionFun, DbCommand dbComm);
        public abstract List<string> GetFilterSelection();     //Return ealier saved selection by SaveFilterSelection() function
        /// <summary>
        /// The selected panel's id comes back through panelId alongside the returned string.
        /// </summary>
        public abstract string GetSelectedPanel(out int panelId);
        public abstract void ClearFilter();
        public abstract void UpdatePanelFilter(DeviceItemData selectedPanel);
        public abstract void DisableItems();
        public abstract ToolStrip[] GetToolStrips();
    }
}
