/*
 * Transforms bytes in both directions with a single routine: XOR is its own inverse, so Write and
 * Read run the same Scramble over the bytes that pass through. The mask for each byte comes only
 * from a running byte count. Because Read and Write both advance that one count, unscrambling
 * works only when a fresh instance reads the data from the same starting point where a fresh
 * instance began writing it.
 */
using System;
using System.IO;

namespace DL500.Utilities
{
    /// <summary>
    /// Scrambles the bytes written to the inner stream and unscrambles the bytes read from it.
    /// Each byte is combined with a value that depends only on its position, so reading a
    /// scrambled stream from its start gives back what was written.
    /// </summary>
    public class ScrambleStream : Stream
    {
        private readonly Stream inner;
        private readonly bool leaveOpen;
        /// <summary>
        /// Counts every byte read or written so far; it is the only input to the mask, so it cannot
        /// be set or sought.
        /// </summary>
        private long position;

        public ScrambleStream(Stream inner, bool leaveOpen)
        {
            this.inner = inner;
            this.leaveOpen = leaveOpen;
        }

        public override bool CanRead
        {
            get { return inner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return inner.CanWrite; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { return position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Only the bytes actually read are unscrambled and counted, so a short read or a read
            // of 0 at end of stream keeps the count in step with the data.
            int read = inner.Read(buffer, offset, count);
            Scramble(buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A copy is scrambled, so the caller's buffer comes back unchanged.
            var scrambled = new byte[count];
            Buffer.BlockCopy(buffer, offset, scrambled, 0, count);
            Scramble(scrambled, 0, count);
            inner.Write(scrambled, 0, count);
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !leaveOpen)
                inner.Dispose();
            base.Dispose(disposing);
        }

        private void Scramble(byte[] buffer, int offset, int count)
        {
            // The value is cast to a byte, so only its low eight bits are used; at position 0 the
            // mask is 0x5A, and at position 1 it is 0x5A + 0x25 = 0x7F.
            for (int i = offset; i < offset + count; i++, position++)
                buffer[i] ^= (byte)(0x5A + position * 0x25 + (position >> 8));
        }
    }
}
