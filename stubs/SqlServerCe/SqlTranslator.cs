// Part of the stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe), which is
// Windows-only and not served: rewrites the T-SQL forms the project's SQL uses into SQLite's.
// Quoted text is left alone.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
	internal static class SqlTranslator
	{
		private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
		private static readonly Regex Identity = new Regex(@"@@IDENTITY\b", Options);
		private static readonly Regex GetDate = new Regex(@"\bGETDATE\s*\(\s*\)", Options);
		private static readonly Regex DatePartYear = new Regex(@"\bDATEPART\s*\(\s*year\s*,", Options);
		private static readonly Regex ConvertBit = new Regex(@"\bCONVERT\s*\(\s*BIT\s*,", Options);
		private static readonly Regex InformationSchemaColumns = new Regex(@"\bINFORMATION_SCHEMA\s*\.\s*COLUMNS\b", Options);
		private static readonly Regex BinaryLiteral = new Regex(@"(?<![\w@$])0x([0-9A-F]*)\b", Options);
		private static readonly Regex UnicodePrefix = new Regex(@"(?<![\w@$])N(?=\u0001)", Options);
		private static readonly Regex AlterTableAdd = new Regex(@"^\s*ALTER\s+TABLE\s+(\S+)\s+ADD\s+(.*)$", Options | RegexOptions.Singleline);
		private static readonly Regex CreateOrAlterTable = new Regex(@"^\s*(CREATE|ALTER)\s+TABLE\b", Options);
		private static readonly Regex IdentityKey = new Regex(@"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY\b", Options);
		private static readonly Regex UnicodeText = new Regex(@"\b(nvarchar|nchar|ntext)\b(\s*\(\s*\d+\s*\))?", Options);
		private static readonly Regex Placeholder = new Regex("\u0001(\\d+)\u0001");

		private const string SchemaColumns = "(SELECT m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME " +
			"FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table')";

		internal static string Translate(string sql)
		{
			if (null == sql)
				return null;
			List<string> quoted = new List<string>();
			string text = Mask(sql, quoted);
			text = Identity.Replace(text, "last_insert_rowid()");
			// SQLite's datetime gives local time as text with whole seconds, while GETDATE in SQL
			// Server Compact gives a datetime value with fractions of a second.
			text = GetDate.Replace(text, "datetime('now','localtime')");
			text = ReplaceCall(text, DatePartYear, "CAST(strftime('%Y',", ") AS INTEGER)");
			text = ReplaceCall(text, ConvertBit, "((", ")<>0)");
			text = InformationSchemaColumns.Replace(text, SchemaColumns);
			text = BinaryLiteral.Replace(text, m => "X'" + (m.Groups[1].Length % 2 == 1 ? "0" : string.Empty) + m.Groups[1].Value + "'");
			text = UnicodePrefix.Replace(text, string.Empty);
			if (CreateOrAlterTable.IsMatch(text)) {
				text = IdentityKey.Replace(text, "INTEGER PRIMARY KEY AUTOINCREMENT");
				// SQLite compares text by its binary value unless told otherwise, and NOCASE only
				// ignores case for ASCII letters, so this only partly matches SQL Server Compact's
				// usual comparison without case.
				text = UnicodeText.Replace(text, "$0 COLLATE NOCASE");
				text = SplitAlterTableAdd(text);
			}
			return Placeholder.Replace(text, m => quoted[int.Parse(m.Groups[1].Value)]);
		}

		/// <summary>
		/// Replaces every '…' and "…" by a numbered placeholder, so the rules never touch them.
		/// </summary>
		private static string Mask(string sql, List<string> quoted)
		{
			StringBuilder builder = new StringBuilder();
			int i = 0;
			while (i < sql.Length) {
				char c = sql[i];
				if ('\'' != c && '"' != c) {
					builder.Append(c);
					i++;
					continue;
				}
				int end = i + 1;
				while (end < sql.Length) {
					if (sql[end] == c) {
						if (end + 1 < sql.Length && sql[end + 1] == c)
							end += 2;
						else
							break;
					}
					else
						end++;
				}
				end = Math.Min(end, sql.Length - 1);
				builder.Append('\u0001').Append(quoted.Count).Append('\u0001');
				quoted.Add(sql.Substring(i, end - i + 1));
				i = end + 1;
			}
			return builder.ToString();
		}

		/// <summary>
		/// Replaces the head of a call (up to its first argument) and the call's closing
		/// parenthesis.
		/// </summary>
		private static string ReplaceCall(string text, Regex head, string newHead, string newClose)
		{
			Match match;
			while ((match = head.Match(text)).Success) {
				int depth = 0;
				int close = match.Index + match.Length;
				for (; close < text.Length; close++) {
					if ('(' == text[close])
						depth++;
					else if (')' == text[close] && 0 == depth--)
						break;
				}
				if (close >= text.Length)
					break;
				text = text.Substring(0, match.Index) + newHead +
					text.Substring(match.Index + match.Length, close - match.Index - match.Length) +
					newClose + text.Substring(close + 1);
			}
			return text;
		}

		/// <summary>
		/// SQLite adds one column per ALTER TABLE … ADD, so "ADD a int, b int" becomes two
		/// statements.
		/// </summary>
		private static string SplitAlterTableAdd(string text)
		{
			Match match = AlterTableAdd.Match(text);
			if (!match.Success)
				return text;
			List<string> columns = new List<string>();
			string list = match.Groups[2].Value;
			int depth = 0;
			int start = 0;
			for (int i = 0; i < list.Length; i++) {
				if ('(' == list[i])
					depth++;
				else if (')' == list[i])
					depth--;
				else if (',' == list[i] && 0 == depth) {
					columns.Add(list.Substring(start, i - start));
					start = i + 1;
				}
			}
			columns.Add(list.Substring(start));
			StringBuilder builder = new StringBuilder();
			foreach (string column in columns)
				builder.AppendFormat("ALTER TABLE {0} ADD {1};", match.Groups[1].Value, column.Trim());
			return builder.ToString();
		}
	}
}
