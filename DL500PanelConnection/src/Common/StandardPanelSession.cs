/*
 * Runs a fixed sequence of process tasks over one database connection as a panel session. Setup
 * asks the subclass for its tasks, Run executes them in order while turning their progress events
 * into overall percentage updates, and Cleanup releases the list. Panel event messages are not
 * handled.
 */
using System;
using System.Data.Common;
using System.Globalization;
using Ace;
using DL500.Config;

namespace DL500.Panel.Connection.Common
{
    internal abstract class StandardPanelSession : PanelSession
    {
        private readonly DbConnection connection;

        internal StandardPanelSession(DbConnection connection, PanelConnection panelConnection, DL500.Api.IProgressIndicator progressIndicator)
            : base(panelConnection, progressIndicator)
        {
            this.connection = connection;

        }

        internal DbConnection Connection
        {
            get { return connection; }
        }

        protected internal override void Setup()
        {
            tasks = PrepareTasks();
        }

        protected internal override void Cleanup()
        {
            tasks = null;
        }

        protected internal override bool Received(IMessage eventMessage)
        {
            return false;
        }

        private ProcessTask[] tasks;

        protected internal abstract ProcessTask[] PrepareTasks();

        protected internal override void Run()
        {
            // The grand total is summed over every task before any of them runs, so each
            // percentage is relative to the whole sequence. The handler below captures both
            // locals.
            int total = 0, current = 0;
            ProgressEventHandler progress = delegate(Object sender, ProgressEventArgs args)
            {
                current += args.Step;
                ProgressIndicator.Progress(Utilities.CalculateProgress(current, total), null);
            };
            foreach (ProcessTask task in tasks)
            {
                total += task.TotalProgress;
                task.OnProgress += progress;
            }
            for (int index = 0; index < tasks.Length; index++)
            {
                // Stage numbers are one-based: the second of three tasks is titled as stage 2 of
                // 3, shown above the task name.
                string title = CultureResources.Format("STAGE_X_OF_MAX", index + 1, tasks.Length);
                ProcessTask task = tasks[index];
                ProgressIndicator.Progress(
                    Utilities.CalculateProgress(current, total),
                    String.Format(CultureInfo.InvariantCulture, "{0}\n\n{1}", title, task.Name)
                );
                task.Run();
            }
        }
    }
}
