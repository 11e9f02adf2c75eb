/*
 * Runs SQL statements written in SQL Server CE syntax through a SqlCeConnection from the DL500
 * provider, on a temporary database created new for each test, and checks the values they return.
 * The constructor opens the database and the connection. It then seeds one chain of rows that
 * every test starts from: a system, a panel, a DGP, a zone and a panel user. Run executes a
 * statement with a binary @pin parameter, and Scalar reads back a single value. Dispose closes
 * everything again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using DL500.DB;
using DL500.DB.SqlServerCE;
using Xunit;

namespace DL500.Tests.Database
{
    public class SqlCeCommandTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own freshly created
        /// database.
        /// </summary>
        private readonly TempDatabase database = new TempDatabase();
        private readonly DBProvider provider;
        private readonly SqlCeConnection connection;

        public SqlCeCommandTests()
        {
            provider = database.Open(DBCreationDisposition.CreateNew);
            connection = (SqlCeConnection)provider.CreateConnection();
            connection.Open();
            // Each child row points to its parent with the value 1, which must be the identity
            // value the parent row got in the new database. The delete test relies on this chain.
            Run("INSERT INTO SYSTEMS (ID_INDEX, ID_NAME) VALUES (1, 'north')");
            Run("INSERT INTO PANELS (ID_SYS, ID_INDEX) VALUES (1, 1)");
            Run("INSERT INTO DGPS (ID_PANEL, ID_INDEX) VALUES (1, 1)");
            Run("INSERT INTO WDGP_ZONE (ID_DGP, ID_INDEX) VALUES (1, 1)");
            // The pin goes in as a bound binary parameter. The translated-forms data finds the row
            // again with a 0x literal of these same bytes.
            Run("INSERT INTO PANELUSERS (ID_PANEL, ID_INDEX, USER_PIN) VALUES (1, 1, @pin)", new byte[] { 0x0A, 0x0B, 0x0C });
        }

        public static IEnumerable<object[]> TranslatedForms()
        {
            yield return new object[] { "SELECT DATEPART(year,GETDATE())", DateTime.Now.Year };
            yield return new object[] { "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE (TABLE_NAME = 'chiron') AND (COLUMN_NAME = 'IP_LF')", 1 };
            // The stored name is lowercase 'north', so this row is found only if the comparison
            // ignores case.
            yield return new object[] { "SELECT ID_INDEX FROM SYSTEMS WHERE ID_NAME = N'North'", 1 };
            yield return new object[] { "SELECT ID_INDEX FROM PANELUSERS WHERE USER_PIN = 0x0A0B0C", 1 };
        }

        [Theory]
        [MemberData(nameof(TranslatedForms))]
        public void TranslatedFormGivesWhatSqlCeGave(string sql, object expected)
        {
            Assert.Equal(expected, Scalar(sql));
        }

        [Fact]
        public void IdentityAndBitsComeBackAsSqlCeGaveThem()
        {
            Run("INSERT INTO SYSTEMS (ID_INDEX, ID_NAME) VALUES (2, NULL)");
            // @@IDENTITY must return the ID_SYS of the row just inserted, so the two scalars are
            // equal.
            Assert.Equal(Scalar("SELECT ID_SYS FROM SYSTEMS WHERE ID_INDEX = 2"), Scalar("SELECT @@IDENTITY"));

            using (SqlCeCommand command = connection.CreateCommand())
            {
                // With ID_INDEX 2, the first column converts 2 to a true bit and the second
                // converts 0 to false. GetBoolean needs both columns to come back as booleans.
                command.CommandText = "SELECT CONVERT(BIT, COALESCE(ID_INDEX, 0)), CONVERT(BIT, COALESCE(NULL, 0)) FROM SYSTEMS WHERE ID_INDEX = 2";
                using (DbDataReader reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.True(reader.GetBoolean(0));
                    Assert.False(reader.GetBoolean(1));
                }
            }
        }

        [Fact]
        public void DeletingASystemDeletesWhatHangsOnIt()
        {
            // The panel, DGP, zone and panel user seeded by the constructor all hang on system 1,
            // so each of their tables must be empty after this delete.
            Run("DELETE FROM SYSTEMS WHERE ID_INDEX = 1");

            foreach (string table in new[] { "PANELS", "DGPS", "WDGP_ZONE", "PANELUSERS" })
                Assert.Equal(0, Scalar("SELECT COUNT(*) FROM " + table));
        }

        private void Run(string sql, byte[] pin = null)
        {
            using (SqlCeCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@pin";
                parameter.DbType = DbType.Binary;
                parameter.Value = pin;
                command.Parameters.Add(parameter);
                command.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql)
        {
            using (SqlCeCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // The connection is closed before the provider is closed and the temporary database is
            // disposed.
            connection.Close();
            provider.Close();
            database.Dispose();
        }
    }
}
