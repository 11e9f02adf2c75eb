/*
 * Base for one step of a session. A task declares a fixed progress total and a display name, does
 * its work in Run, and reports completed units through OnProgress by calling MoveProgress.
 */
namespace DL500.Panel.Connection.Common
{
    internal abstract class ProcessTask
    {
        private readonly int total;
        private readonly string name;
        private int current;

        internal abstract void Run();

        internal ProcessTask(int total, string name)
        {
            this.total = total;
            this.name = name;
        }

        internal event ProgressEventHandler OnProgress;

        internal int TotalProgress
        {
            get { return total; }
        }

        internal string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The event receives only the increment just added, not the running sum, so listeners keep
        /// their own totals.
        /// </summary>
        internal void MoveProgress(int count)
        {
            current += count;
            ProgressEventHandler onProgress = OnProgress;
            if(null != onProgress)
                onProgress(this, new ProgressEventArgs(count));
        }

        protected internal virtual void Reset()
        {
            current = 0;
        }
    }
}
