/*
 * Moves the settings of one wireless DGP of this model between the database and DGP messages.
 * LoadData fills an outgoing configuration message from this DGP's database row, and UploadData
 * writes a received one back. The DownloadData and UploadData overrides run the base transfer
 * first and then exchange the strong-key fob table in a second message. A reply of the wrong kind
 * raises AtsFaultException carrying the reply id and its text. A failed per-fob update goes to
 * Warnings, and the remaining fobs are still written.
 */
using System;
using System.Data;
using System.Data.Common;
using Ace;
using Ace.Ats;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Dgp
{
	internal class Ats1235 : AdvancedWirelessDgp
	{
		internal static readonly string[] Known = { "ATS1235" };

		private const int WirelessType1235 = 1;

		internal Ats1235(Action<Exception> warnings, DbConnection connection, int dgpId, AtsDgpDevice dgp, IMessage version)
			: base(warnings, connection, dgpId, dgp, version)
		{ }

		internal override int DeviceType { get { return 3; } }

		internal override void LoadData(IMessage message)
		{
			// The message is marked advanced and given this model's DGP type; the other fields
			// come from the first row read for this DGP.
			message.SetProperty("advanced", 0, true);
			message.SetProperty("dgp-type", 0, WirelessType1235);
			using (var database = new SelectData(DatabaseConnection))
			{
				database.Dgp = Id;
				using (var reader = database.ExecuteReader())
				{
					reader.Read();
					message.SetProperty("mode", 0, reader.GetInt32(reader.GetOrdinal("DGP_MODE")));
					// SetupSupervisionTime splits each stored period into two named fields.
					// ReadSupervisionTime in UploadData reads the same field pairs back, so the
					// names must stay matched.
					SetupSupervisionTime(message, reader.GetInt32(reader.GetOrdinal("LONG_SUPERVISION")), "supervision-time", "long-supervision-minutes");
					SetupSupervisionTime(message, reader.GetInt32(reader.GetOrdinal("SHORT_SUPERVISION")), "short-supervision-hours", "short-supervision-minutes");
					SetupSupervisionTime(message, reader.GetInt32(reader.GetOrdinal("SMOKE_SUPERVISION")), "smoke-supervision-hours", "smoke-supervision-minutes"); ;
					message.SetProperty("sensitivity", 0, reader.GetBoolean(reader.GetOrdinal("REDUCED_SENSITIVITY")));
					// Any nonzero RF_JAMMING value sets disable-jamming to true.
					message.SetProperty("disable-jamming", 0, reader.GetInt32(reader.GetOrdinal("RF_JAMMING")) != 0);
				}
			}
		}

		internal override void UploadData(IMessage message)
		{
			using (var database = new InsertData(DatabaseConnection))
			{
				database.Dgp = Id;
				database.Mode = (int)message.GetProperty("mode", 0, typeof(int));
				// Tamper is stored as false; no tamper field is read from the message.
				database.Tamper = false;
				database.Sensitivity = (bool)message.GetProperty("sensitivity", 0, typeof(bool));
				database.LongSupervision = ReadSupervisionTime(message, "supervision-time", "long-supervision-minutes");
				database.ShortSupervision = ReadSupervisionTime(message, "short-supervision-hours", "short-supervision-minutes");
				database.SmokeSupervision = ReadSupervisionTime(message, "smoke-supervision-hours", "smoke-supervision-minutes");
				database.DisableJamming = (bool)message.GetProperty("disable-jamming", 0, typeof(bool));
				database.ExecuteNonQuery();
			}
		}

		protected internal override void FobConfigCorrection(IMessage message, int fobIndex)
		{
			message.SetProperty("bs1-type-fob." + fobIndex, 0, 0);
			message.SetProperty("bs1-user-fob." + fobIndex, 0, 65535);
		}

		protected internal override void DownloadData()
		{
			base.DownloadData();

			// After the base download, the strong keys go in a second record, and the DGP must
			// answer with a record ack.
			var command = DgpTransfer.MessageFactory.CreateMessage("advanced-wireless-dgp-strong-keys-fobs:record");
			LoadStrongKeys(command);

			var response = Send(command);
			if (!"wireless-dgp:record-ack".Equals(response.Info.Id))
			{
				var exception = new AtsFaultException("Invalid response for DGP data request.");
				exception.Data.Add("Response", response.Info.Id);
				exception.Data.Add("Received", Utilities.ToString(response));
				throw exception;
			}
		}

		protected internal override void UploadData()
		{
			base.UploadData();

			// A status request is sent before the key request, and its reply is not examined.
			Send(DgpTransfer.MessageFactory.CreateMessage("advanced-wireless-dgp-status:request"));

			var request = DgpTransfer.MessageFactory.CreateMessage("advanced-wireless-dgp-strong-keys-fobs:request");
			var response = Send(request);
			if (!"advanced-wireless-dgp-strong-keys-fobs:record".Equals(response.Info.Id))
			{
				var exception = new AtsFaultException("Invalid response for DGP data request.");
				exception.Data.Add("Response", response.Info.Id);
				exception.Data.Add("Received", Utilities.ToString(response));
				throw exception;
			}
			SaveStrongKeys(response);
		}

		private void LoadStrongKeys(IMessage message)
		{
			// Every fob slot starts at 0, so a fob with no database row is sent as 0; each row
			// then overwrites its own slot by ID_INDEX.
			WirelessDgp.ForEachFob(fobIndex => message.SetProperty("strong-key-fob", fobIndex, 0));

			using (var command = new SelectStrongKeyFobs(DatabaseConnection))
			{
				command.Dgp = Id;
				using (var results = command.ExecuteReader())
				{
					int idIndex = results.GetOrdinal("ID_INDEX");
					int strongKeyIndex = results.GetOrdinal("STRONG_KEY");
					while (results.Read())
					{
						int fobIndex = results.GetInt32(idIndex);
						int strongKey = results.GetInt32(strongKeyIndex);
						message.SetProperty("strong-key-fob", fobIndex, strongKey);
					}
				}
			}
		}

		private void SaveStrongKeys(IMessage message)
		{
			using (var command = new UpdateStrongKeyFob(DatabaseConnection))
			{
				command.Dgp = Id;
				WirelessDgp.ForEachFob(fobIndex =>
				{
					// Every fob slot is written back, including slots the DGP reports as 0.
					int strongKey = (int)message.GetProperty("strong-key-fob", fobIndex, typeof(int));

					command.Index = fobIndex;
					command.StrongKey = strongKey;
					try
					{
						command.ExecuteNonQuery();
					}
					catch (Exception exception)
					{
						// A failing row is tagged with its fob index and passed to Warnings, and
						// the loop goes on with the next fob.
						exception.Data.Add("Fob", fobIndex);
						Warnings(exception);
					}
				});
			}
		}
		
		private class UpdateStrongKeyFob : WirelessDgp.DeviceCommand
		{
			/// <summary>
			/// Storing a strong key also sets SENSOR_TYPE to 1 for that fob row.
			/// </summary>
			private const string CommandText = @"
UPDATE WDGP_FOB SET STRONG_KEY=@KEY, SENSOR_TYPE = 1 WHERE ID_DGP=@DGP AND ID_INDEX=@INDEX;
";

			private readonly DbParameter strongKey;

			internal UpdateStrongKeyFob(DbConnection connection)
				: base(connection)
			{
				// Only the key parameter is added here; Dgp and Index are set through inherited
				// members.
				strongKey = Command.CreateParameter();
				strongKey.ParameterName = "@KEY";
				strongKey.DbType = DbType.Int32;
				Command.Parameters.Add(strongKey);

				Command.CommandText = CommandText;
				Command.Prepare();
			}

			internal int StrongKey { set { strongKey.Value = value; } }
		}
		
		private class SelectStrongKeyFobs : DgpCommand
		{
			/// <summary>
			/// COALESCE makes a fob with no stored key read as 0.
			/// </summary>
			private const string CommandText = @"
SELECT ID_INDEX, COALESCE(STRONG_KEY,0) AS STRONG_KEY FROM WDGP_FOB WHERE ID_DGP=@DGP
";

			internal SelectStrongKeyFobs(DbConnection connection)
				: base(connection)
			{
				Command.CommandText = CommandText;
				Command.Prepare();
			}

			internal DbDataReader ExecuteReader()
			{
				return Command.ExecuteReader();
			}
		}
	}
}
