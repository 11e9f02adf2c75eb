namespace DL500.Api
{
    /// <summary>Describes the reader encryption mode</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EncryptionMode
    {
        /// <summary>Encryption mode is unknown</summary>
        Unknown = -1,
        /// <summary>Encryption mode is none</summary>
        None = 0,
        /// <summary>Encryption mode is AES128</summary>
        Aes128 = 1
    }
}
