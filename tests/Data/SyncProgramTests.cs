using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DL500.Panel.Connection.Common;
using DL500.Panel.Connection.Synchronization.Program;
using DL500.Panel.Connection.Users;
using DL500.Utilities.Configuration;
using Xunit;

namespace DL500.Tests.Data
{
    /// <summary>
    /// The synchronisation program and the users program through the parsers of the panel
    /// connection.
    /// </summary>
    public class SyncProgramTests
    {
        [Fact]
        public void ProgramHasOneBlockForEachGlobalStampKindWithATable()
        {
            PanelModelData model = PanelModelData.ValueOf(PanelModel.ATS2000A);
            SyncProgram program = SyncProgram.LoadProgram(model.GetSynchronizationDefinition(model.LatestFirmware));

            GlobalStampsData stamps = new GlobalStampsData();
            foreach (string name in GlobalStampsData.ListProperties())
                stamps.AddData(name, 0);
            int stamp;
            Assert.NotNull(program.Global);
            Assert.All(program.Blocks, block => Assert.True(stamps.TryGetStamp(block.Kind, out stamp), block.Title));
            // Users and user groups go through the users program, so only they lack a block.
            Assert.Equal(GlobalStampsData.ListProperties().Count() - 2, program.Blocks.Select(b => b.Kind).Distinct().Count());
            Assert.All(program.Blocks, block =>
                Assert.Equal(block.Upload.Updates[0].Parameters.Count(p => p.Name != "@panel" && p.Name != "@index"),
                             block.Download.Updates[0].Properies.Count(p => p.Name != "index")));
        }

        [Fact]
        public void UsersProgramReadsEveryGroupAndUser()
        {
            FieldInfo total = typeof(ProcessTaskAllUsersReader).GetField("TotalProgressCount", BindingFlags.NonPublic | BindingFlags.Static);

            // Four fixed steps, the clean-up, 16 user groups and 50 users.
            Assert.Equal(4 + 1 + 16 + 50, total.GetValue(null));
        }
    }
}
