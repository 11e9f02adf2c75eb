/*
 * Holds the controls and settings built for one tab page: the constructor stores all eight values
 * and five read-only properties expose the tool strips, view, panel type, editor flag and builder.
 */
using System.Windows.Forms;
using Reflection = DL500GUI.Reflection;

namespace DL500GUI
{
    internal class PanelData
    {
        /// <summary>
        /// Page, panel and container have no getters, so nothing outside this class reads them.
        /// </summary>
        private TabPage page;
        private System.Windows.Forms.Panel panel;
        private ToolStripContainer toolStripContainer;
        /// <summary>
        /// The array is kept by reference, not copied, so changes made by its creator show through
        /// PageToolStrip.
        /// </summary>
        private ToolStrip[] toolStrip;
        private ToolStripBuilder toolStripBuilder;
        private bool propEditor;
        private Control view;
        private Reflection.DeviceMenuControlType type;

        public bool PropEditor
        {
            get
            {
                return this.propEditor;
            }
        }
        public ToolStrip[] PageToolStrip
        {
            get
            {
                return toolStrip;
            }
        }
        public Control View
        {
            get
            {
                return this.view;
            }
        }
        public Reflection.DeviceMenuControlType PanelType
        {
            get
            {
                return this.type;
            }
        }
        public ToolStripBuilder ToolSB
        {
            get
            {
                return this.toolStripBuilder;
            }
        }

        /// <summary>
        /// No argument is checked; nulls are stored and only surface when a property's value is
        /// used.
        /// </summary>
        public PanelData(TabPage page, System.Windows.Forms.Panel panel, ToolStrip[] toolStrip, ToolStripContainer toolStripContainer, Control view, Reflection.DeviceMenuControlType type, bool propEditor, ToolStripBuilder tsb)
        {
            this.page = page;
            this.panel = panel;
            this.toolStripContainer = toolStripContainer;
            this.toolStrip = toolStrip;
            this.view = view;
            this.type = type;
            this.propEditor = propEditor;
            this.toolStripBuilder = tsb;
        }
    }
}
