using System;
using System.Data.Common;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Dialer
{
    /// <summary>
    /// Defines required property for data transfer between a dialer and a database.
    /// </summary>
    interface IDialerTransfer
    {
        /// <summary>
        /// Gets the database connection.
        /// </summary>
        DbConnection DatabaseConnection { get; }

        /// <summary>
        /// Gets the panel.
        /// </summary>
        PanelConnection Panel { get; }

        /// <summary>
        /// Gets the index of the dialer.
        /// </summary>
        int DialerIndex { get; }

        /// <summary>
        /// Sends the warning which occured during the operation.
        /// </summary>
        /// <param name="exception">Exception which represents warning.</param>
        void Warning(Exception exception);
    }
}
