using System;
using System.Data;
using System.Data.Common;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Dialer
{
    /// <summary>
    /// Fetching preconfigured Dialer identifier from database.
    /// </summary>
    internal class SelectDialerId : BaseSqlCommand
    {
        /// <summary>
        /// SQL text to execute.
        /// </summary>
        private const String CommandText = @"
SELECT [ID_CP_COMMPATH] FROM [COMMUNICATION_PATHS] WHERE ID_INDEX=@DIALER AND ID_PANEL=@PANEL
";

        /// <summary>
        /// Creates a new instance and the used database <see cref="DbCommand">command</see> object.
        /// </summary>
        /// <param name="databaseConnection">The database connection.</param>
        /// <param name="panelIdentifier">Panel identifier.</param>
        /// <param name="dialerIndex">Dialer index.</param>
        internal SelectDialerId(DbConnection databaseConnection, Int32 panelIdentifier, Int32 dialerIndex)
            : base(databaseConnection)
        {
            // Parameters are added before Prepare, because preparing a command needs its parameter
            // types known.
            var panelParameter = this.Command.CreateParameter();
            panelParameter.ParameterName = "@PANEL";
            panelParameter.DbType = DbType.Int32;
            panelParameter.Value = panelIdentifier;
            this.Command.Parameters.Add(panelParameter);

            var dialerParameter = this.Command.CreateParameter();
            dialerParameter.ParameterName = "@DIALER";
            dialerParameter.DbType = DbType.Int32;
            dialerParameter.Value = dialerIndex;
            this.Command.Parameters.Add(dialerParameter);

            this.Command.CommandText = SelectDialerId.CommandText;

            // Prepared once in the constructor so that repeated execution reuses the same plan.
            this.Command.Prepare();
        }

        /// <summary>
        /// Executed the SQL command and returns the first row of result.
        /// </summary>
        /// <returns>Found Dialer identifier</returns>
        internal Object ExecuteScalar()
        {
            // Returns null when no communication path matches the panel and index, or the stored
            // value, possibly DBNull, when a row exists.
            return this.Command.ExecuteScalar();
        }
    }
}
