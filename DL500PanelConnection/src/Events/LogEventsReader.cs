/*
 * Copies the panel's event log into EVENT_LOG within one database transaction. Login needs the
 * log-read action, and PrepareTasks then yields a single ReadEvents task. That task opens the log
 * to learn the count, selects each event by index, skips any whose counter is already stored for
 * this panel, and inserts the rest. It reports progress as per cent of the events read.
 */
using System;
using System.Data;
using System.Data.Common;
using Ace;
using DL500.Api;
using DL500.Config;
using DL500.Panel.Connection.Common;
using DL500.Utilities;

namespace DL500.Panel.Connection.Events
{
	/// <summary>
	/// Session that copies the panel's event log into EVENT_LOG. "open.LOG" gives the number of
	/// stored events, "select.LOG" reads them one by one by index (1 to count), and an event
	/// whose panel counter (unique_id) is already stored for the panel is not stored again.
	/// </summary>
	internal class LogEventsReader : StandardPanelSession
	{
		internal LogEventsReader(DbConnection connection, PanelConnection panel, IProgressIndicator progressIndicator)
			: base(connection, panel, progressIndicator)
		{
		}

		/// <summary>
		/// The details of an event (EXTRA_DATA), or null when the event carries none.
		/// </summary>
		internal static long? GetEventLogDetails(IMessage message)
		{
			// Casting to long? yields null when GetProperty returns null, and the stored value
			// when it returns a boxed long.
			return (long?) message.GetProperty("event_details", 0, typeof(long));
		}

		protected internal override void Login()
		{
			Panel.Login(UserAction.LogRead, "EVENT_LOG_NO_ACCESS");
		}

		protected internal override ProcessTask[] PrepareTasks()
		{
			// A single task does the whole copy, so progress runs from 0 to Total once.
			return new ProcessTask[] { new ReadEvents(Connection, Panel) };
		}

		private class ReadEvents : ProcessTask
		{
			/// <summary>
			/// The number of events is known only once the log is open, so progress is given in
			/// per cent of the events read.
			/// </summary>
			private const int Total = 100;

			private readonly DbConnection connection;
			private readonly PanelConnection panel;

			internal ReadEvents(DbConnection connection, PanelConnection panel)
				: base(Total, CultureResources.GetString("LOG_NAME"))
			{
				this.connection = connection;
				this.panel = panel;
			}

			internal override void Run()
			{
				// The open reply comes first because its count bounds the read loop. A count of 0
				// skips the loop entirely.
				IMessage open = panel.EndSend(panel.BeginSend(panel.CreateMessage("open.LOG")), new string[0]);
				int count = (int) open.GetProperty("count", 0, typeof(int));
				int done = 0;
				// All inserts share one transaction, which is committed only after the last event.
				// An exception leaves the using block before Commit, and the uncommitted
				// transaction is disposed, so none of the rows from this run are kept.
				using (DbTransaction transaction = connection.BeginTransaction())
				using (DbCommand exists = CreateCommand(transaction, "SELECT COUNT(*) FROM EVENT_LOG WHERE ID_PANEL=@ID_PANEL AND COUNTER=@COUNTER"))
				using (DbCommand insert = CreateCommand(transaction, "INSERT INTO EVENT_LOG (ID_PANEL, COUNTER, TIMESTAMP, EVENT_ID, SRC_OBJECT, SRC_ID, CATEGORY, EXTRA_DATA, AREA_INDEX, EVENT_TEXT)"
					+ " VALUES (@ID_PANEL, @COUNTER, @TIMESTAMP, @EVENT_ID, @SRC_OBJECT, @SRC_ID, @CATEGORY, @EXTRA_DATA, @AREA_INDEX, @EVENT_TEXT)"))
				{
					// The panel id is the same for every event, so it is set once. The per-event
					// parameters are kept in locals so the loop only changes their values.
					AddParameter(exists, "@ID_PANEL", DbType.Int32).Value = panel.PanelId;
					DbParameter existsCounter = AddParameter(exists, "@COUNTER", DbType.Int32);
					AddParameter(insert, "@ID_PANEL", DbType.Int32).Value = panel.PanelId;
					DbParameter counter = AddParameter(insert, "@COUNTER", DbType.Int32);
					DbParameter timestamp = AddParameter(insert, "@TIMESTAMP", DbType.DateTime);
					DbParameter eventId = AddParameter(insert, "@EVENT_ID", DbType.Int32);
					DbParameter source = AddParameter(insert, "@SRC_OBJECT", DbType.Int32);
					DbParameter sourceId = AddParameter(insert, "@SRC_ID", DbType.Int32);
					DbParameter category = AddParameter(insert, "@CATEGORY", DbType.Int32);
					DbParameter details = AddParameter(insert, "@EXTRA_DATA", DbType.Int64);
					DbParameter area = AddParameter(insert, "@AREA_INDEX", DbType.Int32);
					DbParameter text = AddParameter(insert, "@EVENT_TEXT", DbType.String);
					// Both commands are prepared once and run once per event.
					exists.Prepare();
					insert.Prepare();

					// One select message is reused for every event, and only its index changes
					// between calls.
					IMessage select = panel.CreateMessage("select.LOG");
					for (int index = 1; index <= count; index++)
					{
						select.SetProperty("index", 0, index);
						IMessage logEvent = panel.EndSend(panel.BeginSend(select), new string[0]);
						int uniqueId = (int) logEvent.GetProperty("unique_id", 0, typeof(int));
						existsCounter.Value = uniqueId;
						// An event whose counter is already stored for this panel, for example
						// from an earlier run, is not inserted but still counts towards progress.
						if (Convert.ToInt32(exists.ExecuteScalar()) == 0)
						{
							counter.Value = uniqueId;
							timestamp.Value = EventLogUtils.DecodeDateTime((long) logEvent.GetProperty("timeStamp", 0, typeof(long)));
							eventId.Value = (int) logEvent.GetProperty("event_ID", 0, typeof(int));
							source.Value = (int) logEvent.GetProperty("event_source", 0, typeof(int));
							sourceId.Value = (int) logEvent.GetProperty("source_ID", 0, typeof(int));
							category.Value = (int) logEvent.GetProperty("logType", 0, typeof(int));
							// The cast to object lets ?? fall back to DBNull when the event
							// carries no details.
							details.Value = (object) GetEventLogDetails(logEvent) ?? DBNull.Value;
							area.Value = logEvent.GetProperty("Area", 0, typeof(int)) ?? DBNull.Value;
							text.Value = logEvent.GetProperty("event_text", 0, typeof(string)) ?? DBNull.Value;
							insert.ExecuteNonQuery();
						}
						// Progress moves by whole per cents of the events read.
						int reached = index * Total / count;
						// With a count of 3, the indexes reach 33, 66 and 100, so the steps are
						// 33, 33 and 34.
						MoveProgress(reached - done);
						done = reached;
					}
					transaction.Commit();
				}
				// This adds whatever is left of Total: zero after a full loop, or all 100 when the
				// count is 0.
				MoveProgress(Total - done);
			}

			private DbCommand CreateCommand(DbTransaction transaction, string text)
			{
				DbCommand command = connection.CreateCommand();
				// Each command is given the transaction explicitly, so its statements run inside
				// it.
				command.Transaction = transaction;
				command.CommandText = text;
				return command;
			}

			private static DbParameter AddParameter(DbCommand command, string name, DbType type)
			{
				DbParameter parameter = command.CreateParameter();
				parameter.ParameterName = name;
				parameter.DbType = type;
				command.Parameters.Add(parameter);
				return parameter;
			}
		}
	}
}
