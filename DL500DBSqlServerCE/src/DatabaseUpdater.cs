/*
 * Runs one numbered embedded SQL script against a connection inside a single transaction. The
 * constructor begins the transaction and opens the script. Execute then sends each non-empty
 * statement in turn, commits when all succeed and rolls back and rethrows on the first failure.
 */
using System;
using System.Globalization;
using System.Data.SqlServerCe;

namespace DL500.DB.SqlServerCE
{
	class DatabaseUpdater : IDisposable
	{
		private readonly SqlCeTransaction transaction;
		private readonly SqlCeCommand command;
		private readonly int version;
		private readonly SqlScriptReader sr;

		internal DatabaseUpdater(SqlCeConnection connection, int version)
		{
			transaction = connection.BeginTransaction();
			command = connection.CreateCommand();
			command.Transaction = transaction;
			this.version = version;
			// Version 7, for example, loads "007.sql".
			sr = new SqlScriptReader(string.Format(CultureInfo.InvariantCulture, "{0:D3}.sql", version));
		}

		~DatabaseUpdater()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void Execute()
		{
			try {
				UpdateDatabase();
				transaction.Commit();
			}
			catch( Exception ) {
				transaction.Rollback();
				throw;
			}
		}

		private void UpdateDatabase()
		{
			string line;
			int index = 0;
			while( null != (line = sr.Read()) ) {
				if( 0 < line.Length )
					UpdateDatabase(line, index);
				// The index counts empty statements too, so error messages point to the
				// statement's position in the script.
				index++;
			}
		}

		private void UpdateDatabase(string text, int index)
		{
			try {
				command.CommandText = text;
				command.ExecuteNonQuery();
			}
			catch( Exception ex ) {
				// For example, the fourth statement of 007.sql fails as "Internal script error
				// 7:3".
				string message = string.Format(CultureInfo.InvariantCulture, "Internal script error {0}:{1}", version, index);
				throw new ArgumentException(message, ex);
			}
		}

		private void Dispose(bool explicitDispose)
		{
			if( explicitDispose ) {
				// Only the reader is released here, and only on explicit disposal.
				sr.Dispose();
			}
		}
	
	}
}
