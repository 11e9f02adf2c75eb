/*
 * Exposes, to COM clients, operations on a DL500 database file and on panels: browsing, adding and
 * removing a system row, opening one system for editing, listing security rights and discovering
 * devices. Each database call builds a fresh provider through CreateDbProvider with its own
 * creation disposition, so no state is kept between calls. CreateSystem and DeleteSystem open
 * their own connection and run their statements in one transaction, which is rolled back and the
 * exception rethrown on any failure. OpenSystem maps the caller's system index to its ID_SYS key
 * on a short-lived connection, then hands the provider and that key to SystemExplorer.
 */
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DL500.Api;
using DL500.DB;
using DL500.DB.SqlServerCE;
using DL500.Panel.Connection;

namespace DL500GUI.Api
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM callers reach these
    /// members only through IDL500Api.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class DL500Api : IDL500Api
    {
        #region IDL500Api Members

        public IDBBrowser Browse(string databasePath, string password)
        {
            // OpenExisting, unlike the OpenAlways used when creating or deleting, does not ask the
            // provider to create the file.
            return new Browser.Browser(CreateDbProvider(databasePath, password, DBCreationDisposition.OpenExisting));
        }

        public void CreateSystem(string databasePath, string password, int system, string description)
        {
            // Opens with OpenAlways: the file is created when missing, and the systems it holds stay.
            using (DbConnection connection = CreateDbProvider(databasePath, password, DBCreationDisposition.OpenAlways).CreateConnection())
            {
                // The connection must be open before BeginTransaction can be called on it.
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // The command has to be enlisted in the transaction before it executes,
                        // since the connection now has a pending transaction.
                        command.Transaction = transaction;

                        InsertSystem(command, system, description);

                        transaction.Commit();
                    }
                    catch (System.Exception)
                    {
                        transaction.Rollback();
                        // A bare throw rethrows the original exception with its stack trace after
                        // the rollback has undone any partial insert or delete.
                        throw;
                    }
                }
            }
        }

        public IDBEditor OpenSystem(string databasePath, string password, int system)
        {
            return CreateDBEditor(CreateDbProvider(databasePath, password, DBCreationDisposition.OpenExisting), system);
        }

        public ISecurityMenuItemsEnumerator EnumSecurityMenuItems()
        {
            // Both enumerator methods return a new SecurityRightsEnum over the same GlobalData
            // rights, so that one type serves both interfaces.
            return new SecurityRightsEnum(Reflection.GlobalData.mSecurityRights);
        }

        public ISecurityMenuGroupsEnumerator EnumSecurityMenuGroups()
        {
            return new SecurityRightsEnum(Reflection.GlobalData.mSecurityRights);
        }

        public void DeleteSystem(string databasePath, string password, int system)
        {
            // Uses OpenAlways, the same disposition as CreateSystem.
            using (DbConnection connection = CreateDbProvider(databasePath, password, DBCreationDisposition.OpenAlways).CreateConnection())
            {
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        command.Transaction = transaction;

                        RemoveSystem(command, system);

                        transaction.Commit();
                    }
                    catch (System.Exception)
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public IDeviceDiscoveryData Discover(object channel, int timeout, int retries)
        {
            // Channel, timeout and retries are passed through unchanged; the discovery work
            // happens in PanelConnectionManager.
            return PanelConnectionManager.Discover(channel, timeout, retries);
        }

        #endregion

        private static IDBProvider CreateDbProvider(string databasePath, string password, DBCreationDisposition creationDisposition)
        {
            // Every call makes a new provider; Create applies the disposition before the caller
            // creates any connection from it.
            IDBProvider databaseProvider = new DBProvider();

            databaseProvider.Create(databasePath, password, creationDisposition);

            return databaseProvider;
        }

        private static void InsertSystem(DbCommand command, int systemIndex, string description)
        {
            // Only ID_INDEX and ID_NAME are supplied; the ID_SYS key that SelectSystemId later
            // reads is not set here.
            command.CommandText = @"INSERT INTO SYSTEMS (ID_INDEX, ID_NAME) VALUES ( @index, @name )";

            DbParameter indexArg = command.CreateParameter();
            indexArg.ParameterName = "@index";
            indexArg.Value = systemIndex;

            DbParameter nameArg = command.CreateParameter();
            nameArg.ParameterName = "@name";
            // A null description is sent as DBNull so the column receives SQL NULL; a parameter
            // whose Value is null would count as not supplied.
            if (description == null)
                nameArg.Value = System.DBNull.Value;
            else
                nameArg.Value = description;

            command.Parameters.Add(indexArg);
            command.Parameters.Add(nameArg);

            command.ExecuteNonQuery();
        }

        private static void RemoveSystem(DbCommand command, int systemIndex)
        {
            // The @index parameter is added once and reused by every statement below, which only
            // replace CommandText.
            DbParameter indexArg = command.CreateParameter();
            indexArg.ParameterName = "@index";
            indexArg.Value = systemIndex;

            command.Parameters.Add(indexArg);

            // Child tables are emptied first because each subquery finds its rows by joining
            // PANELS to SYSTEMS; if PANELS went first the subqueries would match nothing and those
            // rows would remain.
            command.CommandText = @"DELETE FROM AREAS WHERE ID_PANEL IN (SELECT ID_PANEL FROM PANELS P JOIN SYSTEMS S ON P.ID_SYS=S.ID_SYS WHERE S.ID_INDEX=@index)";
            command.ExecuteNonQuery();

            command.CommandText = @"DELETE FROM COMMUNICATION_PATHS WHERE ID_PANEL IN (SELECT ID_PANEL FROM PANELS P JOIN SYSTEMS S ON P.ID_SYS=S.ID_SYS WHERE S.ID_INDEX=@index)";
            command.ExecuteNonQuery();

            command.CommandText = @"DELETE FROM CENTRAL_STATIONS WHERE ID_PANEL IN (SELECT ID_PANEL FROM PANELS P JOIN SYSTEMS S ON P.ID_SYS=S.ID_SYS WHERE S.ID_INDEX=@index)";
            command.ExecuteNonQuery();

            command.CommandText = @"DELETE FROM CONDITION_FILTERS WHERE ID_PANEL IN (SELECT ID_PANEL FROM PANELS P JOIN SYSTEMS S ON P.ID_SYS=S.ID_SYS WHERE S.ID_INDEX=@index)";
            command.ExecuteNonQuery();

            command.CommandText = @"DELETE FROM USER_GROUPS WHERE ID_PANEL IN (SELECT ID_PANEL FROM PANELS P JOIN SYSTEMS S ON P.ID_SYS=S.ID_SYS WHERE S.ID_INDEX=@index)";
            command.ExecuteNonQuery();

            command.CommandText = @"DELETE FROM EXCEPTIONS WHERE ID_PANEL IN (SELECT ID_PANEL FROM PANELS P JOIN SYSTEMS S ON P.ID_SYS=S.ID_SYS WHERE S.ID_INDEX=@index)";
            command.ExecuteNonQuery();

            command.CommandText = @"DELETE FROM ACTIONS WHERE ID_PANEL IN (SELECT ID_PANEL FROM PANELS P JOIN SYSTEMS S ON P.ID_SYS=S.ID_SYS WHERE S.ID_INDEX=@index)";
            command.ExecuteNonQuery();

            command.CommandText = @"DELETE FROM ACTION_LISTS WHERE ID_PANEL IN (SELECT ID_PANEL FROM PANELS P JOIN SYSTEMS S ON P.ID_SYS=S.ID_SYS WHERE S.ID_INDEX=@index)";
            command.ExecuteNonQuery();

            command.CommandText = @"DELETE FROM PANELS WHERE ID_PANEL IN (SELECT ID_PANEL FROM PANELS P JOIN SYSTEMS S ON P.ID_SYS=S.ID_SYS WHERE S.ID_INDEX=@index)";
            command.ExecuteNonQuery();

            // The SYSTEMS row goes last, after every statement that depends on it through the
            // join. For an index with no row, each statement affects zero rows and no error is
            // raised.
            command.CommandText = @"DELETE FROM SYSTEMS WHERE ID_INDEX=@index";
            command.ExecuteNonQuery();
        }

        private static IDBEditor CreateDBEditor(IDBProvider databaseProvider, int system)
        {
            // This connection serves only the ID lookup and is disposed on return; SystemExplorer
            // receives the provider, not the connection.
            using (DbConnection connection = databaseProvider.CreateConnection())
            {
                connection.Open();

                int systemId = SelectSystemId(connection, system);

                return new SystemExplorer(databaseProvider, systemId);
            }
        }

        private static int SelectSystemId(DbConnection session, int systemIndex)
        {
            int result;
            using (DbCommand command = session.CreateCommand())
            {
                command.CommandText = "SELECT ID_SYS FROM SYSTEMS WHERE ID_INDEX=@index";

                DbParameter indexArg = command.CreateParameter();
                indexArg.ParameterName = "@index";
                indexArg.Value = systemIndex;
                command.Parameters.Add(indexArg);

                // If no SYSTEMS row has this index, ExecuteScalar yields null and unboxing it to
                // int throws, so OpenSystem fails instead of returning an editor.
                result = (int)command.ExecuteScalar();
            }

            return result;
        }
    }
}
