/*
 * Opens the gzip-compressed resource "DL500.DB.SqlServerCE.<name>.gz" from this assembly and
 * decompresses it while it is read.
 */
using System.Reflection;
using System.IO.Compression;

namespace DL500.DB.SqlServerCE
{
	class LoaderStream : GZipStream
	{
		internal LoaderStream(string name) :
			base(typeof(LoaderStream).Assembly.GetManifestResourceStream("DL500.DB.SqlServerCE." + name + ".gz"), CompressionMode.Decompress)
		{
		}
	}
}
