/*
 * Reads an embedded SQL script one statement at a time. Statements end at a semicolon outside
 * single or double quotes. Whitespace outside quotes is squeezed, and quoted text is kept
 * verbatim.
 */
using System;
using System.Text;
using System.IO;

namespace DL500.DB.SqlServerCE
{
	class SqlScriptReader : IDisposable
	{
		TextReader reader;

		internal SqlScriptReader(string name)
		{
			reader = new StreamReader(new LoaderStream(name));
		}

		~SqlScriptReader()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal string Read()
		{
			// Returns null only at end of stream. Whitespace after the last semicolon yields an
			// empty string, which callers skip.
			if( reader.Peek() == -1 ) {
				return null;
			}
			StringBuilder builder = new StringBuilder();
			int quote = 0;
			int whiteSpace = 0;
			int iparam;
			// The terminating semicolon is consumed but never appended.
			while( -1 != ( iparam = reader.Read() ) && ( quote != 0 || iparam != ';' ) ) {
				if( quote != 0 ) {
					if( iparam == quote )
						quote = 0;
					builder.Append((char)iparam);
				}
				else {
					if( iparam == '"' || iparam == '\'' )
						quote = iparam;
					if( char.IsWhiteSpace((char)iparam) ) {
						switch( iparam ) {
							case '\n':
								whiteSpace |= 2;
								break;
							case '\r':
								whiteSpace |= 4;
								break;
							default:
								whiteSpace |= 1;
								break;
						}
					}
					else {
						// A whitespace run becomes at most "\r", "\n" and " " in that order,
						// emitted only before the next visible character, so leading and trailing
						// whitespace drop out. For example, "  CREATE\n\tTABLE x;" reads as
						// "CREATE\n TABLE x".
						if( 0 < builder.Length ) {
							if( 0 < ( whiteSpace & 4 ) )
								builder.Append('\r');
							if( 0 < ( whiteSpace & 2 ) )
								builder.Append('\n');
							if( 0 < ( whiteSpace & 1 ) )
								builder.Append(' ');
						}
						whiteSpace = 0;
						builder.Append((char)iparam);
					}
				}
			}
			return builder.ToString();
		}

		private void Dispose(bool explicitDispose)
		{
			if( explicitDispose ) {
				reader.Close();
			}
		}
	}
}
