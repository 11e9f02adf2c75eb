/*
 * Builds a read-only synchronization report for each block. First the optional global-stamps task
 * runs, then one collecting task per block synchronizer, and finally a task that gathers each
 * synchronizer's report into a list. The caller then takes that list once through CheckoutReport.
 */
using System.Collections.Generic;
using System.Threading;
using DL500.Api;
using DL500.Config;
using BlockSynchronizer = DL500.Panel.Connection.Synchronization.BlockSynchronizer;
using SynchronizeReport = DL500.Panel.Connection.Synchronization.SynchronizeReport;
using ProcessTask = DL500.Panel.Connection.Common.ProcessTask;
using DbConnection = System.Data.Common.DbConnection;
using StandardPanelSession = DL500.Panel.Connection.Common.StandardPanelSession;
using GlobalStampsData = DL500.Panel.Connection.Common.GlobalStampsData;

namespace DL500.Panel.Connection
{
    internal class PanelSessionSynchronizationReport : Common.DataTransferSession
    {
        private readonly BlockSynchronizer[] BlockSynchronizers;

        /// <summary>
        /// Written by the ReportCreating task and cleared by CheckoutReport, so it stays null until
        /// the task list has run.
        /// </summary>
        private IList<SynchronizeReport> synchronizationReport;

        internal PanelSessionSynchronizationReport(DbConnection session, PanelConnection panelConnection, IProgressIndicator progressIndicator) : base(session, panelConnection, progressIndicator) {
            // The synchronizers are prepared with DataTransferMode.None because this session only
            // collects data for the report and queues no transfer tasks.
            this.BlockSynchronizers = BlockSynchronizer.Prepare(Warn, session, panelConnection, Synchronization.DataTransferMode.None);
        }

        internal IList<SynchronizeReport> CheckoutReport() {
            // This swaps in null and returns the old value, so a second call returns null until
            // the report task runs again.
            return Interlocked.Exchange(ref this.synchronizationReport, null);
        }

        protected internal override ProcessTask[] PrepareTasks() {
            BlockSynchronizer[] localSynchronizers = this.BlockSynchronizers;
            // The capacity allows one task per synchronizer plus the global-stamps task and the
            // report task, e.g. 3 synchronizers give 5.
            List<ProcessTask> taskList = new List<ProcessTask>(localSynchronizers.Length + 1 + 1);
            GlobalStampsData globalStampsData = PrepareGlobalStampsTaskAndData(taskList);
            for (int i = 0; i < localSynchronizers.Length; i++) {
                taskList.Add(new Synchronization.BlockSynchronizer.CollectingSynctronizationData(localSynchronizers[i], globalStampsData));
            }
            // This task is queued last so every collecting task has finished before the reports
            // are read.
            taskList.Add(new ReportCreating(this));
            return taskList.ToArray();
        }

        private class ReportCreating : ProcessTask
        {
            private PanelSessionSynchronizationReport parent;

            internal ReportCreating(PanelSessionSynchronizationReport parent)
                : base(parent.BlockSynchronizers.Length, CultureResources.GetString("SYNCHRONIZATION_REPORT_CREATING")) {
                this.parent = parent;
            }

            internal override void Run() {
                IList<SynchronizeReport> report = new List<SynchronizeReport>(parent.BlockSynchronizers.Length);
                foreach (BlockSynchronizer synchronizer in parent.BlockSynchronizers)
                {
                    report.Add(synchronizer.Report());
                    MoveProgress(1);
                }
                parent.synchronizationReport = report;
            }
        }
    }
}
