/*
 * Decides whether the panel and the database are out of step. Check first counts the database's
 * sync flags for each block of the loaded synchronization program, and a block with the wrong
 * count answers true without asking the panel. Otherwise it compares stamps computed from the
 * database with stamps read from the panel. It uses one global request when the program defines
 * one, and per-block stamp requests when it does not. A null result means the panel's stamps could
 * not be read or matched to a block.
 */
using System;
using System.Data;
using System.Data.Common;
using DL500.Panel.Connection.Synchronization;
using Ace;
using Ace.Ats;
using DL500.Api;
using DL500.Panel.Connection.Common;
using DL500.Utilities;
using DL500.Panel.Connection.Synchronization.Program;

namespace DL500.Panel.Connection.Control
{
	internal class SynchronizationRequiredCheck : ISynchronizationRequiredCheck
	{
		private const int ZoneType = 12;
		private const int ZoneExtraType = 13;

		private readonly CommandAndControlSession session;
		private readonly SyncProgram program;

		bool? ISynchronizationRequiredCheck.Check(DbConnection database)
		{
			// A true from the database is final; false passes on to the panel comparison, whose
			// true, false or null is returned as it stands.
			if (CheckDatabase(database))
				return true;

			return CheckPanel(database);
		}

		private SynchronizationRequiredCheck(CommandAndControlSession session, int[] areas)
		{
			this.session = session;
			// The program is loaded once here, and every Check walks the same blocks.
			program = SyncProgram.LoadProgram(session.Panel.SynchronizationProgram);
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal static ISynchronizationRequiredCheck Activator(CommandAndControlSession session, int[] areas)
		{
			return new SynchronizationRequiredCheck(session, areas);
		}

		protected internal void Dispose(bool explicitDispose)
		{ }

		private bool CheckDatabase(DbConnection database)
		{
			using (var command = database.CreateCommand())
			{
				command.CommandText = "SELECT COUNT(*) FROM sync_flag WHERE ID_PANEL=@ID_PANEL AND ID_TYPE=@ID_TYPE AND ID_INDEX BETWEEN @MIN AND @MAX";

				var idPanel = command.CreateParameter();
				idPanel.ParameterName = "@ID_PANEL";
				idPanel.DbType = DbType.Int32;
				idPanel.Value = session.Panel.PanelId;
				command.Parameters.Add(idPanel);

				var idType = command.CreateParameter();
				idType.ParameterName = "@ID_TYPE";
				idType.DbType = DbType.Int32;
				command.Parameters.Add(idType);

				var min = command.CreateParameter();
				min.ParameterName = "@MIN";
				min.DbType = DbType.Int32;
				command.Parameters.Add(min);

				var max = command.CreateParameter();
				max.ParameterName = "@MAX";
				max.DbType = DbType.Int32;
				command.Parameters.Add(max);

				// One prepared command is reused for every block; only the type and range values
				// change between runs.
				command.Prepare();

				for (int index = 0; index < program.Blocks.Count; index++)
				{
					var block = program.Blocks[index];
					idType.Value = block.Kind;
					min.Value = block.Minimum;
					max.Value = block.Maximum;
					int count = (Convert.ToInt32(command.ExecuteScalar()));
					// Each index from Minimum to Maximum needs one flag row, so a block from 1 to
					// 16 must count 16; any other count answers true.
					if (count != block.Maximum - block.Minimum + 1)
						return true;
				}
			}
			return false;
		}

		private bool? CheckPanel(DbConnection database)
		{
			// A program without a global request falls back to per-block panel requests.
			if (program.Global == null)
				return CheckLegacyPanel(database);
			return CheckPanelFast(database);
		}

		private bool? CheckPanelFast(DbConnection database)
		{
			var stamps = new GlobalStampsData();
			try
			{
				var connection = session.Panel;
				IMessage response = connection.EndSend(connection.BeginSend(connection.CreateMessage(program.Global), null));
				foreach (string propertyName in GlobalStampsData.ListProperties())
					stamps.AddData(propertyName, (int)response.GetProperty(propertyName, 0, typeof(int)));
			}
			catch (AtsFaultException)
			{ //global situation not available
				// A fault on the global request yields null, meaning undecided.
				return null;
			}

			foreach (var block in program.Blocks)
			{
				int currentStamp;
				// A block kind that the global reply has no stamp for also yields null.
				if (!stamps.TryGetStamp(block.Kind, out currentStamp))
					return null;

				var databaseStamps = new SynchronizationStampsCollection(block.Minimum, block.Maximum);
				databaseStamps.Load(database, session.Panel.PanelId, block.Kind);
				// The database stamps are folded up to their top level, and the first block at
				// that level must equal the panel's stamp for the kind.
				int level = databaseStamps.CalculateTopLevel();
				int databaseStamp = databaseStamps.CalculateStamp(level, 1);
				if (databaseStamp != currentStamp)
					return true;
			}

			return false;
		}

		private bool? CheckLegacyPanel(DbConnection database)
		{
			var connection = session.Panel;
			// Panels below protocol 16 take the block-by-block path for the two zone kinds below.
			bool useBlockLimitFix = !(connection.Info.PanelVersion.Protocol >= 16);
			try
			{
				foreach (var block in program.Blocks)
				{
					var databaseStamps = new SynchronizationStampsCollection(block.Minimum, block.Maximum);
					databaseStamps.Load(database, session.Panel.PanelId, block.Kind);
					var request = session.Panel.CreateMessage(block.StampRequest);
					// On those panels, zone blocks are compared stamp by stamp instead of through
					// one top-level stamp. continue skips the top-level comparison once they all
					// match, and break falls through to it on newer protocols.
					switch (block.Kind) //force check block by block for faulty block stamping types
					{
						case ZoneType:
							if (useBlockLimitFix)
							{
								request.SetProperty("level", 0, 0);
								for (int index = block.Minimum; index <= block.Maximum; index++)
								{
									request.SetProperty("block", 0, index);
									// At level 0, each panel block stamp must equal the database
									// stamp at the same index; the first mismatch answers true.
									if (databaseStamps[index] != (int)connection.EndSend(connection.BeginSend(request, null)).GetProperty("blockID", 0, typeof(int)))
										return true;
								}
								continue;
							}
							break;

						case ZoneExtraType:
							if (useBlockLimitFix)
							{
								// Zone-extra blocks first compare five level-1 stamps computed
								// from the database, then raw level-0 stamps from 81 up to
								// Maximum.
								request.SetProperty("level", 0, 1);
								for (int index = 1; index <= 5; index++)
								{
									request.SetProperty("block", 0, index);
									int expectedStamp = databaseStamps.CalculateStamp(1, index);
									int actualStamp = (int)connection.EndSend(connection.BeginSend(request, null)).GetProperty("blockID", 0, typeof(int));
									if (expectedStamp != actualStamp)
										return true;
								}

								request.SetProperty("level", 0, 0);
								for (int index = 81; index <= block.Maximum; index++)
								{
									request.SetProperty("block", 0, index);
									if (databaseStamps[index] != (int)connection.EndSend(connection.BeginSend(request, null)).GetProperty("blockID", 0, typeof(int)))
										return true;
								}
								continue;
							}
							break;
					}

					int level = databaseStamps.CalculateTopLevel();
					int stamp = databaseStamps.CalculateStamp(level, 1);

					// A new request is built for the single top-level comparison that every other
					// case reaches.
					request = session.Panel.CreateMessage(block.StampRequest);
					request.SetProperty("level", 0, level);
					request.SetProperty("block", 0, 1);
					int actual = (int)connection.EndSend(connection.BeginSend(request, null)).GetProperty("blockID", 0, typeof(int));
					if (stamp != actual)
						return true;
				}
			}
			catch (AtsFaultException)
			{
				// A fault on any stamp request yields null.
				return null;
			}

			return false;
		}
	}
}
