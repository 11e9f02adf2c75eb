/*
 * Keeps the listeners in an array that is replaced on each add or remove and never changed in
 * place. Derived channels push received bytes and failures to every listener, in the order the
 * listeners were added, and supply Write and the disposal work.
 */
using System;

namespace Ace.Communication
{
    /// <summary>
    /// Base of the channels: keeps the listeners and hands data and errors to each of them.
    /// </summary>
    public abstract class AbstractCommunicationChannel : ICommunicationChannel, IDisposable
    {
        private readonly object sync = new object();
        /// <summary>
        /// Starts empty rather than null, so a delivery with no listeners does nothing. A listener
        /// added twice gets each call twice.
        /// </summary>
        private ICommunicationChannelListener[] listeners = new ICommunicationChannelListener[0];

        public virtual void AddListener(ICommunicationChannelListener listener)
        {
            if (listener == null)
                throw new ArgumentNullException("listener");
            lock (sync)
            {
                ICommunicationChannelListener[] next = new ICommunicationChannelListener[listeners.Length + 1];
                listeners.CopyTo(next, 0);
                next[listeners.Length] = listener;
                listeners = next;
            }
        }

        public virtual void RemoveListener(ICommunicationChannelListener listener)
        {
            // Removes every entry equal to the listener, duplicates included. A listener that is
            // not present leaves a new array with the same entries.
            lock (sync)
                listeners = Array.FindAll(listeners, item => item != listener);
        }

        public abstract void Write(byte[] buffer, int offset, int count);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hands received data to every listener.
        /// </summary>
        protected void DataReceived(byte[] buffer, int offset, int count)
        {
            CommunicationChannelDataReceivedEventArgs args = new CommunicationChannelDataReceivedEventArgs(buffer, offset, count);
            // Walks the array read when the loop starts, so a listener added or removed during a
            // call counts only from the next delivery. An exception from a listener ends the loop
            // and goes to the caller.
            foreach (ICommunicationChannelListener listener in listeners)
                listener.OnData(this, args);
        }

        /// <summary>
        /// Hands a failure of the channel to every listener.
        /// </summary>
        protected void ForwardException(Exception exception)
        {
            UnhandledExceptionEventArgs args = new UnhandledExceptionEventArgs(exception, false);
            foreach (ICommunicationChannelListener listener in listeners)
                listener.OnError(this, args);
        }

        protected virtual void Dispose(bool explicitDispose)
        {
        }
    }
}
