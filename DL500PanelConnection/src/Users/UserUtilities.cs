/*
 * Tracks synchronization stamps for user groups and users of one panel and uses them to tell
 * whether the database and the panel still match. During upload, UploadTopSynchronizationData asks
 * the panel for top-level stamps and keeps them in fields, per-user stamps are fetched and saved
 * one index at a time, and StoreSynchronizationData adds a SYNC_FLAG row for every index that has
 * none. AreUsersModified later reloads the stored stamps and compares them with the fields kept
 * from upload, so it needs that upload call on the same instance. SaveDataMissingInThePanel and
 * RestoreDataMissingInThePanel read, then write back, per-user PANELUSERS columns that the panel
 * does not carry, passing a dictionary between them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Text;
using DL500.Panel.Connection.Synchronization;

namespace DL500.Panel.Connection.Users
{
    /// <summary>
    ///     Encapsulates upload/download procedures of user data.</summary>
    sealed class UserUtilities
    {
        /// <summary>
        /// Inclusive index bounds shared by the stamp collections, the loops and the SYNC_FLAG
        /// range queries; users 1 to 50 means CheckUnmodifiedFlags expects exactly 50 flag rows.
        /// </summary>
        internal const int MinimumUserGroup = 1;
        internal const int MaximumUserGroup = 16;
        internal const int MinimumUser = 1;
        internal const int MaximumUser = 50;

        /// <summary>
        ///     Type of synchornization stamp entires related to user group.</summary>
        private const int UserGroupStampType = 2;
        /// <summary>
        ///     Type of synchornization stamp entires related to user.</summary>
        private const int UserStampType = 16;

        /// <summary>
        /// Supplies PanelId for every query and sends the stamp request messages.
        /// </summary>
        private readonly PanelConnection panel;
        private readonly DbConnection connection;

        /// <summary>
        /// In-memory stamps indexed by group or user number, kept in step with the database through
        /// Save and Load.
        /// </summary>
        private readonly SynchronizationStampsCollection groupStamps = new SynchronizationStampsCollection(MinimumUserGroup, MaximumUserGroup);
        private readonly SynchronizationStampsCollection usersStamps = new SynchronizationStampsCollection(MinimumUser, MaximumUser);
        /// <summary>
        /// Top stamps returned by the panel during UploadTopSynchronizationData; they stay 0 until
        /// that call and are what AreUsersModified compares against.
        /// </summary>
        private int topGroupStamp = 0;
        private int topUserStamp= 0;

        /// <summary>
        /// Only stores the references; no panel or database work happens until a method is called.
        /// </summary>
        internal UserUtilities(PanelConnection panel, DbConnection connection)
        {
            this.panel = panel;
            this.connection = connection;
        }

        #region Upload
        /// <summary>
        /// Dowloads top synchronization stamps (server stamps) to the panel and locally caches response.
        /// </summary>
        internal void UploadTopSynchronizationData()
        {
            // Groups are requested before users; each request passes the level computed from the
            // cached stamps and the minimum index as the block, and the panel's answer replaces
            // the cached top stamp.
            topGroupStamp = UploadSynchronizationStamp("blockID.UserGroup", groupStamps.CalculateTopLevel(), MinimumUserGroup);
            topUserStamp = UploadSynchronizationStamp("blockID.User", usersStamps.CalculateTopLevel(), MinimumUser);
        }

        /// <summary>
        ///     Marks all user stamps as modified.</summary>
        internal void ClearUsersStamps()
        {
            // A stamp of 0 makes UploadUserSynchronizationData fetch that user again; the change
            // is only in memory and nothing is written to the database here.
            for (int i = 1; i <= MaximumUser; ++i)
                usersStamps[i] = 0;
        }

        internal void StoreGroupStamp(int index, int stamp)
        {
            // Updates the cached value first, then persists only this index's entry under the
            // group stamp type.
            groupStamps[index] = stamp;
            groupStamps.Save(connection, panel.PanelId, UserGroupStampType, index);
        }

        internal void StoreUserStamp(int index, int stamp)
        {
            // Same pattern as StoreGroupStamp, but persisted under the user stamp type.
            usersStamps[index] = stamp;
            usersStamps.Save(connection, panel.PanelId, UserStampType, index);
        }

        /// <summary>
        /// Uploads the stamp of the given user to the panel, unless it is already cached, and caches the response.
        /// </summary>
        internal void UploadUserSynchronizationData(int index)
        {
            // A nonzero cached stamp means the user was already fetched, so the panel round trip
            // is skipped; a panel reply of 0 would be fetched again on the next call.
            if (0 != usersStamps[index])
                return;

            // Level 0 with the user number as block asks for that single user's stamp; the result
            // is cached and saved at once.
            StoreUserStamp(index, UploadSynchronizationStamp("blockID.User", 0, index));
        }

        /// <summary>
        ///     Caches an information about unchanged user records.</summary>
        internal void StoreSynchronizationData()
        {
            // Groups first, then users; each index in the range without a flag row gets one.
            StoreUnmodifiedFlags(UserGroupStampType, MinimumUserGroup, MaximumUserGroup);
            StoreUnmodifiedFlags(UserStampType, MinimumUser, MaximumUser);
        }
        #endregion

        #region Diagnosis
        /// <summary>
        ///     Checks, whether users stored in the database are different from those in the panel.</summary>
        internal bool AreUsersModified()
        {
            // Reloads the stored stamps so the comparison uses persisted values rather than
            // whatever this instance cached earlier.
            groupStamps.Load(connection, panel.PanelId, UserGroupStampType);
            usersStamps.Load(connection, panel.PanelId, UserStampType);
            bool modified = false;
            // The top stamp is recomputed from the loaded stamps and compared with the one the
            // panel returned; |= does not short-circuit, so all four checks and their queries
            // always run.
            modified |= (topGroupStamp != groupStamps.CalculateStamp(groupStamps.CalculateTopLevel(), MinimumUserGroup));
            modified |= (topUserStamp != usersStamps.CalculateStamp(usersStamps.CalculateTopLevel(), MinimumUser));
            // These return true when fewer or more flag rows exist than indices in the range.
            modified |= CheckUnmodifiedFlags(UserGroupStampType, MinimumUserGroup, MaximumUserGroup);
            modified |= CheckUnmodifiedFlags(UserStampType, MinimumUser, MaximumUser);
            return modified;
        }
        #endregion

        #region Download
        /// <summary>
        ///     Stores information about data which are not synchronized
        ///     because the versions of a download and a panel differ.</summary>
        /// <returns>
        ///     Object which contains obtained data.</returns>
        internal object SaveDataMissingInThePanel()
        {
            // Keyed by ID_INDEX; each array holds one value per column, in the order of names.
            IDictionary<int, string[]> data = new Dictionary<int, string[]>();
            // The column list depends on the panel protocol, so Restore must be called under a
            // protocol giving the same list.
            string[] names = GetNamesMissingInThePanel(panel.Info.PanelVersion.Protocol);

            using (DbCommand load = connection.CreateCommand())
            {
                // ID_INDEX is selected after the named columns, so it sits at ordinal
                // names.Length; the column names come from the fixed static list.
                load.CommandText = "SELECT " + string.Join(",", names) + ", ID_INDEX FROM PANELUSERS WHERE ID_PANEL=@ID_PANEL";
                DbParameter parameter = load.CreateParameter();
                parameter.DbType = DbType.Int32;
                parameter.ParameterName = "@ID_PANEL";
                parameter.Value = panel.PanelId;
                load.Parameters.Add(parameter);
                load.Prepare();

                using (DbDataReader reader = load.ExecuteReader())
                    while (reader.Read())
                    {
                        // Database NULLs stay null in the array; non-null values are read as
                        // strings.
                        string[] value = new string[names.Length];
                        for (int i = 0; i < value.Length; ++i)
                            if (!reader.IsDBNull(i))
                                value[i] = reader.GetString(i);
                        // Dictionary.Add throws if the same ID_INDEX appears twice for this panel.
                        data.Add(reader.GetInt32(value.Length), value);
                    }
            }

            return data;
        }

        /// <summary>
        ///     Restores information about data which were not synchronized
        ///     because the versions of a download and a panel differ.
        /// </summary>
        /// <param name="data">
        ///     Object which contains obtained data.</param>
        internal void RestoreDataMissingInThePanel(object data)
        {
            // Expects the dictionary built by SaveDataMissingInThePanel; any other type fails the
            // cast.
            IDictionary<int, string[]> values = (IDictionary<int, string[]>)data;
            // Only users present in the table now are updated; saved users missing from it are
            // skipped, and current users absent from the saved data keep their values.
            IList<int> existing = ListAvailableUsers();
            using (DbCommand save = connection.CreateCommand())
            {
                StringBuilder command = new StringBuilder("UPDATE PANELUSERS SET");
                bool first = true;
                // Column parameters are added in the same order as the saved arrays, so parameter
                // i takes value i in the loop below.
                foreach (String name in GetNamesMissingInThePanel(panel.Info.PanelVersion.Protocol))
                {
                    // The first column gets a leading space and the rest a comma, giving e.g.
                    // "UPDATE PANELUSERS SET
                    // USER_COMPANY=@USER_COMPANY,USER_DEPARTMENT=@USER_DEPARTMENT".
                    command.Append(first ? ' ' : ',');
                    command.AppendFormat("{0}=@{0}", name);
                    DbParameter parameter = save.CreateParameter();
                    parameter.ParameterName = '@' + name;
                    parameter.DbType = DbType.String;
                    save.Parameters.Add(parameter);
                    first = false;
                }
                command.Append(" WHERE (ID_INDEX=@ID_INDEX) AND (ID_PANEL=@ID_PANEL)");
                save.CommandText = command.ToString();
                {
                    // The key parameters are added after the column parameters, so Parameters[0]
                    // through Parameters[n-1] stay the column values.
                    DbParameter index = save.CreateParameter();
                    index.DbType = DbType.Int32;
                    index.ParameterName = "@ID_INDEX";
                    save.Parameters.Add(index);
                    {
                        DbParameter panelId = save.CreateParameter();
                        panelId.DbType = DbType.Int32;
                        panelId.ParameterName = "@ID_PANEL";
                        panelId.Value = panel.PanelId;
                        save.Parameters.Add(panelId);
                        // Prepared once and reused for every user, with only the parameter values
                        // changing between executions.
                        save.Prepare();
                        foreach (int currentIndex in existing)
                        {
                            string[] current;
                            if (values.TryGetValue(currentIndex, out current))
                            {
                                index.Value = currentIndex;
                                for (int i = 0; i < current.Length; ++i)
                                {
                                    DbParameter value = save.Parameters[i];
                                    // ADO.NET needs DBNull.Value, not null, to write SQL NULL.
                                    if (current[i] == null)
                                        value.Value = DBNull.Value;
                                    else
                                        value.Value = current[i];
                                }
                                // One UPDATE per user that is both in the table and in the saved
                                // data.
                                save.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Names of the column in the PANELUSERS table which are involved in version differences.
        /// </summary>
        private static readonly string[] namesOfDataMissingInThePanel
            = new String[] { "USER_COMPANY", "USER_DEPARTMENT", "USER_FULLNAME", "USER_STREET", "USER_CITY", "USER_COUNTRY", "USER_AREA_CODE", "USER_EMAIL", "USER_PHONE", "USER_FAX" };

        /// <summary>
        /// Example: protocol 10 yields eleven columns including USER_MOBILE; protocol 11 or higher,
        /// or a null protocol, yields the ten fixed ones.
        /// </summary>
        private static string[] GetNamesMissingInThePanel(int? protocol)
        {
            List<string> columns = new List<string>(namesOfDataMissingInThePanel);
            // panels with older protocols do not hold mobile phone numbers
            if (protocol < 11 && protocol != null)
                columns.Add("USER_MOBILE");
            return columns.ToArray();
        }

        /// <summary>
        ///     Lists user numbers in the PANELUSERS table.</summary>
        private IList<int> ListAvailableUsers()
        {
            // Holds the user numbers in the order the reader returns them.
            IList<int> available = new List<int>();

            using (DbCommand load = connection.CreateCommand())
            {
                load.CommandText = "SELECT ID_INDEX FROM PANELUSERS WHERE ID_PANEL=@ID_PANEL";
                DbParameter parameter = load.CreateParameter();
                parameter.DbType = DbType.Int32;
                parameter.ParameterName = "@ID_PANEL";
                parameter.Value = panel.PanelId;
                load.Parameters.Add(parameter);
                load.Prepare();

                using (DbDataReader reader = load.ExecuteReader())
                    while (reader.Read())
                        available.Add(reader.GetInt32(0));
            }

            return available;
        }

        /// <summary>
        /// Asks the panel for top level server stamp and saves it locally.
        /// </summary>
        /// <param name="name">Type of stamps(UserGroup or User).</param>
        /// <param name="level">Depth of stamp.</param>
        /// <param name="index">Index of stamp.</param>
        /// <returns>
        /// Server stamp for the given name, level and index.
        /// </returns>
        private int UploadSynchronizationStamp(string name, int level, int index)
        {
            // The message name selects group or user stamps, and level and block are both set at
            // property index 0.
            Ace.IMessage request = panel.CreateMessage(name);
            request.SetProperty("level", 0, level);
            request.SetProperty("block", 0, index);

            // BeginSend and EndSend are paired directly, so the call completes with the response
            // named return.BlockId, whose blockID value is returned as an int.
            Ace.IMessage response = panel.EndSend(panel.BeginSend(request, null), new string[] { "return.BlockId" });
            return (int)response.GetProperty("blockID", 0, typeof(int));
        }

        /// <summary>
        ///     Checks, whether all entries are stored in the database as unchanged.</summary>
        private bool CheckUnmodifiedFlags(int stampType, int minimumIndex, int maximumIndex)
        {
            using (DbCommand compare = connection.CreateCommand())
            {
                // Counts the flag rows for this panel and stamp type whose index lies in the
                // inclusive range.
                compare.CommandText = "SELECT COUNT(*) FROM SYNC_FLAG WHERE ID_PANEL=@panel AND ID_TYPE=@type AND ID_INDEX BETWEEN @minimum AND @maximum";
                DbParameter parameter = compare.CreateParameter();
                parameter.ParameterName = "@panel";
                parameter.DbType = DbType.Int32;
                parameter.Value = panel.PanelId;
                compare.Parameters.Add(parameter);

                parameter = compare.CreateParameter();
                parameter.ParameterName = "@type";
                parameter.DbType = DbType.Int32;
                parameter.Value = stampType;
                compare.Parameters.Add(parameter);

                parameter = compare.CreateParameter();
                parameter.ParameterName = "@minimum";
                parameter.DbType = DbType.Int32;
                parameter.Value = minimumIndex;
                compare.Parameters.Add(parameter);

                parameter = compare.CreateParameter();
                parameter.ParameterName = "@maximum";
                parameter.DbType = DbType.Int32;
                parameter.Value = maximumIndex;
                compare.Parameters.Add(parameter);

                int unmodified = Convert.ToInt32(compare.ExecuteScalar());
                // Example: groups 1 to 16 need 16 rows, so a count of 15 or 17 reports the entries
                // as modified.
                return unmodified != (maximumIndex - minimumIndex + 1);
            }
        }

        /// <summary>
        ///     Marks all absent users as unmodified.</summary>
        private void StoreUnmodifiedFlags(int stampType, int minimumIndex, int maximumIndex)
        {
            // The lookup and insert commands are each prepared once and reused for every index in
            // the range.
            using (DbCommand check = connection.CreateCommand())
            {
                check.CommandText = "SELECT COUNT(*) FROM SYNC_FLAG WHERE ID_PANEL=@panel AND ID_TYPE=@type AND ID_INDEX=@index";
                DbParameter parameter = check.CreateParameter();
                parameter.ParameterName = "@panel";
                parameter.DbType = DbType.Int32;
                parameter.Value = panel.PanelId;
                check.Parameters.Add(parameter);

                parameter = check.CreateParameter();
                parameter.ParameterName = "@type";
                parameter.DbType = DbType.Int32;
                parameter.Value = stampType;
                check.Parameters.Add(parameter);

                DbParameter index = check.CreateParameter();
                index.ParameterName = "@index";
                index.DbType = DbType.Int32;
                check.Parameters.Add(index);

                check.Prepare();

                using (DbCommand save = connection.CreateCommand())
                {
                    save.CommandText = "INSERT INTO SYNC_FLAG (ID_PANEL,ID_TYPE,ID_INDEX) VALUES(@panel,@type,@index)";
                    parameter = save.CreateParameter();
                    parameter.ParameterName = "@panel";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = panel.PanelId;
                    save.Parameters.Add(parameter);

                    parameter = save.CreateParameter();
                    parameter.ParameterName = "@type";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = stampType;
                    save.Parameters.Add(parameter);

                    DbParameter sIndex = save.CreateParameter();
                    sIndex.ParameterName = "@index";
                    sIndex.DbType = DbType.Int32;
                    save.Parameters.Add(sIndex);

                    save.Prepare();
                    // Inserts only where no row exists, so repeated calls add no duplicates; users
                    // 1 to 50 with rows already for 3 and 7 get 48 inserts.
                    for (int currentIndex = minimumIndex; currentIndex <= maximumIndex; ++currentIndex)
                    {
                        index.Value = currentIndex;
                        if (Convert.ToInt32(check.ExecuteScalar()) == 0)
                        {
                            sIndex.Value = currentIndex;
                            save.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
    }
}
