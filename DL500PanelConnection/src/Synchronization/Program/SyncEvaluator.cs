using System;
using System.Collections.Generic;
using System.Data.Common;
using Ace;

namespace DL500.Panel.Connection.Synchronization.Program
{
    /// <summary>
    /// Evaluates the command execution context.
    /// </summary>
    internal class SyncEvaluator
    {
        /// <summary>
        /// Cached commands are keyed by template and shared with every child evaluator, so each
        /// template is prepared only once per root evaluator.
        /// </summary>
        private readonly IDictionary<SyncSqlTemplate, DbCommand> cacheQueries;
        private readonly IDictionary<SyncSqlTemplate, IList<DbCommand>> cacheQueries2;
        private readonly DbConnection databaseConnection;
        private readonly PanelConnection panel;
        private readonly Int32? index;
        private readonly SyncEvaluator parent;
        /// <summary>
        /// Variables and messages belong to each evaluator. A child looks up unknown variables
        /// through its parent chain.
        /// </summary>
        private readonly Dictionary<SyncVariable, Object[]> variables = new Dictionary<SyncVariable, Object[]>();
        private readonly Dictionary<SyncMessage, IMessage> messages = new Dictionary<SyncMessage, IMessage>();

        /// <summary>
        /// Creates new evaluator.
        /// </summary>
        /// <param name="connection">Database connection.</param>
        /// <param name="panel">Panel connection.</param>
        internal SyncEvaluator(DbConnection connection, PanelConnection panel)
        {
            this.databaseConnection = connection;
            this.panel = panel;
            this.cacheQueries = new Dictionary<SyncSqlTemplate, DbCommand>();
            this.cacheQueries2 = new Dictionary<SyncSqlTemplate, IList<DbCommand>>();
        }

        /// <summary>
        /// Creates new child evaluator.
        /// </summary>
        /// <param name="parent">The parent evaluator.</param>
        internal SyncEvaluator(SyncEvaluator parent)
        {
            this.databaseConnection = parent.databaseConnection;
            this.parent = parent;
            this.panel = parent.panel;
            // The caches are shared by reference, not copied, so a command prepared in a child is
            // visible to the parent and siblings.
            this.cacheQueries = parent.cacheQueries;
            this.cacheQueries2 = parent.cacheQueries2;
        }

        /// <summary>
        /// Creates new indexed child evaluator.
        /// </summary>
        internal SyncEvaluator(SyncEvaluator parent, Int32 index)
            : this(parent)
        {
            this.index = index;
        }

        /// <summary>
        /// Panel identifier in database.
        /// </summary>
        internal Int32 PanelIdentifier
        {
            get { return this.panel.PanelId; }
        }

        /// <summary>
        /// Gets or sets current database command data reader.
        /// </summary>
        internal DbDataReader DataReader { get; set; }

        /// <summary>
        /// Gets or sets message received from panel.
        /// </summary>
        internal IMessage Response { get; set; }

        /// <summary>
        /// Database connection.
        /// </summary>
        internal DbConnection DatabaseConnection
        {
            get { return this.databaseConnection; }
        }

        /// <summary>
        /// Gets index of currently active node.
        /// </summary>
        internal Int32 RecordIndex
        {
            // Valid only for an indexed child. Otherwise reading Value throws
            // InvalidOperationException.
            get { return this.index.Value; }
        }

        /// <summary>
        /// Loads all variables.
        /// </summary>
        /// <param name="caches">The caches holding the variable queries.</param>
        internal void LoadVariables(IList<SyncCache> caches)
        {
            foreach (SyncCache cache in caches)
            {
                var template = cache.Query.Template;
                if (!this.cacheQueries.ContainsKey(template))
                {
                    this.cacheQueries.Add(template, template.PrepareCommand(this.databaseConnection));
                }
                DbCommand command = this.cacheQueries[template];
                // The parameters are set on the shared cached command just before it runs, so each
                // use overwrites earlier values.
                this.SetupCommand(command, cache.Query.Parameters);

                using (DbDataReader dataReader = command.ExecuteReader())
                {
                    // DataReader is set so that Eval can read the current row, and cleared in
                    // finally so no stale reader survives the loop.
                    this.DataReader = dataReader;
                    try
                    {
                        // A list is kept for each variable even when no rows come back. Those
                        // variables then hold empty arrays and return their type defaults.
                        var rows = new Dictionary<SyncVariable, List<Object>>();
                        foreach (var row in cache.Variables)
                        {
                            rows.Add(row.Key, new List<Object>());
                        }

                        while (dataReader.Read())
                        {
                            foreach (var row in cache.Variables)
                            {
                                rows[row.Key].Add(row.Value.Eval(this));
                            }
                        }

                        foreach (var row in rows)
                        {
                            // Add throws if another cache already defined the same variable in
                            // this evaluator.
                            this.variables.Add(row.Key, row.Value.ToArray());
                        }
                    }
                    finally
                    {
                        this.DataReader = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the message specified by name from cache.
        /// </summary>
        internal IMessage GetResponse(SyncMessage request)
        {
            if (request == null)
            {
                return this.Response;
            }

            // Throws KeyNotFoundException unless the message was stored through UseMessage. A null
            // request means the current Response.
            return this.messages[request];
        }

        /// <summary>
        /// Stores the message specified into evaluator cache.
        /// </summary>
        internal void UseMessage(SyncMessage request, IMessage response)
        {
            // Each request can be stored only once per evaluator. Adding it again throws.
            this.messages.Add(request, response);
        }

        /// <summary>
        /// Returns value of the variable specified by name and index (in the array of all values).
        /// </summary>
        internal Object GetVariable(SyncVariable variable, Int32 index)
        {
            // Whether the variable is known or not
            if (!this.variables.ContainsKey(variable))
            {
                // On the root evaluator, parent is null, so an unknown variable there throws
                // NullReferenceException.
                return parent.GetVariable(variable, index);
            }

            // Check index violation
            var storage = this.variables[variable];
            // Stored values start at the variable's Offset. With Offset 1, index 1 reads
            // storage[0].
            index -= variable.Offset;
            if (index >= 0 && index < storage.Length)
                return storage[index];

            // An index out of range yields the type's default instead of throwing: false, 0, an
            // empty string, or null.
            switch (variable.Type)
            {
                case SyncDataType.Bit:
                    return false;
                case SyncDataType.Int:
                    return 0;
                case SyncDataType.Text:
                    return String.Empty;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets or creates a database command that matches the provided SQL command.
        /// </summary>
        internal DbCommand PrepareCommand(SyncCommand query)
        {
            var template = query.Template;
            if (this.cacheQueries.ContainsKey(template))
            {
                return this.cacheQueries[template];
            }

            var command = template.PrepareCommand(this.databaseConnection);
            this.cacheQueries.Add(template, command);
            return command;
        }

        /// <summary>
        /// Gets or creates a database command that matches the provided SQL command.
        /// </summary>
        internal IList<DbCommand> PrepareCommand2(SyncCommand2 query2)
        {
            var template = query2.Template;
            if (this.cacheQueries2.ContainsKey(template))
            {
                return this.cacheQueries2[template];
            }

            // A single template can expand into several commands, and the whole list is cached
            // together.
            var command = template.PrepareCommands(this.databaseConnection);
            this.cacheQueries2.Add(template, command);
            return command;
        }

        /// <summary>
        /// Inserts all paramter value to the given command.
        /// </summary>
        internal void SetupCommand(DbCommand command, IList<SyncParameter> parameters)
        {
            foreach (SyncParameter parameter in parameters)
            {
                // The parameter name must exist on the prepared command, otherwise the indexer
                // throws.
                var commandParameter = command.Parameters[parameter.Name];
                // A null from Eval is sent as DBNull, since ADO.NET parameters need DBNull to
                // stand for SQL NULL.
                var value = parameter.Value.Eval(this) ?? DBNull.Value;
                commandParameter.Value = value;
            }
        }
    }
}
