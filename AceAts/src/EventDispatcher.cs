/*
 * Queues a panel's events and link-state changes and drains them on at most one pool work item at
 * a time, so listeners get them one by one in posting order. Post and Drain share the queue lock
 * and the running flag. Each delivery copies the listener list first, so changes to the list count
 * only from the next item.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ace.Ats;

namespace Ace.Utilities
{
    /// <summary>
    /// Hands the events and the losses of link of a panel to its listeners, one at a time and in
    /// the order they happened, on a pool thread (never on the channel's reading thread).
    /// </summary>
    internal sealed class EventDispatcher
    {
        private readonly ISender owner;
        private readonly List<IListener> listeners = new List<IListener>();
        private readonly Queue<object> queue = new Queue<object>();
        /// <summary>
        /// True from the moment a drain is queued until that drain finds the queue empty; read and
        /// written only under the queue lock.
        /// </summary>
        private bool running;

        private EventDispatcher(ISender owner)
        {
            this.owner = owner;
        }

        internal static EventDispatcher Create(AtsAdvancedPanel owner)
        {
            return new EventDispatcher(owner);
        }

        internal void AddListener(IListener listener)
        {
            if (listener == null)
                throw new ArgumentNullException("listener");
            lock (listeners)
                listeners.Add(listener);
        }

        internal void RemoveListener(IListener listener)
        {
            lock (listeners)
                listeners.Remove(listener);
        }

        internal void Event(IMessage message)
        {
            Post(message);
        }

        internal void ConnectionState(bool online)
        {
            Post(online);
        }

        private void Post(object item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
                // A drain that is running will reach this item. Queuing a second drain would let
                // two threads deliver at once and lose the order.
                if (running)
                    return;
                running = true;
            }
            ThreadPool.QueueUserWorkItem(Drain);
        }

        private void Drain(object state)
        {
            while (true)
            {
                object item;
                lock (queue)
                {
                    // Emptiness is checked and running is cleared in one locked step. A Post that
                    // comes just after sees running false and queues a new drain, so no item is
                    // left in the queue.
                    if (queue.Count == 0)
                    {
                        running = false;
                        return;
                    }
                    item = queue.Dequeue();
                }
                Deliver(item);
            }
        }

        private void Deliver(object item)
        {
            IListener[] current;
            lock (listeners)
                current = listeners.ToArray();
            IMessage message = item as IMessage;
            foreach (IListener listener in current)
            {
                try
                {
                    if (message != null)
                    {
                        IEventListener eventListener = listener as IEventListener;
                        // An event listener that returns true ends delivery of that message to the
                        // rest. Link-state changes are never cut short this way.
                        if (eventListener != null && eventListener.Received(owner, message))
                            break;
                    }
                    else
                    {
                        IConnectionStateListener stateListener = listener as IConnectionStateListener;
                        if (stateListener != null)
                            stateListener.ConnectionState(owner, (bool)item);
                    }
                }
                catch (Exception)
                {
                    // A failing listener does not keep the others from their events.
                }
            }
        }
    }
}
