/*
 * Supplies a data-transfer session with its task list for writing all users: an
 * installation-configuration check placed ahead of the all-users writer task.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DL500.Api;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Users
{
    internal class AllUsersWriter : DataTransferSession
    {
        #region construtors

        internal AllUsersWriter(DbConnection connection, PanelConnection panel,IProgressIndicator progressIndicator)
            : base(connection, panel,progressIndicator) {}

        #endregion

        #region overrides

        /// <summary>
        /// Each call builds a new list, so every call returns a fresh array of new task objects.
        /// </summary>
        protected internal override ProcessTask[] PrepareTasks()
        {
            var tasks = new List<ProcessTask>
                            {
                                (ProcessTask) new ProcessTaskVerifyInstallationConfig(Connection, Panel),

                                (ProcessTask) new ProcessTaskAllUsersWriter(Panel, Connection, false)
                            };

            return tasks.ToArray();
        }

        #endregion
    }
}
