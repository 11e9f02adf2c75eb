/*
 * Holds one integer stamp per synchronized record of a panel and type, and treats these stamps as
 * the bottom level of a tree in which each node groups up to 16 nodes of the level below. Load
 * fills the stamps from SYNC_STAMP, the indexer reads and changes them in memory, and Save writes
 * one of them back. The Calculate methods give the tree's height, the block count of each level, a
 * node's range of children and a node's stamp, which above level 0 AtsAdvancedPanel computes from
 * the whole array.
 */
namespace DL500.Panel.Connection.Synchronization
{
    using System;
    using System.Data.Common;
    using Ace.Ats;

    /// <summary>
    /// A collection of synchronization stamps that can be loaded from and saved to the database.
    /// </summary>
    internal sealed class SynchronizationStampsCollection
    {
        private readonly int[] basicStamps;

        /// <summary>
        /// Only the number of indexes comes from the bounds, while indexing is always relative to
        /// 1: bounds 1 and 100 give 100 slots, and the indexer maps indexes 1 to 100 onto slots 0
        /// to 99.
        /// </summary>
        internal SynchronizationStampsCollection(int minimumIndex, int maximumIndex)
        {
            this.basicStamps = new int[maximumIndex - minimumIndex + 1];
        }

        internal int this[int index]
        {
            get
            {
                return this.basicStamps[index - 1];
            }
            set
            {
                this.basicStamps[index - 1] = value;
            }
        }

        internal int CalculateTopLevel()
        {
            // Counts the base-16 digits of Length - 1, which gives the lowest level whose single
            // block covers every record: 100 stamps give 99, then 6, then 0, so the top level is
            // 2, while a single stamp gives 0.
            int total = this.basicStamps.Length - 1;
            int top = 0;
            while (total > 0)
            {
                top++;
                total /= 0x10;
            }
            return top;
        }

        internal int CalculateMaxBlock(int level)
        {
            // Divides by 16, rounding up, once per level: 100 stamps give 100 blocks at level 0,
            // (100 + 15) / 16 = 7 at level 1 and 1 at level 2.
            int maxBlock = this.basicStamps.Length;
            while (level-- > 0)
            {
                maxBlock += 15;
                maxBlock /= 16;
            }
            return maxBlock;
        }

        internal void Load(DbConnection databaseConnection, int panel, int type)
        {
            using (DbCommand command = databaseConnection.CreateCommand())
            {
                command.CommandText = "SELECT ID_INDEX, ID_STAMP FROM SYNC_STAMP WHERE ID_PANEL=@PANEL AND ID_TYPE=@TYPE";

                DbParameter parameterPanel = command.CreateParameter();
                parameterPanel.ParameterName = "@PANEL";
                parameterPanel.DbType = System.Data.DbType.Int32;
                parameterPanel.Value = panel;
                command.Parameters.Add(parameterPanel);

                DbParameter parameterType = command.CreateParameter();
                parameterType.ParameterName = "@TYPE";
                parameterType.DbType = System.Data.DbType.Int32;
                parameterType.Value = type;
                command.Parameters.Add(parameterType);

                command.Prepare();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    // Each row sets the slot for its 1-based ID_INDEX; slots with no row keep
                    // their current value, which is 0 in a new collection.
                    while (reader.Read())
                    {
                        this.basicStamps[reader.GetInt32(0) - 1] = reader.GetInt32(1);
                    }
                }
            }
        }

        internal void Save(DbConnection databaseConnection, int panel, int type, int index)
        {
            using (DbCommand command = databaseConnection.CreateCommand())
            {
                command.CommandText = "UPDATE sync_stamp SET id_stamp=@STAMP WHERE id_panel=@PANEL AND id_type=@TYPE AND id_index=@INDEX";

                DbParameter parameterPanel = command.CreateParameter();
                parameterPanel.ParameterName = "@PANEL";
                parameterPanel.DbType = System.Data.DbType.Int32;
                parameterPanel.Value = panel;
                command.Parameters.Add(parameterPanel);

                DbParameter parameterType = command.CreateParameter();
                parameterType.ParameterName = "@TYPE";
                parameterType.DbType = System.Data.DbType.Int32;
                parameterType.Value = type;
                command.Parameters.Add(parameterType);

                DbParameter parameterIndex = command.CreateParameter();
                parameterIndex.ParameterName = "@INDEX";
                parameterIndex.DbType = System.Data.DbType.Int32;
                parameterIndex.Value = index;
                command.Parameters.Add(parameterIndex);

                DbParameter parameterStamp = command.CreateParameter();
                parameterStamp.ParameterName = "@STAMP";
                parameterStamp.DbType = System.Data.DbType.Int32;
                parameterStamp.Value = this.basicStamps[index - 1];
                command.Parameters.Add(parameterStamp);

                command.Prepare();
                int updated = command.ExecuteNonQuery();

                // When no row exists yet, the same command and parameters are reused for an
                // INSERT, which is prepared again for the new text.
                if (updated == 0)
                {
                    command.CommandText = "INSERT INTO sync_stamp (id_panel,id_type,id_index,id_stamp) VALUES (@PANEL,@TYPE,@INDEX,@STAMP)";
                    command.Prepare();
                    updated = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A parent block's children are numbered 16 per parent in the level below, so block 2
        /// covers children 17 to 32; the level does not change the first child.
        /// </summary>
        internal int CalculateMinChildIndex(int level, int index)
        {
            return (index - 1) * 0x10 + 1;
        }

        internal int CalculateMaxChildIndex(int level, int index)
        {
            // The last parent's range is cut off at the block count of the level below: with 100
            // stamps, level 1 block 7 covers children 97 to min(112, 100) = 100.
            return Math.Min(index * 0x10, this.CalculateMaxBlock(level - 1));
        }

        internal int CalculateStamp(int level, int block)
        {
            // A level-0 node is one record: the panel gives the record's own stamp for it.
            return level == 0 ? this[block] : AtsAdvancedPanel.CalculateSynchronizationStamp(level, block, this.basicStamps);
        }
    }
}
