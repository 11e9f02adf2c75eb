using System.Security.Cryptography;
using System.Text;

namespace DL500.Utilities
{
    /// <summary>
    /// Encryption of the PINs stored in the database. The same PIN always gives the same bytes,
    /// so stored PINs can be compared in SQL; a PIN of up to 16 characters gives 16 bytes.
    /// </summary>
    public static class EncryptDecrypt
    {
        private static readonly byte[] key =
        {
            0x3A, 0x91, 0x5C, 0x07, 0xE2, 0x48, 0xB6, 0x1F, 0x6D, 0xC4, 0x29, 0x83, 0xF0, 0x5E, 0x17, 0xA8
        };

        public static byte[] EncryptData(string data)
        {
            var plain = Encoding.UTF8.GetBytes(data);
            using (var aes = CreateAes())
            using (var encryptor = aes.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        /// <summary>
        /// The result keeps the zero padding up to the block size; callers trim it.
        /// </summary>
        public static string DecryptData(byte[] data)
        {
            using (var aes = CreateAes())
            using (var decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = key;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.Zeros;
            return aes;
        }
    }
}
