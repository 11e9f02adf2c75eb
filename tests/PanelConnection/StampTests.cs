/*
 * Sets up 40 zone records whose stamps both the database and a FakePanel hold, with the panel
 * differing at 5 and 33 and sync flags missing at 20 and 33. crc.ZONE requests are answered by
 * computing tree stamps from the panel's array. Some tests check the shape of the
 * SynchronizationStampsCollection tree directly. The rest build a BlockSynchronizer through its
 * non-public constructor from the first block of SyncProgramTests.Program and run its collecting
 * step, plus the preparing step for modes. They then inspect the report, the requests sent and the
 * private transfer list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ace;
using Ace.Ats;
using DL500.Panel.Connection.Common;
using DL500.Panel.Connection.Synchronization;
using DL500.Panel.Connection.Synchronization.Program;
using Xunit;

namespace DL500.Tests.PanelConnection
{
    /// <summary>
    /// The stamp tree: which records differ between the database and the panel, and what the
    /// block synchroniser then chooses to do with each.
    /// </summary>
    public class StampTests : IDisposable
    {
        /// <summary>
        /// With 40 records the tree has levels 0 to 2 holding 40, 3 and 1 nodes.
        /// </summary>
        private const int Records = 40;
        private readonly PanelDatabase database = new PanelDatabase();
        private readonly FakePanel panel = new FakePanel();
        private readonly int[] panelStamps = new int[Records];
        private readonly DL500.Panel.Connection.PanelConnection connection;

        /// <summary>
        /// Zones 1..40: the database holds stamp 100+i for each; the panel differs at 5 and 33;
        /// the database has changed 20 and 33 (no sync flag).
        /// </summary>
        public StampTests()
        {
            for (int i = 1; i <= Records; i++)
            {
                database.Execute(string.Format("INSERT INTO SYNC_STAMP (ID_PANEL, ID_TYPE, ID_INDEX, ID_STAMP) VALUES ({0}, 0, {1}, {2})", database.PanelId, i, 100 + i));
                // Leaving out the SYNC_FLAG row is what marks 20 and 33 as changed in the
                // database.
                if (i != 20 && i != 33)
                    database.Execute(string.Format("INSERT INTO SYNC_FLAG (ID_PANEL, ID_TYPE, ID_INDEX) VALUES ({0}, 0, {1})", database.PanelId, i));
                panelStamps[i - 1] = 100 + i;
            }
            // 999 and 777 differ from the database's 105 and 133, so the panel has changed 5 and
            // 33.
            panelStamps[5 - 1] = 999;
            panelStamps[33 - 1] = 777;
            // Only crc.ZONE is answered with stamps; everything else gets return.void.
            panel.Answer = request => request.Info.Id == "crc.ZONE" ? StampReply(request) : null;
            connection = panel.Connect(database.PanelId);
        }

        public void Dispose()
        {
            connection.Dispose();
            database.Dispose();
        }

        /// <summary>
        /// The stamp of the node asked for (blockID) and of the nodes that follow it on its level,
        /// up to 16 (blockIDM); on level 0 the record's own stamp.
        /// </summary>
        private IMessage StampReply(IMessage request)
        {
            int level = (int)request.GetProperty("level", 0, typeof(int));
            int block = (int)request.GetProperty("block", 0, typeof(int));
            IMessage reply = panel.Reply("return.BlockId", "blockID", Stamp(level, block));
            // Clips the list at the level's last node: level 0, block 17 gives min(32, 40) = 32,
            // so 16 stamps for records 17 to 32; level 1, block 3 gives min(18, 3) = 3, so one
            // stamp.
            int last = Math.Min(block + 15, new SynchronizationStampsCollection(1, Records).CalculateMaxBlock(level));
            for (int node = block; node <= last; node++)
                reply.SetProperty("blockIDM", node - block + 1, Stamp(level, node));
            // Count is set to the number of blockIDM entries, indexed from 1.
            reply.Count = last - block + 1;
            return reply;
        }

        private int Stamp(int level, int node)
        {
            // Upper levels use the panel's own formula over the whole array, so a node changes
            // whenever any record under it does.
            return level == 0 ? panelStamps[node - 1] : AtsAdvancedPanel.CalculateSynchronizationStamp(level, node, panelStamps);
        }

        private BlockSynchronizer Synchronizer(DataTransferMode mode, bool shell)
        {
            // Removing shell='dgp' gives the variant without a shell; with it, the mode test
            // expects every record the database did not change to be uploaded.
            string program = shell ? SyncProgramTests.Program : SyncProgramTests.Program.Replace(" shell='dgp'", string.Empty);
            SyncBlock block = SyncProgramTests.Load(program).Blocks[0];
            // Single requires exactly one non-public instance constructor.
            ConstructorInfo constructor = typeof(BlockSynchronizer).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single();
            // Any warning is rethrown, so it fails the test.
            Action<Exception> warnings = exception => { throw exception; };
            return (BlockSynchronizer)constructor.Invoke(new object[] { new SyncEvaluator(database.Connection, connection), warnings, database.Connection, connection, block, mode });
        }

        private static string Requested(string body)
        {
            IMessage request = WireCodecDecode(body);
            // Gives "level/block", such as "0/17" for record 17.
            return request.GetProperty("level", 0, typeof(int)) + "/" + request.GetProperty("block", 0, typeof(int));
        }

        private static IMessage WireCodecDecode(string body)
        {
            return global::Ace.Utilities.WireCodec.DecodeMessage(Protocols.GetAts5MessageFactory(), body);
        }

        [Theory]
        [InlineData(1, 0, "1")]
        [InlineData(16, 1, "16 1")]
        [InlineData(17, 2, "17 2 1")]
        [InlineData(40, 2, "40 3 1")]
        [InlineData(257, 3, "257 17 2 1")]
        public void TreeHasOneLevelPerHexDigitAndSixteenNodesPerParent(int records, int topLevel, string nodesPerLevel)
        {
            var stamps = new SynchronizationStampsCollection(1, records);

            Assert.Equal(topLevel, stamps.CalculateTopLevel());
            Assert.Equal(nodesPerLevel, string.Join(" ", Enumerable.Range(0, topLevel + 1).Select(stamps.CalculateMaxBlock)));
        }

        [Fact]
        public void ChildrenOfTheLastNodeEndWithTheLevelBelow()
        {
            var stamps = new SynchronizationStampsCollection(1, Records);

            // Level-1 node 2 covers records 17 to 32; node 3 starts at 33 but stops at 40, where
            // level 0 ends, not at 48.
            Assert.Equal(new[] { 17, 32 }, new[] { stamps.CalculateMinChildIndex(1, 2), stamps.CalculateMaxChildIndex(1, 2) });
            Assert.Equal(new[] { 33, 40 }, new[] { stamps.CalculateMinChildIndex(1, 3), stamps.CalculateMaxChildIndex(1, 3) });
        }

        [Fact]
        public void ChangedRecordChangesOnlyTheNodesAboveIt()
        {
            var stamps = new SynchronizationStampsCollection(1, Records);
            for (int i = 1; i <= Records; i++)
                stamps[i] = 100 + i;
            var before = new[] { stamps.CalculateStamp(2, 1), stamps.CalculateStamp(1, 1), stamps.CalculateStamp(1, 2), stamps.CalculateStamp(1, 3) };

            // Record 20 lies under level-1 node 2 (records 17 to 32), so only that node and the
            // root should change.
            stamps[20] = 5;

            Assert.Equal(new[] { false, true, false, true }, new[] {
                stamps.CalculateStamp(1, 1) != before[1], stamps.CalculateStamp(1, 2) != before[2],
                stamps.CalculateStamp(1, 3) != before[3], stamps.CalculateStamp(2, 1) != before[0] });
        }

        [Theory]
        [InlineData(false, 28)]
        [InlineData(true, 3)]
        public void WalkFindsTheRecordsThatDifferAndSkipsEqualNodes(bool globalStamps, int requests)
        {
            GlobalStampsData global = null;
            if (globalStamps)
            {
                global = new GlobalStampsData();
                // The global root stamp is computed from the panel's array, the same value the
                // panel reports for 2/1.
                global.AddData("zone", AtsAdvancedPanel.CalculateSynchronizationStamp(2, 1, panelStamps));
            }
            using (BlockSynchronizer synchronizer = Synchronizer(DataTransferMode.None, false))
            {
                new BlockSynchronizer.CollectingSynctronizationData(synchronizer, global).Run();

                var report = synchronizer.Report();
                Assert.Equal(0, report.RecordType);
                // Record 5 differs only on the panel, 20 only lacks its flag, and 33 does both.
                Assert.Equal("5:Panel 20:Database 33:Both", string.Join(" ", report.GetItems().Select(item => item.Index + ":" + item.Status)));
            }
            var asked = panel.Requests.Select(Requested).ToList();
            Assert.Equal(requests, asked.Count);
            // Records 17 to 32 are never asked for at level 0: their level-1 node matches, and 20
            // is found from its missing flag rather than from the panel.
            Assert.DoesNotContain(asked, node => node.StartsWith("0/") && int.Parse(node.Substring(2)) > 16 && int.Parse(node.Substring(2)) < 33);
        }

        [Fact]
        public void EqualStampsAndFlagsGiveAnEmptyReport()
        {
            // With the panel stamps back at 105 and 133 and flags added for 20 and 33, nothing
            // differs, and only the root 2/1 is asked for.
            panelStamps[5 - 1] = 105;
            panelStamps[33 - 1] = 133;
            // INSERT ... SELECT takes the id of the one panel in PANELS.
            database.Execute("INSERT INTO SYNC_FLAG (ID_PANEL, ID_TYPE, ID_INDEX) SELECT ID_PANEL, 0, 20 FROM PANELS");
            database.Execute("INSERT INTO SYNC_FLAG (ID_PANEL, ID_TYPE, ID_INDEX) SELECT ID_PANEL, 0, 33 FROM PANELS");
            using (BlockSynchronizer synchronizer = Synchronizer(DataTransferMode.None, false))
            {
                new BlockSynchronizer.CollectingSynctronizationData(synchronizer, null).Run();

                Assert.Equal(0, synchronizer.Report().Count);
            }
            Assert.Equal(new[] { "2/1" }, panel.Requests.Select(Requested));
        }

        /// <summary>
        /// U: the record is read from the panel, D: written to the panel, '.': left alone
        /// (records 1 to 40; the panel changed 5 and 33, the database 20 and 33).
        /// </summary>
        [Theory]
        [InlineData("None", false, "........................................")]
        [InlineData("SynchronizePanelMaster", false, "....U..............D............U.......")]
        [InlineData("SynchronizeDownloaderMaster", false, "....U..............D............D.......")]
        [InlineData("FastUpload", false, "....U..............U............U.......")]
        [InlineData("FastDownload", false, "....D..............D............D.......")]
        [InlineData("SynchronizePanelMaster", true, "UUUUUUUUUUUUUUUUUUUDUUUUUUUUUUUUUUUUUUUU")]
        public void ModeChoosesTheTransferOfEachRecord(string mode, bool shell, string transfers)
        {
            using (BlockSynchronizer synchronizer = Synchronizer((DataTransferMode)Enum.Parse(typeof(DataTransferMode), mode), shell))
            {
                new BlockSynchronizer.CollectingSynctronizationData(synchronizer, null).Run();
                new BlockSynchronizer.PreparingData(synchronizer).Run();

                // transfer is a private field, so it is read by reflection; it is indexed by
                // record number from 1 to 40.
                var chosen = (ModifiedList<DataTransfer>)typeof(BlockSynchronizer).GetField("transfer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(synchronizer);
                Assert.Equal(transfers, new string(Enumerable.Range(1, Records).Select(i => chosen[i] is DataUpload ? 'U' : chosen[i] is DataDownload ? 'D' : '.').ToArray()));
            }
        }

        [Fact]
        public void GlobalStampsAreReadByNameIntoTheirBlockKinds()
        {
            var names = GlobalStampsData.ListProperties().ToArray();
            // Each name in ListProperties is answered with 1000 plus its position, so every stamp
            // can be traced back to its name.
            panel.Answer = request => panel.Reply("return.GLOBAL", names.SelectMany((name, i) => new object[] { name, 1000 + i }).ToArray());
            var data = new GlobalStampsData();

            new GlobalStamps(connection, "crc.GLOBAL", data).Run();

            int stamp;
            Assert.Equal(new[] { "crc.GLOBAL" }, panel.Requests);
            Assert.Equal(19, names.Length);
            Assert.Equal(1000 + Array.IndexOf(names, "user"), data.TopUser);
            Assert.Equal(1000 + Array.IndexOf(names, "user-group"), data.TopUserGroup);
            // Type 0, the type the SYNC_STAMP rows above use for zones, maps to the "zone" stamp;
            // type 4 gets no stamp.
            Assert.True(data.TryGetStamp(0, out stamp));
            Assert.Equal(1000 + Array.IndexOf(names, "zone"), stamp);
            Assert.False(data.TryGetStamp(4, out stamp));
        }
    }
}
