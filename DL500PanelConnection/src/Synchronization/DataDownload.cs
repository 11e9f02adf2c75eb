/*
 * Downloads one database record to the panel as a sequence of messages. The constructor loads
 * cache variables into the evaluator and runs the program's query. If the query returns a row,
 * PrepareCommands builds messages from the update program while the reader is bound to the
 * evaluator; if it returns no row, it builds them from the delete program with no reader. Process
 * sends the prepared messages in order and keeps the block id from the last reply. After an update
 * it runs a follow-up transfer for the parent's shell type, then reports the record index and
 * block id to the parent.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using DL500.Panel.Connection.Dgp;
using DL500.Panel.Connection.Dialer;
using DL500.Panel.Connection.Synchronization.Program;
using Ace;

namespace DL500.Panel.Connection.Synchronization
{
	class DataDownload : DataTransfer
	{
		/// <summary>
		/// Shared by construction and Process: it evaluates the program's expressions and supplies
		/// the DatabaseConnection and RecordIndex used by the shell transfers.
		/// </summary>
		readonly SyncEvaluator evaluator;
		readonly IList<SyncMessage> program;
		readonly bool delete;
		readonly KeyValuePair<SyncMessage, IMessage>[] messages;

		internal DataDownload(
			BlockSynchronizer parent,
			SyncEvaluator evaluator,
			SyncDownload program)
			: base(parent)
		{
			// Cache variables are loaded before the query command is prepared, so they are in
			// place when the query and its parameters are set up.
			evaluator.LoadVariables(program.Caches);
			this.evaluator = evaluator;
			var command = evaluator.PrepareCommand(program.Query);
			evaluator.SetupCommand(command, program.Query.Parameters);
			// Only the first row is read. All messages are built inside this block, because the
			// reader is disposed when the block ends.
			using (var reader = command.ExecuteReader())
			{
				// The choice between Updates and Deletes, and the value that Deleted returns, both
				// depend only on whether the query returned a row.
				if (reader.Read())
				{
					delete = false;
					this.program = program.Updates;
					messages = PrepareCommands(reader);
				}
				else
				{
					delete = true;
					this.program = program.Deletes;
					messages = PrepareCommands(null);
				}
			}
		}

		internal override bool Deleted
		{
			get
			{
				return delete;
			}
		}

		internal override void Process()
		{
			// If no message is sent, blockId stays 0, and that value reaches Parent.Updated.
			int blockId = 0; // last update wins
			for (var index = 0; index < messages.Length; index++)
			{
				// Each message is sent and awaited before the next one, so the panel receives them
				// in program order.
				var response = EndSend(BeginSend(messages[index].Value, null));
				blockId = (int)response.GetProperty("blockID", 0, typeof(int));
			}
			// Shell follow-ups run only after updates, never after a delete.
			if (!delete)
			{
				switch (Parent.Shell)
				{
					case SyncShell.None:
						break;
					case SyncShell.Dgp:
						// Each shell branch attaches the record index to the exception and passes
						// it to Warnings instead of rethrowing it, so Parent.Updated still runs.
						try
						{
							DgpTransfer.ValueOf(Parent.Warnings, evaluator.DatabaseConnection, Parent.Panel, evaluator.RecordIndex)
								.Download();
						}
						catch (Exception e)
						{
							e.Data.Add("DGP Index", evaluator.RecordIndex);
							Parent.Warnings.Invoke(e);
						}
						break;
					case SyncShell.Ras:
						try
						{
							RasTypeDetector.Detect(Parent.Warnings, evaluator.DatabaseConnection, Parent.Panel, evaluator.RecordIndex);
						}
						catch (Exception e)
						{
							e.Data.Add("RAS Index", evaluator.RecordIndex);
							Parent.Warnings.Invoke(e);
						}
						break;
					case SyncShell.Dialer:
						try
						{
							var dialer = new DialerTransfer(
								Parent.Warnings,
								evaluator.DatabaseConnection,
								Parent.Panel,
								evaluator.RecordIndex
							);
							dialer.Download();
						}
						catch (Exception e)
						{
							e.Data.Add("DIALER Index", evaluator.RecordIndex);
							Parent.Warnings.Invoke(e);
						}
						break;
				}
			}
			Parent.Updated(evaluator.RecordIndex, blockId);
		}

		internal override bool DeleteMissing()
		{
			// Always false for a download.
			return false;
		}

		/// <summary>
		/// Evaluates the program against the evaluator and returns the messages whose When
		/// condition holds, keeping program order.
		/// </summary>
		KeyValuePair<SyncMessage, IMessage>[] PrepareCommands(DbDataReader reader)
		{
#pragma warning disable 612
			// The capacity is program.Count, an upper bound, because skipped messages are not
			// added.
			var queue = new List<KeyValuePair<SyncMessage, IMessage>>(program.Count);
#pragma warning restore 612
			try
			{
				// The reader is bound only while expressions are evaluated. The finally block
				// clears it even when evaluation throws, so the evaluator never holds a disposed
				// reader.
				evaluator.DataReader = reader;
				foreach (var syncMessage in program)
				{
					// When must evaluate to a bool, or the cast throws. A false result drops the
					// whole message.
					if ((bool)syncMessage.When.Eval(evaluator) == false)
						continue;

					var message = CreateMessage(syncMessage.Name);
					foreach (var syncParameter in syncMessage.Properies)
					{
						var value = syncParameter.Value.Eval(evaluator);
						try
						{
							switch (message.GetPropertyStatus(syncParameter.Name, 0))
							{
								case PropertyStatus.AvailableIn:
								case PropertyStatus.ReadOnly:
									// Assign properties to panel query
									message.SetProperty(syncParameter.Name, 0, value);
									continue;

								// For Skip, the value is still evaluated but discarded.
								case PropertyStatus.Skip:
									continue;

								default:
									// NotSupportedException is not among the caught types, so it
									// leaves PrepareCommands and therefore the constructor.
									throw new NotSupportedException();
							}
						}
						catch (NullReferenceException e)
						{
							// In each catch, the failure is reported with the message name,
							// property name and value, and the loop moves on, so the message is
							// still queued without that property.
							e.Data.Add("Info", "Unable to setup property in NAce message.");
							e.Data.Add("message", syncMessage.Name);
							e.Data.Add("property", syncParameter.Name);
							e.Data.Add("value", value != null ? value.ToString() : "NULL");
							Parent.Warnings.Invoke(e);
						}
						catch (ArgumentException e)
						{
							e.Data.Add("Info", "Unable to setup property in NAce message.");
							e.Data.Add("message", syncMessage.Name);
							e.Data.Add("property", syncParameter.Name);
							e.Data.Add("value", value != null ? value.ToString() : "NULL");
							Parent.Warnings.Invoke(e);
						}
						catch (IndexOutOfRangeException e)
						{
							e.Data.Add("Info", "XML driver error for NAce message.");
							e.Data.Add("message", syncMessage.Name);
							e.Data.Add("property", syncParameter.Name);
							e.Data.Add("value", value != null ? value.ToString() : "NULL");
							Parent.Warnings.Invoke(e);
						}
					}
					queue.Add(new KeyValuePair<SyncMessage, IMessage>(syncMessage, message));
				}
			}
			finally
			{
				evaluator.DataReader = null;
			}
			return queue.ToArray();
		}
	}
}
