/*
 * Supplies a data-transfer session with its task list for reading all users: an
 * installation-configuration check followed by the all-users reader task, both built on the
 * session's Connection and Panel.
 */
using System.Collections.Generic;
using System.Data.Common;
using DL500.Api;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Users
{
    internal class AllUsersReader : DataTransferSession
    {
        #region  construtors

        internal AllUsersReader(DbConnection connection, PanelConnection panel,IProgressIndicator progressIndicator)
            : base(connection, panel, progressIndicator) {}

        #endregion

        #region overrides

        protected internal override ProcessTask[] PrepareTasks()
        {
            // The array keeps list order, so the check is placed ahead of the reader task.
            var tasks = new List<ProcessTask>
                            {
                                (ProcessTask) new ProcessTaskVerifyInstallationConfig(Connection, Panel),

                                (ProcessTask) new ProcessTaskAllUsersReader(Connection, Panel, false)
                            };

            return tasks.ToArray();
        }

        #endregion

    }
}
