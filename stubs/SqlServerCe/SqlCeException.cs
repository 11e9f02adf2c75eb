// Stand-in for SqlCeException of Microsoft SQL Server Compact (System.Data.SqlServerCe), which is
// Windows-only and not served: an engine error of the SQLite hand-on, with the native error
// number the callers test (25046: the database file cannot be found).
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeException : DbException
	{
		internal const int FileNotFound = 25046;
		internal const int FileAlreadyExists = 25114;

		private readonly int nativeError;

		internal SqlCeException(string message, int nativeError, Exception innerException)
			: base(message, innerException)
		{
			this.nativeError = nativeError;
		}

		public int NativeError
		{
			get { return nativeError; }
		}

		/// <summary>
		/// Wraps an SQLite error; its result code becomes the native error.
		/// </summary>
		internal static SqlCeException From(SqliteException ex)
		{
			return new SqlCeException(ex.Message, (int)ex.ErrorCode, ex);
		}
	}
}
