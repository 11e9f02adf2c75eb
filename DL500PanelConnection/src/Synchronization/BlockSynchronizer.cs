/*
 * Synchronizes one block of indexed panel records with the database by comparing a tree of
 * synchronization stamps, then moving only the records that differ. Prepare builds one
 * BlockSynchronizer per block of the loaded sync program, and the nested Task classes are
 * progress-reporting steps that share its state. CollectingSynctronizationData fills
 * databaseModified from sync_flag rows and panelModified from stamp mismatches, and
 * CollectingAvailableData reads which objects exist on the panel. PreparingData turns those flags
 * into one transfer per index by transfer mode, and it must run before TransferDeletedData and
 * TransferModifiedData, which read the transfer list it creates. After a record is written,
 * Updated saves its stamp and makes sure a sync_flag row exists, so the record counts as unchanged
 * next time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

using Ace;

using DL500.Config;
using DL500.Panel.Connection.Common;
using DL500.Panel.Connection.Synchronization.Program;

namespace DL500.Panel.Connection.Synchronization
{
	internal class BlockSynchronizer : IDisposable
	{
		#region Tasks

		/// <summary>
		/// Base for the synchronization steps: it ties a progress total and a localized caption
		/// (prefix plus block title) to the shared BlockSynchronizer.
		/// </summary>
		internal abstract class Task : ProcessTask
		{
			protected internal readonly BlockSynchronizer BlockSynchronizer;

			internal Task(int totalProgress, BlockSynchronizer blockSynchronizer, string prefix) :
				base(totalProgress, CultureResources.GetString(prefix + blockSynchronizer.Title))
			{
				this.BlockSynchronizer = blockSynchronizer;
			}

			/// <summary>
			/// One progress unit per index, inclusive of both ends; for example Minimum 1 and
			/// Maximum 40 give 40.
			/// </summary>
			protected internal static int SimpleTotalProgress(BlockSynchronizer blockSynchronizer)
			{
				return blockSynchronizer.Block.Maximum - blockSynchronizer.Block.Minimum + 1;
			}

			/// <summary>
			/// Calls the action for every index from Minimum up to Maximum and advances progress by
			/// one after each, which matches SimpleTotalProgress.
			/// </summary>
			protected internal void RunSimple(Action<int> action)
			{
				for (int index = BlockSynchronizer.Block.Minimum; index <= BlockSynchronizer.Block.Maximum; index++)
				{
					action(index);
					MoveProgress(1);
				}
			}

			/// <summary>
			/// Same as RunSimple but walks from Maximum down to Minimum.
			/// </summary>
			protected internal void RunSimpleReverse(Action<int> action)
			{
				for (int index = BlockSynchronizer.Block.Maximum; index >= BlockSynchronizer.Block.Minimum; index--)
				{
					action(index);
					MoveProgress(1);
				}
			}
		}

		/// <summary>
		/// Finds which records changed on either side: database changes come from sync_flag rows,
		/// and panel changes from comparing the panel's stamps against locally computed ones, level
		/// by level from the top of the stamp tree.
		/// </summary>
		internal class CollectingSynctronizationData : Task
		{
			/// <summary>
			/// Optional stamps already read for all blocks; when present, the top-level stamp may
			/// be taken from it instead of asking the panel.
			/// </summary>
			private GlobalStampsData topLevelStamps;

			internal CollectingSynctronizationData(BlockSynchronizer blockSynchronizer, GlobalStampsData topLevelStamps): 
				base(CalculateTotalProgress(blockSynchronizer), blockSynchronizer, "SYNCHRONIZATION_COLLECTING_DATA_FOR_")
			{
				this.topLevelStamps = topLevelStamps;
			}

			/// <summary>
			/// The order matters: stamps must be loaded before the comparison, since CalculateStamp
			/// works from the loaded values.
			/// </summary>
			internal override void Run()
			{
				LoadModifiedDbData();
				LoadSynchronizationStamps();
				// With preloaded top-level stamps, the run-based comparison is used, which asks
				// the panel for several stamps per request; otherwise one stamp is requested per
				// node.
				if (topLevelStamps != null)
				{
					UploadSynchronizationStampRuns(this.BlockSynchronizer.stamps.CalculateTopLevel(), 1);
				} else {
					UploadSynchronizationStamps(this.BlockSynchronizer.stamps.CalculateTopLevel(), 1);
				}
			}

			/// <summary>
			/// Counts one unit for each of the two load steps and one for the single top-level node
			/// at index 1; the loop then adds the number of child nodes at each lower level, so the
			/// total equals every node a full descent could visit.
			/// </summary>
			private static int CalculateTotalProgress(BlockSynchronizer blockSynchronizer)
			{
				// Loads modified / deleted data. Loads stamps.
				int c = 3;
				int l = blockSynchronizer.stamps.CalculateTopLevel();
				int i = 1;
				int j = i;
				while (l > 0)
				{
					// i and j track the outermost descendants of the top node, so each pass widens
					// the range to the whole child level below.
					i = blockSynchronizer.stamps.CalculateMinChildIndex(l, i);
					j = blockSynchronizer.stamps.CalculateMaxChildIndex(l, j);

					c += j - i + 1;

					l--;
				}

				return c;
			}

			/// <summary>
			/// databaseModified starts as true for every index; each sync_flag row for this panel
			/// and block kind clears its flag, so only indices without a row count as changed in
			/// the database.
			/// </summary>
			private void LoadModifiedDbData()
			{
				using (DbCommand loadSyncFlags = BlockSynchronizer.evaluator.DatabaseConnection.CreateCommand())
				{
					loadSyncFlags.CommandText = "SELECT id_index FROM sync_flag WHERE id_panel=@ID_PANEL AND id_type=@ID_TYPE";

					DbParameter paramIdPanel = loadSyncFlags.CreateParameter();
					paramIdPanel.ParameterName = "@ID_PANEL";
					paramIdPanel.DbType = DbType.Int32;
					paramIdPanel.Value = BlockSynchronizer.Panel.PanelId;
					loadSyncFlags.Parameters.Add(paramIdPanel);

					DbParameter paramIdType = loadSyncFlags.CreateParameter();
					paramIdType.ParameterName = "@ID_TYPE";
					paramIdType.DbType = DbType.Int32;
					paramIdType.Value = BlockSynchronizer.Block.Kind;
					loadSyncFlags.Parameters.Add(paramIdType);

					loadSyncFlags.Prepare();
					using (DbDataReader read = loadSyncFlags.ExecuteReader())
					{
						while (read.Read())
						{
							BlockSynchronizer.databaseModified[read.GetInt32(0)] = false;
						}
					}
				}

				MoveProgress(1);
			}

			private void LoadSynchronizationStamps()
			{
				BlockSynchronizer.stamps.Load(BlockSynchronizer.evaluator.DatabaseConnection, BlockSynchronizer.Panel.PanelId, BlockSynchronizer.Block.Kind);
				MoveProgress(1);
			}

			/// <summary>
			/// Compares one node of the stamp tree: on a match, the whole subtree is skipped and
			/// progress advances by the subtree's node count (the same count CalculateTotalProgress
			/// includes), so the bar still reaches its total.
			/// </summary>
			private void UploadSynchronizationStamps(int level, int index)
			{
				int newStamp = BlockSynchronizer.RequestSynchronizationStamp(level, index);
				if (BlockSynchronizer.stamps.CalculateStamp(level, index) == newStamp)
				{
					int moveProgressLen = 1;
					int i1 = index;
					int i2 = index;
					while (level > 0)
					{
						i1 = BlockSynchronizer.stamps.CalculateMinChildIndex(level, i1);
						i2 = BlockSynchronizer.stamps.CalculateMaxChildIndex(level, i2);

						moveProgressLen += i2 - i1 + 1;

						level--;
					}
					MoveProgress(moveProgressLen);
				}
				else
				{
					MoveProgress(1);

					// At the leaf level, the panel's stamp is kept for later saving and the record
					// is marked as changed on the panel.
					if (level == 0)
					{
						BlockSynchronizer.stamps[index] = newStamp;
						BlockSynchronizer.panelModified[index] = true;
					}
					else
					{
						// Otherwise, the comparison descends into each child of the node one level
						// down.
						int i1 = BlockSynchronizer.stamps.CalculateMinChildIndex(level, index);
						int i2 = BlockSynchronizer.stamps.CalculateMaxChildIndex(level, index);
						level--;
						for (int i = i1; i <= i2; i++)
						{
							UploadSynchronizationStamps(level, i);
						}
					}
				}
			}

			/// <summary>
			/// Run-based form of UploadSynchronizationStamps: one request returns stamps for
			/// consecutive nodes starting at index, and each one is compared in turn.
			/// </summary>
			private void UploadSynchronizationStampRuns(int level, int index)  // New level supported
			{
				int[] newLevelStamps = null;

				int topLevel = BlockSynchronizer.stamps.CalculateTopLevel();
				// Only the top level can use a preloaded stamp, and only if topLevelStamps holds
				// one for this block kind; that yields a run of length one.
				if (topLevel == level)
				{
					int levelStamps;
					if (topLevelStamps.TryGetStamp(BlockSynchronizer.Block.Kind, out levelStamps))
					{
						newLevelStamps = new int[] { levelStamps };
					}
					else
					{
						newLevelStamps = BlockSynchronizer.RequestSynchronizationStamps(level, index);
					}
				}
				else
				{
					newLevelStamps = BlockSynchronizer.RequestSynchronizationStamps(level, index);
				}

				// Limits the run to nodes that exist at this level: from index through
				// CalculateMaxBlock(level), so extra stamps in the response are ignored.
				int totalChildrenCount = BlockSynchronizer.stamps.CalculateMaxBlock(level) + 1 - index;
				int lower = Math.Min(newLevelStamps.Length, totalChildrenCount);
				for (int i = 0; i < lower; i++)
				{
					int ind = index + i;
					int newStamp = newLevelStamps[i];
					if (BlockSynchronizer.stamps.CalculateStamp(level, ind) == newStamp)
					{
						// A matching stamp skips the node and all its descendants, advancing
						// progress by their total count as in the single-stamp version.
						int moveProgressLen = 1;
						int i1 = ind;
						int i2 = ind;
						int childLevel = level;
						while (childLevel > 0)
						{
							i1 = BlockSynchronizer.stamps.CalculateMinChildIndex(childLevel, i1);
							i2 = BlockSynchronizer.stamps.CalculateMaxChildIndex(childLevel, i2);

							moveProgressLen += i2 - i1 + 1;

							childLevel--;
						}
						MoveProgress(moveProgressLen);
					}
					else
					{
						if (level == 0)
						{
							BlockSynchronizer.stamps[ind] = newStamp;
							BlockSynchronizer.panelModified[ind] = true;
						}
						else
						{
							int i1 = BlockSynchronizer.stamps.CalculateMinChildIndex(level, ind);
							int i2 = BlockSynchronizer.stamps.CalculateMaxChildIndex(level, ind);
							// Starts one child-level request every 16 child indices; each request
							// compares as many consecutive stamps as the panel returns, capped at
							// the end of that level.
							for (int child = i1; child <= i2; child += 16)
							{
								UploadSynchronizationStampRuns(level - 1, child);
							}
						}

					}
				}
			}
		}

		/// <summary>
		/// Decides, for each index, whether the record goes to the panel (DataUpload), comes from
		/// it (DataDownload), or is left alone (null entry), based on the transfer mode and the two
		/// modified flags.
		/// </summary>
		internal class PreparingData : Task
		{
			internal PreparingData(BlockSynchronizer blockSynchronizer) :
				base(SimpleTotalProgress(blockSynchronizer), blockSynchronizer, "SYNCHRONIZATION_PREPARING_DATA_FOR_")
			{
			}

			internal override void Run()
			{
				// Loads block-level cache variables into the evaluator before any SyncEvaluator
				// copies are made for single records.
				BlockSynchronizer.LoadCache();

				// A new transfer list replaces any earlier one; indices that get no transfer stay
				// null and are skipped by the transfer tasks.
				BlockSynchronizer.transfer = new ModifiedList<DataTransfer>(BlockSynchronizer.Block.Minimum, BlockSynchronizer.Block.Maximum);

				RunSimple(GetTransferActionBuilder());
			}

			private Action<int> GetTransferActionBuilder()
			{
				switch (BlockSynchronizer.TransferMode)
				{
				// None leaves every entry null, so nothing is transferred.
				case DataTransferMode.None: return PrepareEmptyTransfer;
				case DataTransferMode.SynchronizePanelMaster: return PrepareSynchronizeUpload;
				case DataTransferMode.SynchronizeDownloaderMaster: return PrepareSynchronizeDownload;
				case DataTransferMode.FastUpload: return PrepareFastUpload;
				case DataTransferMode.FastDownload: return PrepareFastDownload;
				case DataTransferMode.FullUpload: return PrepareFullUpload;
				case DataTransferMode.FullDownload: return PrepareFullDownload;
				default: throw new NotSupportedException("Not supported data transfer mode.");
				}
			}

			private void PrepareEmptyTransfer(int i)
			{
			}

			private void PrepareSynchronizeDownload(int i)
			{
				// In this mode a database change wins over a panel change to the same record. If
				// Shell is not None, unchanged records are uploaded as well.
				if (BlockSynchronizer.databaseModified[i])
				{
					SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
					BlockSynchronizer.transfer[i] = new DataDownload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Download);
				}
				else if (BlockSynchronizer.panelModified[i] || BlockSynchronizer.Shell != SyncShell.None)
				{
					SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
					BlockSynchronizer.transfer[i] = new DataUpload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Upload);
				}
			}

			private void PrepareFastDownload(int i)
			{
				// Any change on either side, or a Shell other than None, sends the record as a
				// download.
				if (BlockSynchronizer.databaseModified[i] || BlockSynchronizer.panelModified[i] || BlockSynchronizer.Shell != SyncShell.None)
				{
					SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
					BlockSynchronizer.transfer[i] = new DataDownload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Download);
				}
			}

			private void PrepareFullDownload(int i)
			{
				SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
				BlockSynchronizer.transfer[i] = new DataDownload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Download);
			}

			/// <summary>
			/// Here a panel change wins over a database change to the same record; if neither side
			/// changed, a Shell other than None still uploads the record.
			/// </summary>
			private void PrepareSynchronizeUpload(int i)
			{
				if (BlockSynchronizer.panelModified[i])
				{
					SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
					BlockSynchronizer.transfer[i] = new DataUpload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Upload);
				}
				else if (BlockSynchronizer.databaseModified[i])
				{
					SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
					BlockSynchronizer.transfer[i] = new DataDownload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Download);
				}
				else if (BlockSynchronizer.Shell != SyncShell.None)
				{
					SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
					BlockSynchronizer.transfer[i] = new DataUpload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Upload);
				}
			}

			/// <summary>
			/// Any change on either side sends an upload; a Shell other than None uploads unchanged
			/// records as well.
			/// </summary>
			private void PrepareFastUpload(int i)
			{
				if (BlockSynchronizer.databaseModified[i] || BlockSynchronizer.panelModified[i])
				{
					SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
					BlockSynchronizer.transfer[i] = new DataUpload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Upload);
				}
				else if (BlockSynchronizer.Shell != SyncShell.None)
				{
					SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
					BlockSynchronizer.transfer[i] = new DataUpload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Upload);
				}
			}

			/// <summary>
			/// Full modes build a transfer for every index, ignoring the modified flags.
			/// </summary>
			private void PrepareFullUpload(int i)
			{
				SyncEvaluator evaluator = new SyncEvaluator(BlockSynchronizer.evaluator, i);
				BlockSynchronizer.transfer[i] = new DataUpload(BlockSynchronizer, evaluator, BlockSynchronizer.Block.Upload);
			}
		}

		/// <summary>
		/// Removes records whose prepared transfer is marked Deleted, either one at a time or in
		/// groups of 16 when the block defines a multi-delete message.
		/// </summary>
		internal class TransferDeletedData : Task
		{
			internal TransferDeletedData(BlockSynchronizer blockSynchronizer) :
				base(SimpleTotalProgress(blockSynchronizer), blockSynchronizer, "SYNCHRONIZATION_DELETING_DATA_FROM_")
			{
			}

			internal override void Run()
			{
				if (BlockSynchronizer.IsMultiDeleteSupported)
				{
					DeleteDataInMultiMode();
				}
				else
				{
					DeleteDataInClassicMode();
				}
			}

			/// <summary>
			/// Only transfers flagged Deleted are processed here; the others are left for
			/// TransferModifiedData.
			/// </summary>
			private void DeleteDataInClassicMode()
			{
				RunSimpleReverse(delegate(int i)
				{
					DataTransfer dataTransfer = BlockSynchronizer.transfer[i];
					if (dataTransfer != null)
					{
						if (dataTransfer.Deleted)
						{
							dataTransfer.Process();
						}
					}
				});
			}

			private void DeleteDataInMultiMode()
			{
				// Number of groups of 16, rounded up; with Minimum 1 and Maximum 40 it gives
				// (40-1+16)/16 = 3 groups: 1–16, 17–32 and 33–40.
				int maxBlocks = (BlockSynchronizer.Block.Maximum - BlockSynchronizer.Block.Minimum + 16) / 16;
				for (int i = 0; i < maxBlocks; i++)
				{
					// Calculates a bitmask of deleted objects (in block of 16)
					int maskFirstIndex = i * 16 + BlockSynchronizer.Block.Minimum;
					// The last group is cut at Maximum, so it may hold fewer than 16 indices.
					int maskLastIndex = Math.Min(maskFirstIndex + 16 - 1, BlockSynchronizer.Block.Maximum);
					int objectBitmask = 0;
					for (int j = maskFirstIndex; j <= maskLastIndex; j++)
					{
						DataTransfer dataTransfer = BlockSynchronizer.transfer[j];
						// Objects the panel does not report as available get no bit, so no delete
						// is sent for them.
						if (dataTransfer != null && dataTransfer.Deleted && BlockSynchronizer.IsObjectAvailable(j))
						{
							// Bit position is the offset within the group; index 19 in the group
							// starting at 17 sets bit 2, value 4.
							objectBitmask |= 1 << (j - maskFirstIndex);
						}
						MoveProgress(1);
					}
					// Groups with no deletions send no message, though their progress was already
					// counted.
					if (objectBitmask != 0)
					{
						BlockSynchronizer.SendMultiDeleteMessage(maskFirstIndex, objectBitmask);
					}
				}
			}
		}

		/// <summary>
		/// Processes every prepared transfer that is not a deletion.
		/// </summary>
		internal class TransferModifiedData : Task
		{
			internal TransferModifiedData(BlockSynchronizer blockSynchronizer) :
				base(SimpleTotalProgress(blockSynchronizer), blockSynchronizer, "SYNCHRONIZATION_MODIFYING_DATA_IN_")
			{
			}

			internal override void Run()
			{
				RunSimple(delegate(int i)
				{
					DataTransfer dataTransfer = BlockSynchronizer.transfer[i];
					if (dataTransfer != null)
					{
						if (dataTransfer.Deleted == false)
						{
							// For an object the panel does not report as available, DeleteMissing
							// is tried first; if it returns true, the record is only marked as
							// updated, otherwise it is processed normally.
							if (!BlockSynchronizer.IsObjectAvailable(i))
							{
								if (dataTransfer.DeleteMissing())
								{
									BlockSynchronizer.Updated(i);
								}
								else
								{
									dataTransfer.Process();
								}
							}
							else
							{
								dataTransfer.Process();
							}
						}
					}
				});
			}
		}

		// Added for database independence.
		private abstract class SyncCommand : BaseSqlCommand
		{
			/// <summary>
			/// Panel and kind are set once per synchronizer; only the index changes between
			/// executions.
			/// </summary>
			private readonly DbParameter panel;
			private readonly DbParameter kind;
			private readonly DbParameter index;

			internal SyncCommand(DbConnection connection): base(connection)
			{
				this.panel = Command.CreateParameter();
				this.kind = Command.CreateParameter();
				this.index = Command.CreateParameter();

				this.panel.ParameterName = "@PANEL";
				this.kind.ParameterName = "@KIND";
				this.index.ParameterName = "@INDEX";

				this.panel.DbType = DbType.Int32;
				this.kind.DbType = DbType.Int32;
				this.index.DbType = DbType.Int32;

				Command.Parameters.Add(this.panel);
				Command.Parameters.Add(this.kind);
				Command.Parameters.Add(this.index);
			}

			internal int Panel
			{
				set { this.panel.Value = value; }
			}

			internal int Kind
			{
				set { this.kind.Value = value; }
			}

			internal int Index
			{
				set { this.index.Value = value; }
			}
		}

		private sealed class CheckSync : SyncCommand
		{
			private const string CommandText =
				@"
SELECT COUNT(*) FROM SYNC_FLAG WHERE ID_PANEL=@PANEL AND ID_TYPE=@KIND AND ID_INDEX=@INDEX
";

			internal CheckSync(DbConnection connection) : base(connection)
			{
				Command.CommandText = CommandText;
				Command.Prepare();
			}

			/// <summary>
			/// COUNT(*) greater than zero means a sync_flag row already exists for the current
			/// panel, kind and index.
			/// </summary>
			internal bool ExecuteScalar()
			{
				int value = Convert.ToInt32(Command.ExecuteScalar(), CultureInfo.InvariantCulture);
				return value != 0;
			}
		}

		private sealed class InsertSync : SyncCommand
		{
			private const string CommandText =
				@"
INSERT INTO SYNC_FLAG (ID_PANEL,ID_TYPE,ID_INDEX) VALUES (@PANEL, @KIND, @INDEX)
";

			internal InsertSync(DbConnection connection) : base(connection)
			{
				Command.CommandText = CommandText;
				Command.Prepare();
			}

			/// <summary>
			/// The affected-row count is converted but not used.
			/// </summary>
			internal void ExecuteNonQuery()
			{
				Convert.ToInt32(Command.ExecuteNonQuery());
			}
		}

		/// <summary>
		/// Single-step task that reads the panel's availability bitset.
		/// </summary>
		internal class CollectingAvailableData : Task
		{
			internal CollectingAvailableData(BlockSynchronizer blockSynchronizer) :
				base(1, blockSynchronizer, "AVAILABLE_COLLECTING_DATA_FOR_")
			{
			}

			internal override void Run()
			{
				BlockSynchronizer.LoadAvailableData();
				MoveProgress(1);
			}
		}

		#endregion

		/// <summary>
		/// Holds no entries in this class; nothing here reads or writes it.
		/// </summary>
		private readonly Dictionary<string, object> cache = new Dictionary<string, object>();

		internal readonly Action<Exception> Warnings;
		internal readonly PanelConnection Panel;
		internal readonly SyncBlock Block;

		private readonly CheckSync checkSyncCommand;
		private readonly InsertSync insertSyncCommand;

		/// <summary>
		/// Reused stamp request message; its level and block properties are overwritten for each
		/// request, under a lock.
		/// </summary>
		private readonly Ace.IMessage crcMessage;
		private readonly Ace.IMessage availableMessage;

		private readonly DataTransferMode transferMode;

		private readonly SynchronizationStampsCollection stamps;
		private readonly SyncEvaluator evaluator;
		/// <summary>
		/// One bit per object, true by default; index n maps to bit n - 1, so indices are expected
		/// to start at 1.
		/// </summary>
		private readonly BitArray availableObjects;
		/// <summary>
		/// Both flag lists cover Minimum..Maximum: databaseModified defaults to true (changed until
		/// a sync_flag row says otherwise), panelModified to false (unchanged until a stamp
		/// differs).
		/// </summary>
		private readonly ModifiedList<bool> databaseModified;
		private readonly ModifiedList<bool> panelModified;
		/// <summary>
		/// Null until PreparingData runs.
		/// </summary>
		private ModifiedList<DataTransfer> transfer;

		private BlockSynchronizer(SyncEvaluator evaluator, Action<Exception> warnings, DbConnection session, PanelConnection panelConnection, SyncBlock block, DataTransferMode transferMode)
		{
			this.evaluator = evaluator;
			this.Warnings = warnings;
			this.Panel = panelConnection;
			this.Block = block;

			this.stamps = new SynchronizationStampsCollection(block.Minimum, block.Maximum);
			this.databaseModified = new ModifiedList<bool>(block.Minimum, block.Maximum, true);
			this.panelModified = new ModifiedList<bool>(block.Minimum, block.Maximum, false);

			this.crcMessage = panelConnection.CreateMessage(block.StampRequest);
			this.checkSyncCommand = new CheckSync(session);
			this.checkSyncCommand.Panel = panelConnection.PanelId;
			this.checkSyncCommand.Kind = block.Kind;
			this.insertSyncCommand = new InsertSync(session);
			this.insertSyncCommand.Panel = panelConnection.PanelId;
			this.insertSyncCommand.Kind = block.Kind;

			this.transferMode = transferMode;
			// Without an Available message name, no availability request is possible and every
			// object counts as available.
			this.availableMessage = !string.IsNullOrEmpty(block.Available) ? panelConnection.CreateMessage(block.Available) : null;
			this.availableObjects = new BitArray(block.Maximum, true);
		}

		/// <summary>
		/// The finalizer passes false, so the commands are released only through an explicit
		/// Dispose.
		/// </summary>
		~BlockSynchronizer()
		{
			Dispose(false);
		}

		internal SyncShell Shell
		{
			get { return Block.Shell; }
		}

		internal string Title
		{
			get { return Block.Title; }
		}

		internal bool AreAvailableObjectsSupported
		{
			get { return availableMessage != null; }
		}

		internal bool IsMultiDeleteSupported
		{
			get { return !string.IsNullOrEmpty(Block.MultiDelete); }
		}

		internal DataTransferMode TransferMode
		{
			get { return transferMode; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Loads the panel's sync program once, fills a base evaluator with the program-wide
		/// caches, and gives each block its own evaluator built from that base, so block-level
		/// caches loaded later stay per block.
		/// </summary>
		internal static BlockSynchronizer[] Prepare(Action<Exception> warnings, DbConnection session, PanelConnection panelConnection, DataTransferMode transferMode)
		{
			SyncProgram program = SyncProgram.LoadProgram(panelConnection.SynchronizationProgram);
			SyncEvaluator baseEvaluator = new SyncEvaluator(session, panelConnection);
			baseEvaluator.LoadVariables(program.Caches);
			IList<SyncBlock> blocks = program.Blocks;
			BlockSynchronizer[] result = new BlockSynchronizer[blocks.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new BlockSynchronizer(new SyncEvaluator(baseEvaluator), warnings, session, panelConnection, blocks[i], transferMode);
			}
			return result;
		}

		internal void LoadCache()
		{
			evaluator.LoadVariables(Block.Caches);
		}

		/// <summary>
		/// Classifies each index by which side changed it; the returned list stays null when no
		/// record differs, so callers must expect null.
		/// </summary>
		internal SynchronizeReport Report()
		{
			ModifiedList<RecordChangedStatus> modified = null;
			for (int i = Block.Minimum; i <= Block.Maximum; i++)
			{
				bool localModified = databaseModified[i];
				bool remoteModified = panelModified[i];
				RecordChangedStatus recordStatus = RecordChangedStatus.Normal;
				if (localModified != false && remoteModified != false)
				{
					recordStatus = RecordChangedStatus.Both;
				}
				else if (localModified != false)
				{
					recordStatus = RecordChangedStatus.Database;
				}
				else if (remoteModified != false)
				{
					recordStatus = RecordChangedStatus.Panel;
				}
				if (recordStatus != RecordChangedStatus.Normal)
				{
					if (modified == null)
					{
						modified = new ModifiedList<RecordChangedStatus>(Block.Minimum, Block.Maximum, RecordChangedStatus.Normal);
					}
					modified[i] = recordStatus;
				}
			}
			return new SynchronizeReport(Block.Kind, modified);
		}

		/// <summary>
		/// Saves the in-memory stamp for the index to the database and ensures a sync_flag row,
		/// which makes LoadModifiedDbData treat the record as unchanged next time.
		/// </summary>
		internal void Updated(int index)
		{
			stamps.Save(evaluator.DatabaseConnection, Panel.PanelId, Block.Kind, index);
			UpdateSync(index);
		}

		/// <summary>
		/// Stores the stamp reported by the panel first, so the following save writes that value.
		/// </summary>
		internal void Updated(int index, int stamp)
		{
			stamps[index] = stamp;
			Updated(index);
		}

		private bool IsObjectAvailable(int index)
		{
			if (availableMessage == null)
			{
				return true;
			}
			return availableObjects[index - 1];
		}

		/// <summary>
		/// The lock keeps concurrent callers from mixing up the level and block properties of the
		/// shared message; the send is synchronous, since EndSend is called on BeginSend's result
		/// at once.
		/// </summary>
		private int RequestSynchronizationStamp(int level, int index)
		{
			int blockID;
			lock (crcMessage)
			{
				crcMessage.SetProperty("level", 0, level);
				crcMessage.SetProperty("block", 0, index);
				Ace.IMessage response = Panel.EndSend(Panel.BeginSend(crcMessage));
				blockID = (int) response.GetProperty("blockID", 0, typeof(int));
			}
			return blockID;
		}

		/// <summary>
		/// The byte array is read bit by bit through BitArray; objects beyond the bits returned are
		/// marked unavailable, and extra bits past Maximum are ignored.
		/// </summary>
		private void LoadAvailableData()
		{
			Ace.IMessage response = Panel.EndSend(Panel.BeginSend(availableMessage));
			byte[] bitset = (byte[]) response.GetProperty("bitset", 0, typeof(byte[]));
			BitArray bits = new BitArray(bitset);
			int lower = Math.Min(bits.Count, Block.Maximum);
			int i = 0;
			for (; i < lower; i++)
			{
				availableObjects[i] = bits[i];
			}
			for (; i < Block.Maximum; i++)
			{
				availableObjects[i] = false;
			}
		}

		/// <summary>
		/// Sends one delete for a group of up to 16 objects; the response holds one new stamp per
		/// position, read as blockIDM numbered from 1.
		/// </summary>
		private void SendMultiDeleteMessage(int firstIndex, int bitMask)
		{
			Ace.IMessage request = Panel.CreateMessage(Block.MultiDelete);
			request.SetProperty("block", 0, firstIndex);
			request.SetProperty("objectBitmask", 0, bitMask);
			Ace.IMessage response = Panel.EndSend(Panel.BeginSend(request));
			for (int i = 0; i < response.Count; i++)
			{
				// Only positions that were requested are saved, and positions at or beyond the
				// response count are not updated.
				if ((bitMask & (1 << i)) != 0)
				{
					int blockID = (int) response.GetProperty("blockIDM", i + 1, typeof(int));
					Updated(firstIndex + i, blockID);
				}
			}
		}

		/// <summary>
		/// Returns every blockIDM value in the response in order; property numbering starts at 1,
		/// array positions at 0.
		/// </summary>
		private int[] RequestSynchronizationStamps(int level, int index)
		{
			lock (crcMessage)
			{
				crcMessage.SetProperty("level", 0, level);
				crcMessage.SetProperty("block", 0, index);
				Ace.IMessage response = Panel.EndSend(Panel.BeginSend(crcMessage));
				int[] newStamps = new int[response.Count];
				for (int i = 1; i <= response.Count; i++)
				{
					newStamps[i - 1] = (int) response.GetProperty("blockIDM", i, typeof(int));
				}
				return newStamps;
			}
		}

		/// <summary>
		/// Inserts a sync_flag row only when none exists, so repeated updates of the same index
		/// leave a single row.
		/// </summary>
		private void UpdateSync(int index)
		{
			checkSyncCommand.Index = index;
			if (!checkSyncCommand.ExecuteScalar())
			{
				insertSyncCommand.Index = index;
				insertSyncCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Only the prepared database commands are released; nothing is done when called from the
		/// finalizer.
		/// </summary>
		private void Dispose(bool explicitDispose)
		{
			if (explicitDispose)
			{
				checkSyncCommand.Dispose();
				insertSyncCommand.Dispose();
			}
		}
	}
}
