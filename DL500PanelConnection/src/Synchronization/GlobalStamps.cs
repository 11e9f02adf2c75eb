using System;
using Ace;
using DL500.Config;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Synchronization
{
    /// <summary>
    /// Loads global panel stamp.
    /// </summary>
    internal class GlobalStamps : ProcessTask
    {
        private readonly PanelConnection panelConnection;

        private readonly String messageName;

        private readonly GlobalStampsData data;

        /// <summary>
        /// Creates new <see cref="GlobalStamps">global panel stamp</see> loading task.
        /// </summary>
        /// <param name="panelConnection">Panel connection.</param>
        /// <param name="globalStampRequest">Request for the global panel stamp.</param>
        /// <param name="data">Global stamps</param>
        public GlobalStamps(PanelConnection panelConnection, String globalStampRequest, GlobalStampsData data)
            : base(1, CultureResources.GetString("SYNCHRONIZATION_GLOBAL_STAMPS_LOADING"))
        {
            this.panelConnection = panelConnection;
            this.messageName = globalStampRequest;
            this.data = data;
        }

        /// <summary>
        /// Loads global panel stamp.
        /// </summary>
        internal override void Run()
        {
            var msg = this.panelConnection.CreateMessage(this.messageName);

            // Sent synchronously. A panel fault propagates to whoever runs the task.
            var res = panelConnection.EndSend(panelConnection.BeginSend(msg, null));

            // Every listed property must be present in the response. Each one is read as Int32 and
            // recorded under its own name.
            foreach (var name in GlobalStampsData.ListProperties())
            {
                var stamp = (Int32)res.GetProperty(name, 0, typeof(Int32));

                this.data.AddData(name, stamp);
            }
        }
    }
}
