namespace DL500.Api
{
    /// <summary>Callback provided to ShowEditor method.</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IEncryptionKeyChanged
    {
        /// <summary>Indicate that user has requested to change shared encryption key settings using configurator UI. If provided do the following: Acquire access to read and write encryptioon key registers, overwrite the configuration using call to IActiveSystemControl.ChangeEncryptionKey and release lock. Exceptions will prevent the configuration to be changed.</summary>
        /// <param name="panel">Panel index.</param>
        /// <param name="keyCounter">Key counter from encryption dialog.</param>
        /// <param name="key1">Key 1 in the form "AB CD". The strings are exactly 2-bytes each so no trailing white space exists.</param>
        /// <param name="key2">Key 2.</param>
        /// <param name="key3">Key 3.</param>
        /// <param name="key4">Key 4.</param>
        void EncryptionKeyChanged(int panel, int keyCounter, string key1, string key2, string key3, string key4);
    }
}
