using System;
using System.Text;
using Ace;
using Ace.Ats;
using DL500.Api;

namespace DL500.Panel.Connection
{
    /// <summary>
    /// Encryption key changing session.
    /// </summary>
    /// <remarks>
    /// To clean up any possibilities of unauthorized third persons knowing the encryption key of the panel.
    /// </remarks>
    internal class PanelSessionChangeEncryptionKey : PanelSession
    {
        /// <summary>
        /// Built once in the constructor so that bad key input fails before any session starts.
        /// </summary>
        private readonly IMessage changeEncryptionMessage;
        private readonly  Byte[] newKey;

        /// <summary>
        /// Creates new change encryption session.
        /// </summary>
        /// <param name="panel">The panel connection.</param>
        /// <param name="progressIndicator">The user interface for direct user interaction.</param>
        /// <param name="keys">Encryption keys (exactly 2 keys are supported)</param>
        internal PanelSessionChangeEncryptionKey(PanelConnection panel, IProgressIndicator progressIndicator, params String[] keys)
            : base(panel, progressIndicator)
        {
            // Changing a key works only when checkums are enabled and not otherwise.
            if (this.Panel.Info.PanelVersion.Protocol >= 9 != true) throw new NotSupportedException();

            // Only two keys are accepted. Any other count throws ArgumentOutOfRangeException
            // before the session can run.
            this.changeEncryptionMessage = this.Panel.CreateMessage("insert.InitKey");

            var count = keys.Length;
            switch (count)
            {
                case 2:
                    // Each key is cut or zero-padded to 12 ASCII bytes. For example, "abc" becomes
                    // 3 bytes followed by 9 zero bytes.
                    this.changeEncryptionMessage.SetProperty("encryptionMode", 0, "AES-128");
                    this.changeEncryptionMessage.SetProperty("key1", 0, ConvertKeyTo12Bytes(keys[0]));
                    this.changeEncryptionMessage.SetProperty("key2", 0, ConvertKeyTo12Bytes(keys[1]));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Computes the new encryption key of the panel communication.
            this.newKey = AtsAdvancedPanel.MakeEncryptionKey(keys);
        }

        #region Session Methods

        protected internal override void Setup()
        {
            // No operation.
        }

        /// <summary>
        /// Logins with the download user action lock.
        /// </summary>
        protected internal override void Login()
        {
            // Uses the download action lock. Without that access the login fails with the given
            // resource message.
            this.Panel.Login(UserAction.Download, "CHANGE_ENCRYPTION_KEY_NO_ACCESS");
        }

        /// <summary>
        /// Executes transaction of messages.
        /// </summary>
        protected internal override void Run()
        {
            // The order is required. begin.InitKey opens the change, the new keys are sent, and
            // only then does the local key switch. Switching earlier would encrypt the change
            // request with a key the panel does not yet have.
            var panel = this.Panel;

            // Enable changing an encryption keys.
            panel.EndSend(panel.BeginSend(panel.CreateMessage("begin.InitKey"), null));

            // Changing the encryption keys.
            panel.EndSend(panel.BeginSend(changeEncryptionMessage, null));

            // Updates the panel communication encryption key.
            panel.SetEncryptionKey(this.newKey);

            // End of session becomes works on the new key!
        }

        protected internal override void Cleanup()
        {
            // No operation.
        }

        /// <summary>
        /// Events are never handled in this session.
        /// </summary>
        protected internal override Boolean Received(IMessage eventMessage)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// The panel accepts keys of length 12 bytes.
        /// </summary>
        /// <param name="key">The key text.</param>
        /// <returns>The key bytes resized to 12 bytes.</returns>
        private static Byte[] ConvertKeyTo12Bytes(String key)
        {
            // Characters outside ASCII are replaced by the encoder. Array.Resize truncates longer
            // keys and pads shorter ones with zeros.
            var temp = Encoding.ASCII.GetBytes(key);

            Array.Resize(ref temp, 12);

            return temp;
        }
    }
}
