/*
 * Runs two online scenarios through OnlineSystem.Run on a newly set-up panel. The first checks
 * that CreateOnlinePanel refuses a wrong PIN and leaves PANELS empty, and then that AddOnline
 * succeeds. The second adds the panel, restarts it with a user on it and transfers users with the
 * panel as master. It then opens the editor window and clicks the upload menu item on the user
 * list of its user tab.
 */
using System.Linq;
using System.Windows.Forms;
using DL500.Api;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;
using static DL500.Tests.Host.HostJobTests;
using static DL500.Tests.Host.WindowUsersReportsTests;

namespace DL500.Tests.Online
{
    /// <summary>
    /// Adding a panel online and the window's users upload, as the host runs them against the
    /// panel stand-in.
    /// </summary>
    public class UsersAndAddTests
    {
        [Fact]
        public void PanelRefusedForAWrongPinIsNotAddedAndTheRightPinAddsIt()
        {
            OnlineSystem.Run(SyncTests.NewPanel, system =>
            {
                IDeviceDiscoveryData info = system.Api.Discover(system.Dial(), OnlineSystem.Timeout, 0);

                // -1 is what CreateOnlinePanel returns for the refused PIN "9999"; the count of
                // zero that follows checks that nothing reached PANELS before the real add.
                Assert.Equal(-1, system.Editor.CreateOnlinePanel(info, system.Dial(), "9999", OnlineSystem.Timeout, 0, system, true));

                Assert.Equal(0, system.Sql("SELECT COUNT(*) FROM PANELS"));
                system.AddOnline();
            });
        }

        [Fact]
        public void WindowUploadOfUsersShowsTheUsersRead()
        {
            OnlineSystem.Run(SyncTests.NewPanel, system =>
            {
                system.AddOnline();
                system.RestartPanel(SyncTests.AddUser);
                system.Control.TransferUsersData(1, SynchronizeMaster.Panel, system);
                Form window = (Form)system.Editor;
                window.Show();
                TabControl tabs = Find<TabControl>(window, "treeTabControl");
                // The page is picked by its Tag, not its caption; Single throws if no page, or
                // more than one, carries "userTree".
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => (string)page.Tag == "userTree");
                ListView users = Controls(tabs.SelectedTab).OfType<ListView>().Single();

                Click(users, "cmiUpload");

                // The window must survive the upload, and the list must then show users 1 and 2.
                Assert.False(window.IsDisposed);
                Assert.Equal("1,2", Shown(users));
            });
        }
    }
}
