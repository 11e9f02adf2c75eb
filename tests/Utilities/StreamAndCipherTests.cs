/*
 * Round-trips three utilities: ScrambleStream under gzip, EncryptDecrypt's PIN cipher, and
 * Serializer's settings files. Each test writes through one API, reads back through its
 * counterpart and asserts the original values return.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.Utilities
{
    public class StreamAndCipherTests
    {
        [Fact]
        public void ScrambledGzipTemplateReadsBack()
        {
            const string text = "<panel-template dbversion=\"021\"><record name=\"PANELS\"/></panel-template>";
            var file = new MemoryStream();
            // The usings dispose writer, then zip, then scramble, so the gzip trailer is flushed
            // through before the bytes are taken. ToArray still works on a closed MemoryStream.
            using (var scramble = new ScrambleStream(file, false))
            using (var zip = new GZipStream(scramble, CompressionMode.Compress))
            using (var writer = new StreamWriter(zip))
                writer.Write(text);
            var bytes = file.ToArray();

            // the gzip header does not show through
            Assert.False(bytes[0] == 0x1F && bytes[1] == 0x8B);
            // Reading stacks the same layers in reverse order, with the same false argument to
            // ScrambleStream.
            using (var reader = new StreamReader(new GZipStream(new ScrambleStream(new MemoryStream(bytes), false), CompressionMode.Decompress)))
                Assert.Equal(text, reader.ReadToEnd());
        }

        [Theory]
        [InlineData("1234")]
        [InlineData("0000")]
        [InlineData("1234567890123456")]
        public void PinCipherIsSixteenBytesDeterministicAndReversible(string pin)
        {
            var encrypted = EncryptDecrypt.EncryptData(pin);

            // Pins of 4 and 16 characters both give 16 bytes.
            Assert.Equal(16, encrypted.Length);
            Assert.Equal(encrypted, EncryptDecrypt.EncryptData(pin));
            Assert.NotEqual(encrypted, EncryptDecrypt.EncryptData(pin + "1"));
            // Trailing NUL characters are trimmed, since the decrypted text may be padded out to
            // the block length.
            Assert.Equal(pin, EncryptDecrypt.DecryptData(encrypted).TrimEnd('\0'));
        }

        [Fact]
        public void SerializerRoundTripsColumnOrderAndStatusFlagsAndGivesNullForMissingFileOrAnotherType()
        {
            var path = Path.GetTempFileName();
            try
            {
                var order = new Dictionary<string, List<ColumnOrder>>
                {
                    { "ZonesDev", new List<ColumnOrder> { new ColumnOrder { Name = "devName", DisplayIndex = 2, Width = 80 } } }
                };
                Serializer.SerializeData(order, path);

                var read = (Dictionary<string, List<ColumnOrder>>)Serializer.DeserializeData(path);
                var column = read["ZonesDev"].Single();
                Assert.Equal("devName", column.Name);
                Assert.Equal(2, column.DisplayIndex);
                Assert.Equal(80, column.Width);

                // The same file is overwritten with the second settings type, a status-flag
                // dictionary keyed by int.
                Serializer.SerializeData(new Dictionary<int, Dictionary<string, bool>> { { 0, new Dictionary<string, bool> { { "ACTIVE", false } } } }, path);
                Assert.False(((Dictionary<int, Dictionary<string, bool>>)Serializer.DeserializeData(path))[0]["ACTIVE"]);

                // A file that holds a type the settings are not made of is not read.
                Serializer.SerializeData(new System.Version(1, 2), path);
                // A file holding another type yields null rather than an exception.
                Assert.Null(Serializer.DeserializeData(path));
            }
            finally
            {
                File.Delete(path);
            }
            // After deletion, a missing file also yields null.
            Assert.Null(Serializer.DeserializeData(path));
        }
    }
}
