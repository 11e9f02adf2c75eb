/*
 * Reads system and panel records from a database, one query per call. Each query method formats an
 * id into a fixed SQL template, gets a new open connection from OpenConnection, runs the statement
 * and disposes the connection before returning. Close and Dispose both close the provider and set
 * the field to null. After that, any further query throws ObjectDisposedException. EnumSystems
 * returns a new Systems object built around this instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

using DL500.DB;
using DL500.Api;

namespace DL500GUI.Api.Browser
{
    internal sealed class Browser : IDBBrowser, IDisposable
    {
        #region Constants

        private const string SqlSelectSystem = "SELECT ID_SYS FROM SYSTEMS";
        private const string SqlSelectSystemIndex = "SELECT ID_INDEX FROM SYSTEMS WHERE ID_SYS={0}";
        private const string SqlSelectSystemName = "SELECT ID_NAME FROM SYSTEMS WHERE ID_SYS={0}";
        private const string SqlSelectPanels = "SELECT ID_PANEL FROM PANELS WHERE ID_SYS={0}";
        private const string SqlSelectPanelIndex = "SELECT ID_INDEX FROM PANELS WHERE ID_PANEL={0}";
        private const string SqlSelectPanelName = "SELECT ID_NAME FROM PANELS WHERE ID_PANEL={0}";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Owned by this browser. A null value marks it as disposed, and OpenConnection checks for
        /// that.
        /// </summary>
        private IDBProvider databaseProvider;

        #endregion Fields

        #region Constructors and Destructor

        internal Browser(IDBProvider databaseProvider)
        {
            this.databaseProvider = databaseProvider;
        }

        ~Browser()
        {
            // The finalizer passes false, so the provider is left untouched here. Only an explicit
            // Close or Dispose closes it.
            this.Dispose(false);
        }

        #endregion Constructors and Destructor

        #region IDBBrowser implementation

        void IDBBrowser.Close()
        {
            // Close and Dispose share one path. A second call to either does nothing, because it
            // finds the provider already null.
            this.Dispose(true);
        }

        ISystemsEnumerator IDBBrowser.EnumSystems()
        {
            return new Systems(this);
        }

        #endregion IDBBrowser implementation

        #region Public Methods

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion Public Methods

        #region Internal Methods
        internal int[] SelectSystems()
        {
            return this.SelectIntArray(Browser.SqlSelectSystem);
        }

        internal int SelectSystemIndex(int systemId)
        {
            int result;

            using (this.OpenConnection())
            {
                // InvariantCulture keeps the id as plain digits whatever the user's locale, e.g.
                // systemId 42 gives "SELECT ID_INDEX FROM SYSTEMS WHERE ID_SYS=42".
                result = this.SelectSingleInt(string.Format(CultureInfo.InvariantCulture, Browser.SqlSelectSystemIndex, systemId));
            }

            return result;
        }

        internal string SelectSystemName(int systemId)
        {
            return this.SelectSingleString(string.Format(CultureInfo.InvariantCulture, Browser.SqlSelectSystemName, systemId));
        }

        internal int[] SelectPanels(int systemId)
        {
            return this.SelectIntArray(string.Format(CultureInfo.InvariantCulture, Browser.SqlSelectPanels, systemId));
        }

        internal int SelectPanelIndex(int panelId)
        {
            return this.SelectSingleInt(string.Format(CultureInfo.InvariantCulture, Browser.SqlSelectPanelIndex, panelId));
        }

        internal string SelectPanelName(int panelId)
        {
            return this.SelectSingleString(string.Format(CultureInfo.InvariantCulture, Browser.SqlSelectPanelName, panelId));
        }
        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Returns the first column of the first row. If no row matches, ExecuteScalar gives null,
        /// which Convert.ToInt32 turns into 0. A missing id therefore looks the same as a stored 0.
        /// </summary>
        private int SelectSingleInt(string selectStatement)
        {
            using (DbConnection connection = this.OpenConnection())
            using (DbCommand block = connection.CreateCommand())
            {
                block.CommandText = selectStatement;
                return Convert.ToInt32(block.ExecuteScalar());
            }
        }

        /// <summary>
        /// Both a null result (no row) and DBNull become an empty string through Convert.ToString,
        /// so an unknown id yields "" rather than an exception.
        /// </summary>
        private string SelectSingleString(string selectStatement)
        {
            using (DbConnection connection = this.OpenConnection())
            using (DbCommand block = connection.CreateCommand())
            {
                block.CommandText = selectStatement;
                return Convert.ToString(block.ExecuteScalar());
            }
        }

        /// <summary>
        /// Collects the first column of every row in reader order; a query with no rows yields an
        /// empty array. The using blocks unwind innermost first, so the reader closes before the
        /// command and connection.
        /// </summary>
        private int[] SelectIntArray(string selectStatement)
        {
            using (DbConnection connection = this.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = selectStatement;

                using (DbDataReader block = command.ExecuteReader())
                {
                    List<int> result = new List<int>();

                    while (block.Read())
                    {
                        result.Add(block.GetInt32(0));
                    }

                    return result.ToArray();
                }
            }
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it.
        /// </summary>
        private DbConnection OpenConnection()
        {
            IDBProvider provider = this.databaseProvider;

            // A null provider means Close or Dispose has already run.
            if (provider == null)
            {
                throw new ObjectDisposedException("dbProvider");
            }

            DbConnection connection = provider.CreateConnection();

            connection.Open();

            return connection;
        }

        private void Dispose(bool disposing)
        {
            // Only the disposing path touches the provider. During finalization another managed
            // object may already have been finalized.
            if (disposing && this.databaseProvider != null)
            {
                this.databaseProvider.Close();
                this.databaseProvider = null;
            }
        }

        #endregion Private Methods
    }
}
