using System.Data.Common;

namespace DL500.DB
{
	/// <summary>
	/// How IDBProvider.Create treats the database file.
	/// </summary>
	public enum DBCreationDisposition
	{
		CreateNew,
		CreateAlways,
		OpenExisting,
		OpenAlways,
		UpdateExisting,
		UpdateAlways
	}

	/// <summary>
	/// Opens or creates the database file and hands out connections to it.
	/// </summary>
	public interface IDBProvider
	{
		void Create(string name, string password, DBCreationDisposition disposition);
		void Close();
		DbConnection CreateConnection();
	}
}
