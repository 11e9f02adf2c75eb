using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ace.Utilities
{
    /// <summary>
    /// Reads and writes frames on a channel: cuts the received bytes into lines, decrypts 'X'
    /// frames with <see cref="Key"/> (frames it cannot read are skipped, as they may belong to
    /// another user of the channel) and encrypts the frames marked <see cref="Frame.Encrypted"/>.
    /// Used by the panel and by the panel stand-in alike.
    /// </summary>
    public sealed class FrameLink : ICommunicationChannelListener
    {
        private readonly ICommunicationChannel channel;
        private readonly Action<Frame> received;
        private readonly Action<Exception> failed;
        private readonly MemoryStream line = new MemoryStream();
        private byte[] key;

        /// <param name="channel">The channel.</param>
        /// <param name="received">Called with each frame, on the channel's reading thread.</param>
        /// <param name="failed">Called when the channel fails or closes.</param>
        public FrameLink(ICommunicationChannel channel, Action<Frame> received, Action<Exception> failed)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");
            this.channel = channel;
            this.received = received;
            this.failed = failed;
        }

        public ICommunicationChannel Channel
        {
            get { return channel; }
        }

        /// <summary>
        /// Gets or sets the AES key (16, 24 or 32 bytes; null: none).
        /// </summary>
        public byte[] Key
        {
            get { return key; }
            set
            {
                WireCodec.CheckKey(value);
                key = value == null ? null : (byte[])value.Clone();
            }
        }

        /// <summary>
        /// Starts getting the channel's data.
        /// </summary>
        public void Attach()
        {
            channel.AddListener(this);
        }

        /// <summary>
        /// Stops getting the channel's data.
        /// </summary>
        public void Detach()
        {
            channel.RemoveListener(this);
        }

        /// <summary>
        /// Writes a frame as one line, inside an 'X' frame with the same SEQ and TARGET when it
        /// is marked encrypted.
        /// </summary>
        public void Write(Frame frame)
        {
            string text = frame.ToString();
            if (frame.Encrypted)
            {
                byte[] current = key;
                if (current == null)
                    throw new InvalidOperationException(Resources.NoEncryptionKey);
                text = new Frame('X', frame.Sequence, frame.Target, WireCodec.Encrypt(text, current)).ToString();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\n");
            channel.Write(bytes, 0, bytes.Length);
        }

        void ICommunicationChannelListener.OnData(object sender, CommunicationChannelDataReceivedEventArgs e)
        {
            for (int i = e.Offset; i < e.Offset + e.Count; i++)
            {
                if (e.Buffer[i] != '\n')
                {
                    line.WriteByte(e.Buffer[i]);
                    continue;
                }
                string text = Encoding.UTF8.GetString(line.GetBuffer(), 0, (int)line.Length).TrimEnd('\r');
                line.SetLength(0);
                Frame frame = Read(text);
                if (frame != null)
                    received(frame);
            }
        }

        void ICommunicationChannelListener.OnError(object sender, UnhandledExceptionEventArgs e)
        {
            failed(e.ExceptionObject as Exception ?? new IOException(Resources.TheConnectionIsClosed));
        }

        private Frame Read(string text)
        {
            try
            {
                Frame frame = Frame.Parse(text);
                if (frame.Kind != 'X')
                    return frame;
                byte[] current = key;
                if (current == null)
                    return null;
                Frame inner = Frame.Parse(WireCodec.Decrypt(frame.Body, current));
                inner.Encrypted = true;
                return inner.Kind == 'X' ? null : inner;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
