using System;
using System.IO;
using System.Text;
using System.Threading;
using Ace.Ats;

namespace Ace.Utilities
{
    /// <summary>
    /// An operation that ends once; its callback runs on a pool thread.
    /// </summary>
    internal abstract class AsyncResult : IAsyncResult
    {
        private readonly AsyncCallback callback;
        private readonly object state;
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private int completed;
        private Exception exception;

        protected AsyncResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            this.state = state;
        }

        public object AsyncState
        {
            get { return state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return done; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return completed != 0; }
        }

        /// <summary>
        /// Waits for the end and gives the failure, or null.
        /// </summary>
        public Exception End()
        {
            done.WaitOne();
            return exception;
        }

        /// <summary>
        /// Ends the operation; false when it had already ended.
        /// </summary>
        protected bool Complete(Exception failure)
        {
            if (Interlocked.Exchange(ref completed, 1) != 0)
                return false;
            exception = failure;
            done.Set();
            if (callback != null)
                ThreadPool.QueueUserWorkItem(x => callback(this));
            return true;
        }
    }

    /// <summary>
    /// Sends one request packet, sends it again under the same sequence number after each
    /// time-out while retries are left, and ends with the reply line (<see cref="Result"/>), with
    /// no result (time-out) or with the failure of the link.
    /// </summary>
    internal sealed class AsyncSend<T> : AsyncResult where T : IPacketsSender
    {
        private readonly T sender;
        private readonly byte[] packet;
        private readonly int timeout;
        private readonly object sync = new object();
        private int retries;
        private int sequence;
        private Timer timer;
        private byte[] result;

        public AsyncSend(T sender, byte[] packet, int timeout, int retries, AsyncCallback callback, object state)
            : base(callback, state)
        {
            this.sender = sender;
            this.packet = packet;
            this.timeout = timeout;
            this.retries = retries;
        }

        /// <summary>
        /// Gets or sets the factory the reply is read with.
        /// </summary>
        public IMessageFactory Factory { get; set; }

        /// <summary>
        /// Gets the reply line, or null when none came.
        /// </summary>
        public byte[] Result
        {
            get { return result; }
        }

        public void Start()
        {
            try
            {
                sequence = sender.Send(packet, Replied);
            }
            catch (IOException exception)
            {
                Complete(exception);
                return;
            }
            lock (sync)
            {
                if (!IsCompleted)
                    timer = new Timer(TimedOut, null, timeout, Timeout.Infinite);
            }
        }

        private void Replied(Frame frame, Exception failure)
        {
            if (frame != null)
                result = Encoding.UTF8.GetBytes(frame.ToString());
            if (Complete(failure))
                StopTimer();
        }

        private void TimedOut(object state)
        {
            if (IsCompleted)
                return;
            if (retries-- > 0)
            {
                sender.Resend(sequence, packet);
                lock (sync)
                {
                    if (!IsCompleted)
                        timer.Change(timeout, Timeout.Infinite);
                }
                return;
            }
            sender.Cancel(sequence);
            if (Complete(null))
                StopTimer();
        }

        private void StopTimer()
        {
            lock (sync)
            {
                if (timer != null)
                    timer.Dispose();
            }
        }
    }
}
