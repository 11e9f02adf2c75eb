/*
 * Runs one panel's request and reply traffic over a frame link. Send picks a sequence number,
 * stores the reply callback in the pending table and writes a 'Q' frame. Received matches 'R' and
 * 'F' frames back to that table, and decodes 'E' frames into messages for the dispatcher. Link,
 * key, timer and pending state sit under one lock, and callbacks run outside it. Each successful
 * write or received frame restarts a one-shot ping timer. A failed write, a link error or an
 * unanswered ping goes through Shut, which fails every pending request and reports the panel
 * offline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Ace.Utilities;

namespace Ace.Ats
{
    /// <summary>
    /// The panel's side of a link: writes requests with its own sequence numbers (so several
    /// panels can share one channel), matches the replies, encrypts with the current key, hands
    /// events to the dispatcher, pings when idle and closes itself when the link dies.
    /// </summary>
    internal sealed class InternalAdvancedPanel
    {
        /// <summary>
        /// Shared by every instance; Random is not thread-safe, so the constructor draws from it
        /// under a lock.
        /// </summary>
        private static readonly Random seeds = new Random();
        /// <summary>
        /// The ping request is encoded once, and the same bytes are reused for every ping of every
        /// panel.
        /// </summary>
        private static readonly byte[] pingPacket = RpcUtilities.GetSendPackets(Protocols.GetAts5MessageFactory().CreateMessage("is.Alive"));

        private readonly EventDispatcher dispatcher;
        private readonly object sync = new object();
        /// <summary>
        /// Maps a sequence number to the callback awaiting its reply. It holds entries only while a
        /// link is current: Send adds under the same lock that sees a link, and Shut clears the
        /// table when the link goes.
        /// </summary>
        private readonly Dictionary<int, Action<Frame, Exception>> pending = new Dictionary<int, Action<Frame, Exception>>();
        private FrameLink link;
        /// <summary>
        /// When set, Shut disposes the channel along with the link.
        /// </summary>
        private bool owned;
        private Timer pingTimer;
        /// <summary>
        /// Is 1 while a ping is in flight, switched with Interlocked so that a timer tick never
        /// starts a second ping.
        /// </summary>
        private int pinging;
        private int sequence;
        private byte[] key;
        private PingSettings pingSettings = PingSettings.Disabled;

        internal InternalAdvancedPanel(EventDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            // Starting at a random number in 1..0x3FFFFFFF makes panels on one channel unlikely to
            // hand out the same numbers.
            lock (seeds)
                sequence = seeds.Next(1, 0x40000000);
        }

        internal long? SerialNumber { get; set; }

        internal IMessageFactory EventMessageFactory { get; set; }

        internal PingSettings PingSettings
        {
            get { return pingSettings; }
            set
            {
                pingSettings = value;
                // Reschedules the running timer at once, so a new period takes effect without
                // waiting out the old one.
                Touch(link);
            }
        }

        internal ICommunicationChannel Channel
        {
            get
            {
                // Reads the field once, so a concurrent Shut cannot null it between the check and
                // the use.
                FrameLink current = link;
                return current == null ? null : current.Channel;
            }
        }

        internal void Open(ICommunicationChannel channel, bool owe)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");
            // The previous link is shut with dead false: its pending requests fail, but the
            // dispatcher is not told the panel went offline.
            Close();
            // Set to null first so the lambdas can capture the variable; they only run after it is
            // assigned. Passing the link lets Received and Shut ignore a link that has since been
            // replaced.
            FrameLink opened = null;
            opened = new FrameLink(channel, frame => Received(opened, frame), error => Shut(opened, error, true));
            lock (sync)
            {
                // A key set while no link was open applies to the new link from its first frame.
                opened.Key = key;
                link = opened;
                owned = owe;
                // Created stopped, with an infinite due time; Touch after Attach arms it once the
                // link is live.
                pingTimer = new Timer(Ping, opened, Timeout.Infinite, Timeout.Infinite);
            }
            opened.Attach();
            Touch(opened);
        }

        internal void Close()
        {
            Shut(link, new IOException(Resources.TheConnectionIsClosed), false);
        }

        internal void SetEncryptionKey(byte[] value)
        {
            WireCodec.CheckKey(value);
            lock (sync)
            {
                // The array is cloned, so later changes by the caller don't alter the key in use.
                // A null value switches the link back to clear text.
                key = value == null ? null : (byte[])value.Clone();
                if (link != null)
                    link.Key = key;
            }
        }

        internal bool IsEncrypted()
        {
            // Shut resets the key to null, so after a link is shut this is false until a key is
            // set again.
            return key != null;
        }

        internal int Send(string target, byte[] packet, Action<Frame, Exception> reply)
        {
            FrameLink current;
            int number;
            lock (sync)
            {
                current = link;
                if (current == null)
                    throw new IOException(Resources.TheConnectionIsClosed);
                // Advances with a wrap from int.MaxValue to 1, skipping numbers still awaiting a
                // reply. For example, at int.MaxValue with 1 still pending, the next number is 2;
                // it is never 0 or negative.
                do
                    sequence = sequence == int.MaxValue ? 1 : sequence + 1;
                while (pending.ContainsKey(sequence));
                number = sequence;
                pending.Add(number, reply);
            }
            // Written outside the lock. If the write fails, Shut hands the error to the reply
            // callback, and the number is still returned.
            Write(current, number, target, packet);
            return number;
        }

        internal void Resend(int number, string target, byte[] packet)
        {
            FrameLink current;
            lock (sync)
            {
                // A number no longer pending was answered, cancelled or failed by Shut, so nothing
                // is written. While it is pending, a link is current, so current cannot be null
                // here.
                if (!pending.ContainsKey(number))
                    return;
                current = link;
            }
            Write(current, number, target, packet);
        }

        internal void Cancel(int number)
        {
            // Once the entry is removed, Received drops a late reply with this number.
            lock (sync)
                pending.Remove(number);
        }

        private void Write(FrameLink current, int number, string target, byte[] packet)
        {
            Frame frame = new Frame('Q', number, target, Encoding.UTF8.GetString(packet));
            // The frame is marked for encryption if the link has a key at the moment of writing.
            frame.Encrypted = current.Key != null;
            try
            {
                current.Write(frame);
            }
            catch (Exception exception)
            {
                // A link that cannot be written is dead; its requests fail with the error.
                Shut(current, exception, true);
                return;
            }
            // Only a successful write postpones the next ping.
            Touch(current);
        }

        private void Received(FrameLink current, Frame frame)
        {
            // Frames from a replaced or shut link are dropped unread and do not restart the ping
            // timer.
            if (current != link)
                return;
            Touch(current);
            if (frame.Kind == 'R' || frame.Kind == 'F')
            {
                Action<Frame, Exception> reply;
                lock (sync)
                {
                    // Replies to another panel on the same channel are not ours.
                    if (!pending.TryGetValue(frame.Sequence, out reply))
                        return;
                    pending.Remove(frame.Sequence);
                }
                // Called outside the lock, so the callback may send or cancel on this panel. A
                // fault 'F' frame is passed on as a frame, not as an exception.
                reply(frame, null);
            }
            else if (frame.Kind == 'E')
            {
                IMessageFactory factory = EventMessageFactory;
                // With no factory, events cannot be decoded and are dropped; frame kinds other
                // than R, F and E are ignored too.
                if (factory == null)
                    return;
                IMessage message;
                try
                {
                    // A malformed token throws FormatException; a bad id or name, or a negative
                    // index, throws ArgumentException. Either way the event is discarded and the
                    // link stays open.
                    message = WireCodec.DecodeMessage(factory, frame.Body);
                }
                catch (FormatException)
                {
                    return;
                }
                catch (ArgumentException)
                {
                    return;
                }
                dispatcher.Event(message);
            }
        }

        /// <summary>
        /// Closes the link if it is still the current one: the pending requests fail, an owned
        /// channel is disposed and, for a dead link, the listeners are told the panel is offline.
        /// </summary>
        private void Shut(FrameLink current, Exception error, bool dead)
        {
            List<Action<Frame, Exception>> failed;
            IDisposable channel;
            lock (sync)
            {
                // The check under the lock makes Shut run once per link. Of several callers for
                // the same link (a write failure, the link's error callback, a missed ping,
                // Close), only the first does the work.
                if (current == null || current != link)
                    return;
                link = null;
                // The key was this link's: the next link starts in clear.
                key = null;
                // Disposing the timer stops pings for this link; a tick already running sees in
                // Ping that the link changed.
                pingTimer.Dispose();
                pingTimer = null;
                // The callbacks are copied before the table is cleared, so they can run after the
                // lock is released.
                failed = new List<Action<Frame, Exception>>(pending.Values);
                pending.Clear();
                channel = owned ? current.Channel as IDisposable : null;
            }
            // Detach, the callbacks, channel disposal and the offline report all run outside the
            // lock, so handlers may call back into the panel.
            current.Detach();
            // Callbacks always get an IOException. Any other error is wrapped with its message;
            // for example, the TimeoutException from a missed ping becomes an IOException with
            // that inner exception.
            IOException failure = error as IOException ?? new IOException(error.Message, error);
            foreach (Action<Frame, Exception> reply in failed)
                reply(null, failure);
            if (channel != null)
                channel.Dispose();
            // Only a dead link reports offline; Close passes false.
            if (dead)
                dispatcher.ConnectionState(false);
        }

        // Every frame sent or received puts the next ping one period later.
        private void Touch(FrameLink current)
        {
            lock (sync)
            {
                if (current == null || current != link)
                    return;
                PingSettings settings = pingSettings;
                // One-shot: the due time is the period with no repeat, so the timer fires once per
                // idle period and each Touch pushes it back. A disabled setting parks the timer at
                // Infinite.
                pingTimer.Change(settings.IsDisabled ? Timeout.Infinite : settings.Period, Timeout.Infinite);
            }
        }

        private void Ping(object state)
        {
            PingSettings settings = pingSettings;
            // The state is the link the timer was created for, so a tick left over from an earlier
            // link is ignored.
            if (settings.IsDisabled || state != link || Interlocked.Exchange(ref pinging, 1) != 0)
                return;
            // Sent to target "0" with the settings' timeout and retries. The link travels as the
            // async state, so Pinged shuts the link that was pinged.
            new AsyncSend<PacketSenderAdvanced>(new PacketSenderAdvanced(this), pingPacket, settings.Timeout, settings.Retries, Pinged, state).Start();
        }

        private void Pinged(IAsyncResult asyncResult)
        {
            AsyncSend<PacketSenderAdvanced> ping = (AsyncSend<PacketSenderAdvanced>)asyncResult;
            Exception exception = ping.End();
            // The flag is cleared before any Shut, so a later timer can ping again.
            Interlocked.Exchange(ref pinging, 0);
            // Any reply, a fault too, shows the panel is there; a failed link is already shut.
            if (exception == null && ping.Result == null)
                Shut((FrameLink)ping.AsyncState, new TimeoutException(Resources.NoResponse), true);
        }
    }
}
