// Stand-in for SqlCeCommand of Microsoft SQL Server Compact (System.Data.SqlServerCe), which is
// Windows-only and not served: translates the T-SQL forms the project uses (SqlTranslator) and
// runs the text with SQLite through Mono.Data.Sqlite; readers give integers as Int32 and bits as
// bool, as SQL CE did.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeCommand : DbCommand
	{
		private readonly SqliteCommand inner = new SqliteCommand();
		private DbConnection connection;
		private SqlCeTransaction transaction;
		private int commandTimeout = 30;

		public override string CommandText { get; set; }

		public override int CommandTimeout
		{
			get { return commandTimeout; }
			set { commandTimeout = value; }
		}

		public override CommandType CommandType
		{
			get { return CommandType.Text; }
			set {
				if (CommandType.Text != value)
					throw new NotSupportedException();
			}
		}

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource { get; set; }

		protected override DbConnection DbConnection
		{
			get { return connection; }
			set { connection = value; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return inner.Parameters; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return transaction; }
			set { transaction = (SqlCeTransaction)value; }
		}

		public override void Cancel()
		{
			inner.Cancel();
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return inner.CreateParameter();
		}

		public override int ExecuteNonQuery()
		{
			SqliteCommand command = Bind();
			try {
				return command.ExecuteNonQuery();
			}
			catch (SqliteException ex) {
				throw SqlCeException.From(ex);
			}
		}

		public override object ExecuteScalar()
		{
			using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default)) {
				return reader.Read() ? reader.GetValue(0) : null;
			}
		}

		/// <summary>
		/// SQL CE let a command be changed and run again while a reader it gave was still open (SQLite
		/// does not), so each reader runs on its own copy of the bound command, disposed with it.
		/// </summary>
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			SqliteCommand command = (SqliteCommand)Bind().Clone();
			try {
				return new SqlCeDataReader(command.ExecuteReader(behavior), command);
			}
			catch (SqliteException ex) {
				command.Dispose();
				throw SqlCeException.From(ex);
			}
		}

		/// <summary>
		/// Points the SQLite command at the current connection and transaction and gives it the
		/// translated text.
		/// </summary>
		private SqliteCommand Bind()
		{
			if (null == connection)
				throw new InvalidOperationException("The command has no connection.");
			SqliteConnection sqliteConnection = ((SqlCeConnection)connection).Inner;
			if (inner.Connection != sqliteConnection)
				inner.Connection = sqliteConnection;
			SqliteTransaction sqliteTransaction = null == transaction ? null : transaction.Inner;
			if (inner.Transaction != sqliteTransaction)
				inner.Transaction = sqliteTransaction;
			string text = SqlTranslator.Translate(CommandText);
			if (inner.CommandText != text)
				inner.CommandText = text;
			return inner;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
