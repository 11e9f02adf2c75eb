using System;
using System.Collections.Generic;
using System.Text;
using Ace.Utilities;

namespace Ace.Ats
{
    /// <summary>
    /// ATS Advanced Control Panel <see cref="ISender"/> based class.
    /// </summary>
    public class AtsAdvancedPanel : ISender, IDisposable, INotifier, IAtsLanFinder
    {
        private readonly EventDispatcher eventDispatcher = null;
        private InternalAdvancedPanel panel = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="AtsAdvancedPanel"/> class.
        /// </summary>
        public AtsAdvancedPanel()
        {
            // The dispatcher is created first because the internal panel is constructed with it.
            eventDispatcher = EventDispatcher.Create(this);
            panel = new InternalAdvancedPanel(eventDispatcher);
        }

        /// <summary>
        /// Destructs instance of the <see cref="AtsAdvancedPanel"/> class.
        /// </summary>
        ~AtsAdvancedPanel()
        {
            // Only explicit disposal closes the panel; the finalizer leaves the managed panel
            // alone.
            Dispose(false);
        }

        /// <summary>
        /// Gets or sets new serial number of ACP.
        /// </summary>
        public long? SerialNumber
        {
            get
            {
                // The field is copied locally so a concurrent Dispose that nulls it between the
                // check and the use gives ObjectDisposedException rather than a null dereference.
                InternalAdvancedPanel p = panel;
                if (p == null)
                    throw new ObjectDisposedException("panel");
                return p.SerialNumber;
            }
            set
            {
                InternalAdvancedPanel p = panel;
                if (p == null)
                    throw new ObjectDisposedException("panel");
                // Allows 0 through 0xFFFFFFFFFFFF, which is 48 bits. A null value passes because
                // lifted comparisons with null are false.
                if (value < 0 || value > 0xFFFFFFFFFFFF)
                    throw new ArgumentOutOfRangeException("value", value, Resources.TheValueIsOutOfRange);
                p.SerialNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets <see cref="IMessageFactory"/> that is used to create event messages.
        /// </summary>
        public IMessageFactory EventMessageFactory
        {
            get
            {
                InternalAdvancedPanel p = panel;
                if (p == null)
                    throw new ObjectDisposedException("panel");
                return p.EventMessageFactory;
            }
            set
            {
                InternalAdvancedPanel p = panel;
                if (p == null)
                    throw new ObjectDisposedException("panel");
                // Null is accepted; a non-null factory must have a protocol that IsProtocolValid
                // accepts.
                if (value != null && RpcUtilities.IsProtocolValid(value.Driver.ProtocolType) == false)
                    throw new ArgumentException(Resources.TheValueIsNotSupported, "value");
                p.EventMessageFactory = value;
            }
        }

        /// <summary>
        /// Gets or sets ping setting object.
        /// </summary>
        public PingSettings PingSettings
        {
            get
            {
                if (panel == null)
                    throw new ObjectDisposedException("panel");
                return panel.PingSettings;
            }
            set
            {
                if (panel == null)
                    throw new ObjectDisposedException("panel");
                // Any disabled setting is replaced by the shared Disabled instance.
                panel.PingSettings = value.IsDisabled ? Ace.PingSettings.Disabled : value;
            }
        }

        /// <summary>
        /// Gets the currently opened channel.
        /// </summary>
        public ICommunicationChannel Channel
        {
            get
            {
                InternalAdvancedPanel p = panel;
                if (p == null)
                    throw new ObjectDisposedException("panel");
                return p.Channel;
            }
        }

        #region Public Static Helper Methods

        /// <summary>
        /// Splits the message into packets to transfer.
        /// </summary>
        /// <param name="message">The source message to split.</param>
        /// <returns>An array of packets transferred as separate messages.</returns>
        public static IMessage[] Split(IMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            List<IMessage> messages = new List<IMessage>();
            RpcUtilities.Split(message.Factory, message.GetPacket(RpcUtilities.IsProtocolValid), messages);
            return messages.ToArray();
        }

        /// <summary>
        /// Creates <see cref="IMessageBuilder"/> instance from a message template.
        /// </summary>
        /// <param name="factory"><see cref="IMessageFactory"/> source.</param>
        /// <param name="template">The template of the message to create.</param>
        /// <returns>Created <see cref="IMessageBuilder"/> instance.</returns>
        public static IMessageBuilder CreateMessageBuilder(IMessageFactory factory, string template)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            IMessage source = factory.CreateMessage(template);
            return new AtsAdvancedMessageBuilder(factory, source.GetPacket(RpcUtilities.IsProtocolValid));
        }

        /// <summary>
        /// Makes encryption key for provided passwords.
        /// </summary>
        /// <param name="password">Passwords to build key.</param>
        /// <returns>The bytes of encryption key.</returns>
        public static byte[] MakeEncryptionKey(params string[] password)
        {
            // Each password yields 8 key bytes, so two passwords give a 16-byte key and an empty
            // argument list gives an empty key.
            Byte[] key = new byte[password.Length * 8];
            Byte[] passwordByteBuffer = new Byte[12];
            // The exception fallbacks make a non-ASCII character throw instead of being replaced
            // silently.
            Encoding encoding = System.Text.Encoding.GetEncoding(Encoding.ASCII.EncodingName,
                EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);

            for (int p = 0; p < password.Length; p++)
            {
                // Clearing on every pass zero-pads passwords shorter than 12 characters and keeps
                // bytes from an earlier, longer password out of this one.
                Array.Clear(passwordByteBuffer, 0, passwordByteBuffer.Length);
                string onePassword = password[p];
                // A password longer than 12 characters does not fit the buffer, so GetBytes
                // throws.
                encoding.GetBytes(onePassword, 0, onePassword.Length, passwordByteBuffer, 0);
                int afterMixIndex = p * 8;

                // The 12 bytes (96 bits) are read as eight 12-bit groups, and each group is
                // compacted into one key byte.
                key[afterMixIndex + 00] = MixAndCompact12Bits((passwordByteBuffer[00] << 4) | (passwordByteBuffer[01] >> 4));
                key[afterMixIndex + 01] = MixAndCompact12Bits(((passwordByteBuffer[01] & 0x0F) << 8) | (passwordByteBuffer[02]));
                key[afterMixIndex + 02] = MixAndCompact12Bits((passwordByteBuffer[03] << 4) | (passwordByteBuffer[04] >> 4));
                key[afterMixIndex + 03] = MixAndCompact12Bits(((passwordByteBuffer[04] & 0x0F) << 8) | (passwordByteBuffer[05]));
                key[afterMixIndex + 04] = MixAndCompact12Bits((passwordByteBuffer[06] << 4) | (passwordByteBuffer[07] >> 4));
                key[afterMixIndex + 05] = MixAndCompact12Bits(((passwordByteBuffer[07] & 0x0F) << 8) | (passwordByteBuffer[08]));
                key[afterMixIndex + 06] = MixAndCompact12Bits((passwordByteBuffer[09] << 4) | (passwordByteBuffer[10] >> 4));
                key[afterMixIndex + 07] = MixAndCompact12Bits(((passwordByteBuffer[10] & 0x0F) << 8) | (passwordByteBuffer[11]));
            }

            return key;
        }

        /// <summary>
        /// Calculates stamp for a basic stamp selection block.
        /// </summary>
        /// <param name="level">The level of the block to calculate stamp for.</param>
        /// <param name="block">The index of the block in the level (first is 1).</param>
        /// <param name="basicStamps">The complete array of stamps for all basic blocks.</param>
        /// <returns>Stamp CRC.</returns>
        public static int CalculateSynchronizationStamp(int level, int block, params int[] basicStamps)
        {
            if (basicStamps == null)
                throw new ArgumentNullException("basicStamps");
            if (basicStamps.Length == 0)
                throw new ArgumentException(Resources.EmptyArrayOfBasicStamps, "basicStamps");

            // maxLevel is the number of base-16 digits of Length - 1. For example 1 stamp allows
            // level 0 only, 16 stamps allow level 1 and 17 stamps allow level 2.
            int length = basicStamps.Length - 1;
            int maxLevel = 0;
            while (length > 0)
            {
                maxLevel++;
                length /= 16;
            }

            if (level < 0 || level > maxLevel)
                throw new ArgumentException(Resources.LevelIsOutOfRange, "level");

            // The block count at a level is Length divided by 16 once per level, rounding up each
            // time. For example 40 stamps give 3 blocks at level 1.
            length = basicStamps.Length;
            for (int current = level; current-- > 0; )
            {
                length += 0x0F;
                length /= 0x010;
            }

            if (block < 1 || block > length)
                throw new ArgumentException(Resources.BlockIndexIsOutOfRange, "block");

            CrcCalc calc = new CrcCalc(0xA001);

            // A block at this level covers 16^level basic stamps. Level 1, block 3 starts at
            // offset 32, and with 40 stamps the last block holds only 8.
            length = 1 << (level * 4);
            int offset = length * (block - 1);

            int result = calc.Init;
            ushort stamp16 = 0;

            // Stopping at the end of the array lets the last block be partial.
            while (length-- > 0 && offset < basicStamps.Length)
            {
                int stamp = basicStamps[offset];
                // The low 16 bits of each stamp are byte-swapped, reverted and fed into the CRC
                // low byte first.
                ushort stamp1 = (ushort)calc.Revert(Swap((ushort)stamp));
                result = calc.Update(result, (byte)(stamp1 & 0xFF));
                result = calc.Update(result, (byte)((stamp1 >> 8) & 0xFF));
                // The high 16 bits are byte-swapped and summed; the ushort wraps modulo 65536.
                stamp16 += Swap((ushort)(stamp >> 16));
                offset++;
            }

            // The high half holds the swapped sum and the low half the swapped CRC. The result is
            // negative when the top bit of the swapped sum is set.
            return ((Swap(stamp16) << 16) | Swap((ushort)result));
        }

        #endregion Public Static Helper Methods

        #region Public Methods Using Internal Panel

        /// <summary>
        /// Opens a communication channel.
        /// </summary>
        /// <param name="channel">A channel to open with.</param>
        /// <param name="owe">Indicates whether ownership of a channel is passed.</param>
        public void Open(ICommunicationChannel channel, bool owe)
        {
            InternalAdvancedPanel p = panel;
            if (p == null)
                throw new ObjectDisposedException("panel");
            p.Open(channel, owe);
        }

        /// <summary>
        /// Closes a communication channel.
        /// </summary>
        public void Close()
        {
            InternalAdvancedPanel p = panel;
            if (p == null)
                throw new ObjectDisposedException("panel");
            p.Close();
        }

        /// <summary>
        /// Sets the encryption key for communication.
        /// </summary>
        /// <param name="key">The encryption key.</param>
        public void SetEncryptionKey(byte[] key)
        {
            InternalAdvancedPanel p = panel;
            if (p == null)
                throw new ObjectDisposedException("panel");
            p.SetEncryptionKey(key);
        }

        /// <summary>
        /// Determines whether encryption is performed or not.
        /// </summary>
        /// <returns>true if encryption is used; false otherwise.</returns>
        public bool IsEncrypted()
        {
            if (panel == null)
                throw new ObjectDisposedException("panel");
            return panel.IsEncrypted();
        }

        #endregion Public Methods Using Internal Panel

        #region Implementation of IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Implementation of IDisposable

        #region Implementation of INotifier

        /// <summary>
        /// Adds a listener.
        /// </summary>
        /// <param name="listener">The listener to add.</param>
        public void AddListener(IListener listener)
        {
            // A null panel is the disposed marker even though the work is done by the dispatcher.
            if (panel == null)
                throw new ObjectDisposedException("panel");
            eventDispatcher.AddListener(listener);
        }

        /// <summary>
        /// Removes a listener.
        /// </summary>
        /// <param name="listener">The listener to remove.</param>
        public void RemoveListener(IListener listener)
        {
            if (panel == null)
                throw new ObjectDisposedException("panel");
            eventDispatcher.RemoveListener(listener);
        }

        #endregion Implementation of INotifier

        #region Implementation of IAtsLanFinder

        IPacketsSender IAtsLanFinder.GetAtsLanSend(AtsLanDeviceType type, int address)
        {
            InternalAdvancedPanel p = panel;
            if (p == null)
                throw new ObjectDisposedException("AdvancedControlPanel");
            return new PacketSenderShell(p, type, address);
        }

        IPacketsSender IAtsLanFinder.GetAtsLanPost(AtsLanDeviceType type, int address)
        {
            // This class only supports the send path for ATS LAN devices.
            throw new NotSupportedException();
        }

        int IAtsLanFinder.GetProtocolType()
        {
            return 0x41545334;
        }

        #endregion Implementation of IAtsLanFinder

        #region Implementation of ISender

        /// <summary>
        /// Begins send operation.
        /// </summary>
        /// <param name="message"><see cref="IMessage"/> to be sent.</param>
        /// <param name="timeout">Send timeout in milliseconds.</param>
        /// <param name="retries">Send retries count.</param>
        /// <param name="callback">AsyncCallback delegate.</param>
        /// <param name="state">User-provided object.</param>
        /// <remarks>
        /// Even if callback delegate is not provided, EndSend should be performed.
        /// </remarks>
        /// <returns><see cref="IAsyncResult"/> with send status.</returns>
        public IAsyncResult BeginSend(IMessage message, int timeout, int retries, AsyncCallback callback, object state)
        {
            InternalAdvancedPanel p = panel;
            if (p == null)
                throw new ObjectDisposedException("panel");
            AsyncSend<PacketSenderAdvanced> asyncSend = new AsyncSend<PacketSenderAdvanced>(new PacketSenderAdvanced(p),
                RpcUtilities.GetSendPackets(message), timeout, retries, callback, state);
            // The factory is stored so EndSend decodes the reply with the same factory that built
            // the request.
            asyncSend.Factory = message.Factory;
            asyncSend.Start();
            return asyncSend;
        }

        /// <summary>
        /// Ends send operation.
        /// </summary>
        /// <param name="asyncResult"><see cref="IAsyncResult"/> created by BeginSend method.</param>
        /// <returns>Response <see cref="IMessage"/>.</returns>
        public IMessage EndSend(IAsyncResult asyncResult)
        {
            // Throws InvalidCastException for an IAsyncResult that BeginSend did not create.
            AsyncSend<PacketSenderAdvanced> asyncSend = (AsyncSend<PacketSenderAdvanced>)asyncResult;
            Exception exception = ((AsyncResult)asyncSend).End();
            // A failure in the asynchronous operation is rethrown on the thread that calls
            // EndSend.
            if (exception != null)
                throw exception;
            byte[] data = asyncSend.Result;
            // A null result means no reply arrived, and this is reported as a timeout.
            if (data == null)
                throw new TimeoutException(Resources.NoResponse);
            return RpcUtilities.AnalyseResult(asyncSend.Factory, data, true);
        }

        #endregion Implementation of ISender

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        /// <param name="explicitDispose">Performs resource cleanup.</param>
        protected virtual void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
            {
                InternalAdvancedPanel p = panel;
                // The field is cleared before Close so later calls throw ObjectDisposedException
                // and a second Dispose does nothing.
                panel = null;
                if (p != null)
                {
                    try
                    {
                        // ObjectDisposedException from Close is swallowed so Dispose does not
                        // throw it.
                        p.Close();
                    }
                    catch (ObjectDisposedException) { }
                }
            }
        }

        private static byte MixAndCompact12Bits(int value)
        {
            // Keeps mix bit pairs 10-9, 7-6, 4-3 and 1-0 and packs them into one byte, dropping
            // bits 11, 8, 5 and 2. For example 0xFFF gives mix 0x800, which maps to 0, and 0x001
            // maps to 1.
            int mix = value ^ (value >> 1);
            return (byte)(((mix & 0x600) >> 3) | ((mix & 0xC0) >> 2) | ((mix & 0x18) >> 1) | (mix & 0x3));
        }

        /// <summary>
        /// Exchanges the two bytes, so 0x1234 becomes 0x3412.
        /// </summary>
        private static ushort Swap(ushort value)
        {
            return (ushort)((value >> 8) | (value << 8));
        }
    }
}
