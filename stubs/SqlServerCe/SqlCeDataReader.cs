// Stand-in for SqlCeDataReader of Microsoft SQL Server Compact (System.Data.SqlServerCe), which is
// Windows-only and not served: reads a Mono.Data.Sqlite result and gives values as SQL CE did.
// SQLite hands back Int64 for INTEGER keys and for expressions (COUNT, CASE, COALESCE ...); these
// come back as Int32 unless the column is declared bigint. Columns declared bit come back as bool.
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	internal sealed class SqlCeDataReader : DbDataReader
	{
		private readonly SqliteDataReader inner;
		private readonly SqliteCommand command;

		internal SqlCeDataReader(SqliteDataReader inner, SqliteCommand command)
		{
			this.inner = inner;
			this.command = command;
		}

		public override object GetValue(int ordinal)
		{
			object value = inner.GetValue(ordinal);
			if (value is long && !IsBigInt(ordinal)) {
				long number = (long)value;
				if (int.MinValue <= number && number <= int.MaxValue)
					return (int)number;
			}
			return value;
		}

		public override int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}

		public override object this[int ordinal]
		{
			get { return GetValue(ordinal); }
		}

		public override object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public override int GetInt32(int ordinal)
		{
			return (int)GetValue(ordinal);
		}

		/// <summary>
		/// Convert.ToInt64 also widens an Int32 value, so GetInt64 reads int columns here, as
		/// GetInt16 and GetByte below convert too; SQL Server Compact's reader does no conversion
		/// and throws InvalidCastException when the column's type differs.
		/// </summary>
		public override long GetInt64(int ordinal)
		{
			return Convert.ToInt64(GetValue(ordinal));
		}

		public override short GetInt16(int ordinal)
		{
			return Convert.ToInt16(GetValue(ordinal));
		}

		public override byte GetByte(int ordinal)
		{
			return Convert.ToByte(GetValue(ordinal));
		}

		/// <summary>
		/// A translated CONVERT(BIT, x) is an integer expression in SQLite, so integers are read as
		/// bits too.
		/// </summary>
		public override bool GetBoolean(int ordinal)
		{
			object value = GetValue(ordinal);
			// Here an integer also reads as a bool, with 0 as false, while SQL Server Compact's
			// GetBoolean throws for a column that is not bit.
			if (value is int)
				return 0 != (int)value;
			return (bool)value;
		}

		public override string GetString(int ordinal)
		{
			return (string)GetValue(ordinal);
		}

		public override DateTime GetDateTime(int ordinal)
		{
			return inner.GetDateTime(ordinal);
		}

		public override decimal GetDecimal(int ordinal)
		{
			return inner.GetDecimal(ordinal);
		}

		public override double GetDouble(int ordinal)
		{
			return inner.GetDouble(ordinal);
		}

		public override float GetFloat(int ordinal)
		{
			return inner.GetFloat(ordinal);
		}

		public override Guid GetGuid(int ordinal)
		{
			return inner.GetGuid(ordinal);
		}

		public override char GetChar(int ordinal)
		{
			return inner.GetChar(ordinal);
		}

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override Type GetFieldType(int ordinal)
		{
			Type type = inner.GetFieldType(ordinal);
			return typeof(long) == type && !IsBigInt(ordinal) ? typeof(int) : type;
		}

		public override string GetDataTypeName(int ordinal)
		{
			return inner.GetDataTypeName(ordinal);
		}

		public override string GetName(int ordinal)
		{
			return inner.GetName(ordinal);
		}

		public override int GetOrdinal(string name)
		{
			return inner.GetOrdinal(name);
		}

		public override bool IsDBNull(int ordinal)
		{
			return inner.IsDBNull(ordinal);
		}

		public override int FieldCount
		{
			get { return inner.FieldCount; }
		}

		public override bool HasRows
		{
			get { return inner.HasRows; }
		}

		public override bool IsClosed
		{
			get { return inner.IsClosed; }
		}

		public override int RecordsAffected
		{
			get { return inner.RecordsAffected; }
		}

		public override int Depth
		{
			get { return inner.Depth; }
		}

		public override bool Read()
		{
			try {
				return inner.Read();
			}
			catch (SqliteException ex) {
				throw SqlCeException.From(ex);
			}
		}

		public override bool NextResult()
		{
			return inner.NextResult();
		}

		public override IEnumerator GetEnumerator()
		{
			return new DbEnumerator(this);
		}

		public override void Close()
		{
			inner.Close();
			command.Dispose();
		}

		private bool IsBigInt(int ordinal)
		{
			return string.Equals(inner.GetDataTypeName(ordinal), "bigint", StringComparison.OrdinalIgnoreCase);
		}
	}
}
