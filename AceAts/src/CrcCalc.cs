namespace Ace.Utilities
{
    /// <summary>
    /// A reflected CRC-16 (with polynomial 0xA001 the CRC-16/ARC: start 0, bits taken low first).
    /// </summary>
    internal sealed class CrcCalc
    {
        private readonly int polynomial;

        internal CrcCalc(int polynomial)
        {
            this.polynomial = polynomial;
        }

        /// <summary>
        /// Gets the value a calculation starts from.
        /// </summary>
        internal int Init
        {
            get { return 0; }
        }

        /// <summary>
        /// Feeds one byte.
        /// </summary>
        internal int Update(int crc, byte value)
        {
            crc ^= value;
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ polynomial : crc >> 1;
            return crc;
        }

        /// <summary>
        /// Reverses the order of the 16 bits, so 0x0001 becomes 0x8000.
        /// </summary>
        internal ushort Revert(ushort value)
        {
            int result = 0;
            for (int bit = 0; bit < 16; bit++)
            {
                result = (result << 1) | (value & 1);
                value >>= 1;
            }
            return (ushort)result;
        }
    }
}
