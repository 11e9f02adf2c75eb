// Stand-in for SqlCeEngine of Microsoft SQL Server Compact (System.Data.SqlServerCe), which is
// Windows-only and not served: CreateDatabase makes an empty SQLite file through Mono.Data.Sqlite.
// A password in the connection string is accepted; the file is not encrypted.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeEngine : IDisposable
	{
		private readonly string dataSource;

		public SqlCeEngine(string connectionString)
		{
			dataSource = SqlCeConnection.ParseDataSource(connectionString);
		}

		public void CreateDatabase()
		{
			if (File.Exists(dataSource))
				throw new SqlCeException("The database file already exists. [ File name = " + dataSource + " ]", SqlCeException.FileAlreadyExists, null);
			SqliteConnection.CreateFile(dataSource);
		}

		public void Dispose()
		{
		}
	}
}
