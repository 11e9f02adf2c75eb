/*
 * Downloads configuration to the panel as an ordered task list. The list verifies the installation
 * config, then runs the optional global stamps and, for incremental mode only, collects
 * synchronization data. It then collects available objects, prepares data, transfers deletions and
 * modifications, writes users, and finally stores the installation config. The full flag picks the
 * synchronizer mode and decides whether the collecting step is included.
 */
using System.Collections.Generic;
using DL500.Api;
using DbConnection = System.Data.Common.DbConnection;
using BlockSynchronizer = DL500.Panel.Connection.Synchronization.BlockSynchronizer;
using SyncMode = DL500.Panel.Connection.Synchronization.DataTransferMode;
using ProcessTask = DL500.Panel.Connection.Common.ProcessTask;
using StandardPanelSession = DL500.Panel.Connection.Common.StandardPanelSession;
using GlobalStampsData = DL500.Panel.Connection.Common.GlobalStampsData;

namespace DL500.Panel.Connection
{
    internal class PanelSessionSynchronizeDownload : DL500.Panel.Connection.Common.DataTransferSession
    {
        private readonly BlockSynchronizer[] BlockSynchronizers;
        /// <summary>
        /// This flag is needed again in PrepareTasks, so it is stored as well as being used to pick
        /// the synchronizer mode.
        /// </summary>
        private readonly bool full;

        internal PanelSessionSynchronizeDownload(DbConnection session, DL500.Panel.Connection.PanelConnection panelConnection, IProgressIndicator progressIndicator, bool full) : base(session, panelConnection, progressIndicator) {
            this.full = full;
            this.BlockSynchronizers = BlockSynchronizer.Prepare(Warn, session, panelConnection,
                full ? SyncMode.FullDownload : SyncMode.SynchronizeDownloaderMaster);
        }

        protected internal override ProcessTask[] PrepareTasks() {
            List<ProcessTask> taskList = new List<ProcessTask>();
            // Verification comes before every transfer task.
            taskList.Add(new Common.ProcessTaskVerifyInstallationConfig(this.Connection, this.Panel));
            GlobalStampsData globalStampsData = PrepareGlobalStampsTaskAndData(taskList);
            BlockSynchronizer[] synchronizers = this.BlockSynchronizers;
            // A full download skips collecting synchronization data. The global-stamps data is
            // then prepared but not passed to any collecting task here.
            if (!full) {
                for (int i = 0; i < synchronizers.Length; i++) {
                    taskList.Add(new Synchronization.BlockSynchronizer.CollectingSynctronizationData(synchronizers[i], globalStampsData));
                }
            }
            // Only synchronizers that report support for available objects get this task.
            for (int i = 0; i < synchronizers.Length; i++) {
                if (synchronizers[i].AreAvailableObjectsSupported) {
                    taskList.Add(new Synchronization.BlockSynchronizer.CollectingAvailableData(synchronizers[i]));
                }
            }
            for (int i = 0; i < synchronizers.Length; i++) {
                taskList.Add(new Synchronization.BlockSynchronizer.PreparingData(synchronizers[i]));
            }
            // Deletions are queued from the last synchronizer to the first. This mirrors the
            // first-to-last order used for preparing data and for modifications.
            for (int i = synchronizers.Length - 1; i >= 0; i--) {
                taskList.Add(new Synchronization.BlockSynchronizer.TransferDeletedData(synchronizers[i]));
            }
            for (int i = 0; i < synchronizers.Length; i++) {
                taskList.Add(new Synchronization.BlockSynchronizer.TransferModifiedData(synchronizers[i]));
            }
            // The last argument is true for incremental downloads and false for full ones.
            taskList.Add(new Users.ProcessTaskAllUsersWriter(this.Panel, this.Connection, !full));
            // The installation config is stored only after every transfer and user task is queued.
            taskList.Add(new Common.ProcessTaskStoreInstallationConfig(this.Connection, this.Panel));
            return taskList.ToArray();
        }
    }
}
