namespace DL500.Utilities
{
    /// <summary>
    /// Key counts passed to ChangeEncryptionKey.
    /// </summary>
    public static class EncryptionKeysTypes
    {
        /// <summary>
        /// The physical key pair: the new key and the old one.
        /// </summary>
        public const int Physical = 2;
    }
}
