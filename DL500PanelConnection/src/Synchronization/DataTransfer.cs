using System;
using Ace;
namespace DL500.Panel.Connection.Synchronization
{
	/// <summary>
	/// Abstrakter Container eines Synchronisationsjobs
	/// </summary>
	abstract class DataTransfer
	{
		/// <summary>
		/// Der synchronisierte Datenbaustein (übergeordnetes Objekt)
		/// </summary>
		readonly BlockSynchronizer parent;

		/// <summary>
		/// true, falls Daten aus der Clientliste gelöscht wurden; false sonst
		/// </summary>
		internal abstract bool Deleted { get; }

		/// <summary>
		/// Führt die eigene Synchronisation aus
		/// </summary>
		internal abstract void Process();

		/// <summary>
		/// Löscht in der Liste enthaltene Daten die der Panel-Synchronisation fehlen, sofern
		/// diese im Panel als gelöscht markiert sind
		/// </summary>
		/// <returns>true falls die zurückgegebenen Daten aktualisiert wurden; false sonst</returns>
		internal abstract bool DeleteMissing();

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="parent">Zu synchronisierender Datenbaustein</param>
		internal DataTransfer(BlockSynchronizer parent)
		{
			// The parent is fixed for the job's lifetime. It is not checked for null here, so a
			// null parent only fails later, when a message is created or sent.
			this.parent = parent;
		}

		/// <summary>
		/// Zu synchronisierender Datenbaustein (übergeordnetes Objekt)
		/// </summary>
		internal BlockSynchronizer Parent
		{
			get
			{
				return parent;
			}
		}

		/// <summary>
		/// Sendet Anforderung anstehender Transfers zum Panel
		/// </summary>
		/// <param name="message">Zu sendende Anforderungsnachricht</param>
		/// <param name="callback">Methode zur asynchronen Rückgabe des Antwortnachricht (null falls
		/// Antwort synchron empfangen werden soll)</param>
		/// <returns>Bei asynchronem Modus die Asynchronrückgabe des Sendevorgangs</returns>
		protected internal IAsyncResult BeginSend(IMessage message, AsyncCallback callback)
		{
			// Every job sends through the parent block's panel connection, so all jobs of one
			// block share that connection.
			return parent.Panel.BeginSend(message, callback);
		}

		/// <summary>
		/// Bestätigt den Empfang der asynchron empfangenen Antwortnachricht
		/// </summary>
		/// <param name="ar">Asynchronrückgabe, die von BeginSend erhalten wurde</param>
		/// <returns>Die Antwortnachricht</returns>
		protected internal IMessage EndSend(IAsyncResult ar)
		{
			// The result must come from BeginSend on this same panel connection. An empty array is
			// passed rather than null.
			return parent.Panel.EndSend(ar, new string[0]);
		}

		/// <summary>
		/// Erstellt eine neue Nachricht einzig auf Basis der ID
		/// </summary>
		/// <param name="id">ID der Nachricht</param>
		/// <returns>Die zugehörige Nachricht</returns>
		protected internal IMessage CreateMessage(string id)
		{
			// Messages are created by the same panel connection that later sends them.
			return parent.Panel.CreateMessage(id);
		}
	}
}
