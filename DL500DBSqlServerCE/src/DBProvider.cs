/*
 * Creates, opens or upgrades a SQL Server Compact database file for IDBProvider. Create must run
 * first, because it stores the connection string that Connection and CreateConnection use later. A
 * new database gets every script from 0 up to SupportedDatabaseVersion through DatabaseUpdater. An
 * existing one is checked against its CONFIG row and is then accepted, patched, upgraded from its
 * stored version or rejected. One shared connection is cached under a lock, and CreateConnection
 * hands out separate ones.
 */
using System;
using System.Text;
using System.Globalization;
using System.Data.Common;
using System.Data.SqlServerCe;
using DL500.Config;
using System.IO;
using System.Diagnostics;

namespace DL500.DB.SqlServerCE
{
	public class DBProvider : IDBProvider
	{
		/// <summary>
		/// Highest schema version handled; database versions above it are refused, and versions
		/// below it are upgraded by running scripts up to and including it.
		/// </summary>
		private const int SupportedDatabaseVersion = 21;
		private string connectionString;
		/// <summary>
		/// Holds the shared connection weakly, so the Connection getter builds a new one whenever
		/// the target is null.
		/// </summary>
		private WeakReference connection = new WeakReference(null);
		/// <summary>
		/// Rejected because BuildConnectionString wraps the password in double quotes.
		/// </summary>
		private static readonly char[] illegalPasswordChars = new char[] { '"' };

		public DBProvider()
		{
		}

		#region IDBProvider Members

		public void Create(string name, string password, DBCreationDisposition disposition)
		{
			string fileName = Path.GetFullPath(name);
			connectionString = BuildConnectionString(fileName, password);
			switch( disposition ) {
				case DBCreationDisposition.CreateNew:
					CreateDatabase();
					break;
				case DBCreationDisposition.CreateAlways:
					// File.Delete does not throw when the file is absent, so CreateAlways also
					// works on a fresh path.
					File.Delete(fileName);
					CreateDatabase();
					break;
				case DBCreationDisposition.OpenExisting:
					OpenDatabase(false);
					break;
				case DBCreationDisposition.OpenAlways:
					OpenAlways(false);
					break;
				case DBCreationDisposition.UpdateExisting:
					OpenDatabase(true);
					break;
				case DBCreationDisposition.UpdateAlways:
					OpenAlways(true);
					break;
				default:
					string message = string.Format(CultureInfo.InvariantCulture, "Disposition: {0}", disposition.ToString());
					throw new ArgumentException(message);
			}
		}

		public void Close()
		{
			lock( this ) {
				SqlCeConnection sqlConnection = (SqlCeConnection)connection.Target;
				if( null != sqlConnection ) {
					sqlConnection.Close();
					connection.Target = null;
				}
			}
		}

		public DbConnection CreateConnection()
		{
			// Each call returns a new connection that is not the cached one, so closing it leaves
			// the shared connection alone.
			return new SqlCeConnection(connectionString);
		}

		#endregion

		private SqlCeConnection Connection
		{
			get {
				lock( this ) {
					SqlCeConnection sqlConnection = (SqlCeConnection)connection.Target;
					if( null == sqlConnection ) {
						sqlConnection = new SqlCeConnection(connectionString);
						connection.Target = sqlConnection;
					}
					return sqlConnection;
				}
			}
		}

		/// <summary>
		/// For example, "C:\a.sdf" and "pw" give Data Source="C:\a.sdf";Password="pw". A null or
		/// empty password leaves out the Password part.
		/// </summary>
		private static string BuildConnectionString(string fileName, string password)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(string.Format(CultureInfo.InvariantCulture, "Data Source=\"{0}\";", fileName));
			if( null != password && 0 < password.Length ) {
				if( 0 <= password.IndexOfAny(illegalPasswordChars) )
					throw new ArgumentException(IllegalPassword);
				builder.Append(string.Format(CultureInfo.InvariantCulture, "Password=\"{0}\"", password));
			}
			return builder.ToString();
		}

		private void CreateDatabase()
		{
			SqlCeEngine engine = new SqlCeEngine(connectionString);
			engine.CreateDatabase();
			engine.Dispose();
			SqlCeConnection sqlConnection = Connection;
			sqlConnection.Open();
			// Starting at 0 applies scripts 000 through 021 in order to the empty database.
			UpdateDatabase(0);
		}

		private void OpenAlways(bool update)
		{
			SqlCeConnection sqlConnection = Connection;
			try {
				OpenDatabase(update);
			}
			catch( SqlCeException ex ) {
				// This only sees errors from opening the connection: SqlCeExceptions raised inside
				// OpenDatabase's try come out wrapped as ArgumentException. On this native error
				// the connection is closed and a new database is created.
				if( 25046 == ex.NativeError ) {
					sqlConnection.Close();
					CreateDatabase();
				}
				else {
					throw;
				}
			}
		}

		private void OpenDatabase(bool update)
		{
			SqlCeConnection sqlConnection = Connection;
			sqlConnection.Open();
			// Any failure after Open closes the shared connection before the exception leaves.
			try {
				SqlCeCommand sqlCommand = sqlConnection.CreateCommand();
				sqlCommand.CommandText = "SELECT COUNT(*) FROM CONFIG";
				// CONFIG must hold exactly one row, and its TYPE and VERSION must be Int32 values
				// to pass the Equals and type checks.
				if( !sqlCommand.ExecuteScalar().Equals( 1 ) )
					throw new ArgumentException(InvalidDatabase);
				sqlCommand.CommandText = "SELECT TYPE FROM CONFIG";
				if( !sqlCommand.ExecuteScalar().Equals(0x1F4) )
					throw new ArgumentException(InvalidDatabase);
				sqlCommand.CommandText = "SELECT VERSION FROM CONFIG";
				object version = sqlCommand.ExecuteScalar();
				if( !( version is int ) )
					throw new ArgumentException(InvalidDatabase);
				int ver = Convert.ToInt32(version, CultureInfo.InvariantCulture);
				if( ver < 0 )
					throw new ArgumentException(InvalidDatabase);
				else if( SupportedDatabaseVersion < ver )
					throw new ArgumentException(NewerDatabase);
				else if( SupportedDatabaseVersion == ver ) {
					Patch21(update);
				} 
				else if( ver < SupportedDatabaseVersion ) {
					if( update ) {
						// Stored version 19, for example, runs scripts 020 and 021.
						UpdateDatabase(ver + 1);
					}
					else {
						throw new ArgumentException(OlderDatabase);
					}
				}
			}
			catch( SqlCeException ex ) {
				Close();
				// Engine errors are reported as an invalid database, with the original exception
				// kept as the inner one.
				throw new ArgumentException(InvalidDatabase, ex);
			}
			catch( Exception ) {
				Close();
				throw;
			}
		}

		private void UpdateDatabase(int version)
		{
			// Each version gets its own DatabaseUpdater, so every script commits or rolls back
			// separately.
			for( ; version <= SupportedDatabaseVersion; version++ ) {
				DatabaseUpdater db = new DatabaseUpdater(Connection, version);
				db.Execute();
			}
		}

		/// <summary>
		/// A version-21 database without CHIRON.IP_LF fails when update is false; otherwise IP_LF
		/// and GPRS_LF are added in place.
		/// </summary>
		private void Patch21(bool update)
		{
			using( SqlCeCommand command = Connection.CreateCommand() ) {
				command.CommandText = "SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS " +
					"WHERE (TABLE_NAME = 'CHIRON') AND (COLUMN_NAME = 'IP_LF')";
				object obj = command.ExecuteScalar();
				if( null != obj && !Convert.IsDBNull(obj) ) {
					return;
				}
			}
			if( !update )
				throw new ArgumentException(OlderDatabase);
			using( SqlCeCommand command = Connection.CreateCommand() ) {
				Trace.WriteLine("PATCH DATABASE #21");
				command.CommandText = "ALTER TABLE [CHIRON] ADD [IP_LF] int, [GPRS_LF] int";
				command.ExecuteNonQuery();
			}
		}

		private static string IllegalPassword { get { return CultureResources.GetString("IllegalCharacterInPassword"); } }
		private static string InvalidDatabase { get { return CultureResources.GetString("TheDatabaseIsInvalid"); } }
		private static string OlderDatabase { get { return CultureResources.GetString("UpdateRequiredToAccessTheDatabase"); } }
		private static string NewerDatabase { get { return CultureResources.GetString("TheDatabaseIsNotSupported"); } }

	}
}
