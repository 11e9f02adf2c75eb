/*
 * Base class for sessions that move synchronization data. The constructor loads the connection's
 * synchronization program once and keeps its Global request. Subclasses call
 * PrepareGlobalStampsTaskAndData while building their task list, so the global-stamps task comes
 * before the tasks that receive the returned data.
 */
using System.Collections.Generic;
using DL500.Api;
using DL500.Panel.Connection.Synchronization.Program;
using DbConnection = System.Data.Common.DbConnection;

namespace DL500.Panel.Connection.Common
{
    internal abstract class DataTransferSession : StandardPanelSession
    {
        private readonly string globalStampRequest;

        internal DataTransferSession(DbConnection connection, PanelConnection panelConnection, IProgressIndicator progressIndicator) : base(connection, panelConnection, progressIndicator) {
            SyncProgram program = SyncProgram.LoadProgram(panelConnection.SynchronizationProgram);
            globalStampRequest = program.Global;
        }

        protected internal override void Login() {
            this.Panel.Login(UserAction.Programming, "SYNCHRONIZATION_NO_ACCESS");
        }

        protected internal GlobalStampsData PrepareGlobalStampsTaskAndData(ICollection<ProcessTask> taskList) {
            // If the request is null or empty, no task is added and null is returned; callers then
            // pass null on to their collecting tasks.
            if (string.IsNullOrEmpty(globalStampRequest)) {
                return null;
            } else {
                GlobalStampsData data = new GlobalStampsData();
                taskList.Add(new Synchronization.GlobalStamps(this.Panel, globalStampRequest, data));
                return data;
            }
        }
    }
}
