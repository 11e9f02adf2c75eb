/*
 * Exposes a data file embedded in this assembly as a read-only, forward-only stream. The
 * constructor turns the relative name into a resource name by replacing backslashes and slashes
 * with dots after the prefix, so "Template\List.xml" opens "DL500.Config.Data.Template.List.xml",
 * and throws FileNotFoundException when no such resource exists. Reads and Length go to the inner
 * stream, which the wrapper disposes along with itself.
 */
using System;
using System.IO;

namespace DL500.Config
{
    /// <summary>
    /// Reads a data file embedded in this assembly, by its relative name ("Template\List.xml").
    /// </summary>
    public class LoaderStream : Stream
    {
        private readonly Stream inner;

        public LoaderStream(string name)
        {
            inner = typeof(LoaderStream).Assembly.GetManifestResourceStream("DL500.Config.Data." + name.Replace('\\', '.').Replace('/', '.'));
            if (inner == null)
                throw new FileNotFoundException("Data file not found.", name);
        }

        public override bool CanRead { get { return true; } }
        /// <summary>
        /// Seeking is refused even where the resource stream could seek, so Seek and the Position
        /// setter throw and readers must go front to back.
        /// </summary>
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return inner.Length; } }

        public override long Position
        {
            get { return inner.Position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
