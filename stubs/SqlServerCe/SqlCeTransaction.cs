// Stand-in for SqlCeTransaction of Microsoft SQL Server Compact (System.Data.SqlServerCe), which is
// Windows-only and not served: hands on to a Mono.Data.Sqlite transaction.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeTransaction : DbTransaction
	{
		private readonly SqlCeConnection connection;
		internal readonly SqliteTransaction Inner;

		internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
		{
			this.connection = connection;
			Inner = inner;
		}

		public override IsolationLevel IsolationLevel
		{
			get { return Inner.IsolationLevel; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
		}

		public override void Commit()
		{
			try {
				Inner.Commit();
			}
			catch (SqliteException ex) {
				throw SqlCeException.From(ex);
			}
		}

		public override void Rollback()
		{
			Inner.Rollback();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
