/*
 * Converts between Message objects and the tab-separated text BODY of frames, between fault bodies
 * and AtsFaultException, and between plain and AES-encrypted lines. Encoding walks a Message's
 * entries and writes each value with a one-letter type prefix. Decoding splits on TAB and rebuilds
 * the message through Message.Put and SetFaultDefault, throwing FormatException for a malformed
 * token. Text values pass through a %-escape whose output is printable ASCII only, so no value can
 * contain the TAB separator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Ace.Ats;

namespace Ace.Utilities
{
    /// <summary>
    /// The BODY of the wire format: the message id, then TAB-separated <c>name#index=t:value</c>
    /// (t: i int32, l int64, b 0/1, s %-escaped text in the factory's encoding, x hex bytes,
    /// a IPv4, n null), <c>@count=N</c> for an explicit Count and <c>!name#index</c> for a faulty
    /// default; a fault BODY is <c>code text</c>; an 'X' BODY is base64 of IV and AES-CBC.
    /// </summary>
    public static class WireCodec
    {
        /// <summary>
        /// Gives the BODY of a message made by a factory of this library.
        /// </summary>
        public static string EncodeMessage(IMessage message)
        {
            // Only Message exposes its entries, so other IMessage types are refused.
            Message source = message as Message;
            if (source == null)
                throw new ArgumentException(Resources.TheValueIsNotSupported, "message");
            StringBuilder body = new StringBuilder(source.Info.Id);
            if (source.HasCount)
                body.Append("\t@count=").Append(source.Count.ToString(CultureInfo.InvariantCulture));
            foreach (Message.Entry entry in source.Entries)
            {
                string name = entry.Name + "#" + entry.Index.ToString(CultureInfo.InvariantCulture);
                // For example, entry Zone#2 holding int 5 gives "\tZone#2=i:5"; text values use
                // the factory's encoding.
                body.Append('\t').Append(name).Append('=').Append(EncodeValue(entry.Value, source.Factory.Encoding));
                if (entry.FaultDefault)
                    body.Append("\t!").Append(name);
            }
            return body.ToString();
        }

        /// <summary>
        /// Reads a BODY into a message of the given factory; throws <see cref="FormatException"/>.
        /// </summary>
        public static IMessage DecodeMessage(IMessageFactory factory, string body)
        {
            if (body == null)
                throw new ArgumentNullException("body");
            // tokens[0] is the id. An empty body gives an empty id, which the Message constructor
            // rejects with ArgumentException.
            string[] tokens = body.Split('\t');
            Message message = new Message(factory, tokens[0], true);
            for (int i = 1; i < tokens.Length; i++)
            {
                string token = tokens[i];
                string name;
                int index;
                if (token.StartsWith("@count=", StringComparison.Ordinal))
                {
                    // Offset 7 skips "@count="; the Count setter rejects a negative count.
                    message.Count = ParseInt(token.Substring(7));
                }
                else if (token.StartsWith("!", StringComparison.Ordinal))
                {
                    ParseName(token.Substring(1), out name, out index);
                    message.SetFaultDefault(name, index);
                }
                else
                {
                    int equals = token.IndexOf('=');
                    // A type letter and ':' must follow '='. In "Zone#2=i:5", '=' is at 6, 'i' at
                    // 7, ':' at 8, and the value "5" starts at 9; "Zone#2=" and "Zone#2=i5" fail.
                    if (equals < 0 || token.Length < equals + 3 || token[equals + 2] != ':')
                        throw new FormatException(Resources.TheFrameIsNotValid);
                    // The name is everything before the first '=', so it never holds '='.
                    ParseName(token.Substring(0, equals), out name, out index);
                    // A later token for the same name and index overwrites the earlier value.
                    message.Put(name, index, DecodeValue(token[equals + 1], token.Substring(equals + 3)));
                }
            }
            return message;
        }

        /// <summary>
        /// Gives the BODY of a fault frame.
        /// </summary>
        public static string EncodeFault(int code, string text)
        {
            // For example, (5, "no zone") gives "5 no%20zone"; null text gives "5 ".
            return code.ToString(CultureInfo.InvariantCulture) + " " + Escape(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// Reads the BODY of a fault frame.
        /// </summary>
        public static AtsFaultException DecodeFault(string body)
        {
            if (body == null)
                throw new ArgumentNullException("body");
            int space = body.IndexOf(' ');
            // Without a space, the whole body is the code and the text is empty. "12 bad%20key"
            // gives code 12 and text "bad key"; a non-numeric code throws FormatException.
            string text = space < 0 ? string.Empty : Encoding.UTF8.GetString(Unescape(body.Substring(space + 1)));
            return new AtsFaultException(text, ParseInt(space < 0 ? body : body.Substring(0, space)));
        }

        /// <summary>
        /// Encrypts a line: base64 of a random IV followed by AES-CBC (PKCS7) of its UTF-8 bytes.
        /// </summary>
        public static string Encrypt(string line, byte[] key)
        {
            CheckKey(key);
            using (Aes aes = CreateAes(key))
            {
                // A fresh IV on each call, so the same line encrypts differently every time.
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(line);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // IV first, then cipher. For example, a 20-byte line pads to 32 cipher bytes,
                    // 48 bytes in all, which is 64 base64 characters.
                    byte[] data = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(data, 0);
                    cipher.CopyTo(data, aes.IV.Length);
                    return Convert.ToBase64String(data);
                }
            }
        }

        /// <summary>
        /// Decrypts what <see cref="Encrypt"/> gave; throws <see cref="FormatException"/> or
        /// <see cref="CryptographicException"/>.
        /// </summary>
        public static string Decrypt(string data, byte[] key)
        {
            CheckKey(key);
            // Bad base64 throws FormatException here.
            byte[] bytes = Convert.FromBase64String(data);
            // Needs at least the 16-byte IV plus one 16-byte block, and whole blocks only.
            if (bytes.Length < 32 || bytes.Length % 16 != 0)
                throw new FormatException(Resources.TheFrameIsNotValid);
            using (Aes aes = CreateAes(key))
            {
                byte[] iv = new byte[16];
                Array.Copy(bytes, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 16, bytes.Length - 16));
            }
        }

        /// <summary>
        /// Accepts null (no encryption) and AES keys of 16, 24 or 32 bytes.
        /// </summary>
        internal static void CheckKey(byte[] key)
        {
            // Null passes, meaning no encryption; any length other than 16, 24 or 32 throws.
            if (key != null && key.Length != 16 && key.Length != 24 && key.Length != 32)
                throw new ArgumentException(Resources.TheValueIsNotSupported, "key");
        }

        private static Aes CreateAes(byte[] key)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            return aes;
        }

        private static string EncodeValue(object value, Encoding encoding)
        {
            if (value == null)
                return "n:";
            if (value is int)
                return "i:" + ((int)value).ToString(CultureInfo.InvariantCulture);
            if (value is long)
                return "l:" + ((long)value).ToString(CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? "b:1" : "b:0";
            byte[] bytes = value as byte[];
            if (bytes != null)
                return "x:" + BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
            IPAddress address = value as IPAddress;
            if (address != null)
                return "a:" + address;
            Message.EncodedText text = value as Message.EncodedText;
            // Decoded text is re-escaped from its raw bytes, so it is written back byte for byte
            // whatever the factory's encoding. Any other value reaching here is a string, since
            // Normalize and DecodeValue admit no other type.
            return "s:" + Escape(text != null ? text.Bytes : encoding.GetBytes((string)value));
        }

        private static object DecodeValue(char type, string text)
        {
            switch (type)
            {
                case 'i':
                    return ParseInt(text);
                case 'l':
                    long number;
                    // Follows the same rules as ParseInt: an optional sign, invariant digits, and
                    // failure on overflow.
                    if (!long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
                        throw new FormatException(Resources.TheFrameIsNotValid);
                    return number;
                case 'b':
                    // Only exactly "0" or "1" is accepted; "true" fails.
                    if (text != "0" && text != "1")
                        throw new FormatException(Resources.TheFrameIsNotValid);
                    return text == "1";
                case 's':
                    // Kept as bytes and turned into a string only when read, with the factory's
                    // encoding.
                    return new Message.EncodedText(Unescape(text));
                case 'x':
                    // An odd length fails here, and a non-hex pair makes Convert.ToByte throw
                    // FormatException.
                    if (text.Length % 2 != 0)
                        throw new FormatException(Resources.TheFrameIsNotValid);
                    byte[] bytes = new byte[text.Length / 2];
                    for (int i = 0; i < bytes.Length; i++)
                        bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
                    return bytes;
                case 'a':
                    IPAddress address;
                    // IPv6 text is refused too, matching what Normalize accepts.
                    if (!IPAddress.TryParse(text, out address) || address.AddressFamily != AddressFamily.InterNetwork)
                        throw new FormatException(Resources.TheFrameIsNotValid);
                    return address;
                case 'n':
                    // Any text after "n:" is ignored.
                    return null;
                default:
                    throw new FormatException(Resources.TheFrameIsNotValid);
            }
        }

        private static void ParseName(string text, out string name, out int index)
        {
            // Splits at the last '#', so names may contain '#': "a#b#3" gives name "a#b" and index
            // 3. No '#' at all, or an empty name as in "#3", fails.
            int hash = text.LastIndexOf('#');
            if (hash <= 0)
                throw new FormatException(Resources.TheFrameIsNotValid);
            name = text.Substring(0, hash);
            index = ParseInt(text.Substring(hash + 1));
        }

        private static int ParseInt(string text)
        {
            int value;
            // A leading sign is allowed, so "-1" parses; values outside the int range fail
            // TryParse and become FormatException.
            if (!int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                throw new FormatException(Resources.TheFrameIsNotValid);
            return value;
        }

        // Bytes outside '!'..'~' and '%' itself are written as %XX.
        private static string Escape(byte[] bytes)
        {
            StringBuilder text = new StringBuilder(bytes.Length);
            foreach (byte b in bytes)
            {
                // For example, "a b%" becomes "a%20b%25". Space, TAB, CR, LF, '%' and bytes from
                // 0x7F up are always escaped, so the result holds no separator.
                if (b > 0x20 && b < 0x7F && b != '%')
                    text.Append((char)b);
                else
                    text.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        private static byte[] Unescape(string text)
        {
            MemoryStream bytes = new MemoryStream(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '%')
                {
                    // A '%' needs two more characters, so "%4" at the end fails; a non-hex pair
                    // makes Convert.ToByte throw FormatException.
                    if (i + 2 >= text.Length)
                        throw new FormatException(Resources.TheFrameIsNotValid);
                    bytes.WriteByte(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else if (text[i] < 0x80)
                {
                    bytes.WriteByte((byte)text[i]);
                }
                else
                {
                    // Escape never writes a character at or above 0x80, so such a character means
                    // the body is damaged.
                    throw new FormatException(Resources.TheFrameIsNotValid);
                }
            }
            return bytes.ToArray();
        }
    }
}
