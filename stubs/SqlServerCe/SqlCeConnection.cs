// Stand-in for SqlCeConnection of Microsoft SQL Server Compact (System.Data.SqlServerCe), which is
// Windows-only and not served: opens the file named by "Data Source" with SQLite through
// Mono.Data.Sqlite and turns foreign keys on. A "Password" is accepted and not used: the file is
// not encrypted. A missing file gives SqlCeException with NativeError 25046, as SQL CE did.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeConnection : DbConnection
	{
		private string connectionString;
		private SqliteConnection inner;

		public SqlCeConnection(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value; }
		}

		public override string Database
		{
			get { return string.Empty; }
		}

		public override string DataSource
		{
			get { return ParseDataSource(connectionString); }
		}

		public override string ServerVersion
		{
			get { return null == inner ? string.Empty : inner.ServerVersion; }
		}

		public override ConnectionState State
		{
			get { return null == inner ? ConnectionState.Closed : inner.State; }
		}

		internal SqliteConnection Inner
		{
			get {
				if (null == inner)
					throw new InvalidOperationException("The connection is not open.");
				return inner;
			}
		}

		public override void Open()
		{
			string path = DataSource;
			if (!File.Exists(path))
				throw new SqlCeException("The database file cannot be found. Check the path to the database. [ File name = " + path + " ]", SqlCeException.FileNotFound, null);
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder["Data Source"] = path;
			builder["FailIfMissing"] = "True";
			SqliteConnection connection = new SqliteConnection(builder.ConnectionString);
			try {
				connection.Open();
				using (SqliteCommand command = connection.CreateCommand()) {
					command.CommandText = "PRAGMA foreign_keys = ON";
					command.ExecuteNonQuery();
				}
			}
			catch (SqliteException ex) {
				connection.Dispose();
				throw SqlCeException.From(ex);
			}
			inner = connection;
		}

		public override void Close()
		{
			if (null != inner) {
				inner.Dispose();
				inner = null;
			}
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		public new SqlCeCommand CreateCommand()
		{
			SqlCeCommand command = new SqlCeCommand();
			command.Connection = this;
			return command;
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		public new SqlCeTransaction BeginTransaction()
		{
			return new SqlCeTransaction(this, Inner.BeginTransaction());
		}

		/// <summary>
		/// The isolation level passed in has no effect in this stub, unlike SQL Server Compact,
		/// whose BeginTransaction(IsolationLevel) uses the level it is given.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return BeginTransaction();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		internal static string ParseDataSource(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			object value;
			return builder.TryGetValue("Data Source", out value) ? (string)value : string.Empty;
		}
	}
}
