/*
 * Uploads from the panel through an ordered task list. The list runs the optional global stamps,
 * collects synchronization data and available objects, prepares data, and transfers deletions and
 * then modifications. It ends by reading users and storing the installation config. The full flag
 * only picks the synchronizer mode and is not kept.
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
    internal class PanelSessionSynchronizeUpload : DL500.Panel.Connection.Common.DataTransferSession
    {
        private readonly BlockSynchronizer[] BlockSynchronizers;

        internal PanelSessionSynchronizeUpload(DbConnection session, DL500.Panel.Connection.PanelConnection panelConnection, IProgressIndicator progressIndicator, bool full) : base(session, panelConnection, progressIndicator) {
            this.BlockSynchronizers = BlockSynchronizer.Prepare(Warn, session, panelConnection,
                full ? SyncMode.FullUpload : SyncMode.SynchronizePanelMaster);
        }

        protected internal override ProcessTask[] PrepareTasks() {
            List<ProcessTask> taskList = new List<ProcessTask>();
            GlobalStampsData globalStampsData = PrepareGlobalStampsTaskAndData(taskList);
            BlockSynchronizer[] synchronizers = this.BlockSynchronizers;
            // Unlike the download session, synchronization data is collected for both full and
            // incremental uploads.
            for (int i = 0; i < synchronizers.Length; i++) {
                taskList.Add(new Synchronization.BlockSynchronizer.CollectingSynctronizationData(synchronizers[i], globalStampsData));
            }
            for (int i = 0; i < synchronizers.Length; i++) {
                if (synchronizers[i].AreAvailableObjectsSupported) {
                    taskList.Add(new Synchronization.BlockSynchronizer.CollectingAvailableData(synchronizers[i]));
                }
            }
            for (int i = 0; i < synchronizers.Length; i++) {
                taskList.Add(new Synchronization.BlockSynchronizer.PreparingData(synchronizers[i]));
            }
            // Deletions run in reverse synchronizer order, while preparing and modifying run
            // forward.
            for (int i = synchronizers.Length - 1; i >= 0; i--) {
                taskList.Add(new Synchronization.BlockSynchronizer.TransferDeletedData(synchronizers[i]));
            }
            for (int i = 0; i < synchronizers.Length; i++) {
                taskList.Add(new Synchronization.BlockSynchronizer.TransferModifiedData(synchronizers[i]));
            }
            // With no stored full flag, incremental mode comes from the first synchronizer's mode:
            // true unless it is FullUpload.
            taskList.Add(new Users.ProcessTaskAllUsersReader(this.Connection, this.Panel,
                synchronizers[0].TransferMode != SyncMode.FullUpload));
            // Storing the installation config is always the final task.
            taskList.Add(new Common.ProcessTaskStoreInstallationConfig(this.Connection, this.Panel));
            return taskList.ToArray();
        }
    }
}
