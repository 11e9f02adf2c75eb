using System;

namespace DL500.Panel.Connection
{
    /// <summary>
    /// Provides data for the event of panel state has been changed.
    /// </summary>
    [Serializable]
    public class PanelStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the panel identifier. Serializable so the event data can cross
        /// serialization boundaries.
        /// </summary>
        private Int32 panelIndex;

        /// <summary>
        /// Creates new evet argument.
        /// </summary>
        /// <param name="panelIndex">The panel identifier.</param>
        public PanelStateChangedEventArgs(Int32 panelIndex)
        {
            this.panelIndex = panelIndex;
        }

        /// <summary>
        /// Gets the panel identifier.
        /// </summary>
        public Int32 PanelIndex
        {
            get { return this.panelIndex; }
        }
    }
}
