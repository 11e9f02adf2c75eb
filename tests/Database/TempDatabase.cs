/*
 * Gives each test its own database file under a fresh random name in the temp folder. It opens
 * providers on that file and runs single SQL statements for their first value. The file is deleted
 * when the object is disposed.
 */
using System;
using System.Data.Common;
using System.IO;
using DL500.DB;
using DL500.DB.SqlServerCE;

namespace DL500.Tests.Database
{
    /// <summary>
    /// A database file in the temp folder, deleted at the end.
    /// </summary>
    sealed class TempDatabase : IDisposable
    {
        internal readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdf");

        /// <summary>
        /// The caller owns the returned provider and must close it.
        /// </summary>
        internal DBProvider Open(DBCreationDisposition disposition, string password = null)
        {
            DBProvider provider = new DBProvider();
            provider.Create(Path, password, disposition);
            return provider;
        }

        /// <summary>
        /// Runs SQL on a database made with CreateNew, then closes it.
        /// </summary>
        internal void CreateAndChange(string sql)
        {
            DBProvider provider = Open(DBCreationDisposition.CreateNew);
            Scalar(provider, sql);
            provider.Close();
        }

        /// <summary>
        /// Each call opens a new connection and returns the first column of the first row, or null
        /// when no row comes back. The connection and command are disposed even when the statement
        /// throws.
        /// </summary>
        internal static object Scalar(IDBProvider provider, string sql)
        {
            using (DbConnection connection = provider.CreateConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // File.Delete does nothing when the file was never made.
            File.Delete(Path);
        }
    }
}
