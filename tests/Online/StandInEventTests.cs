using System.Linq;
using System.Windows.Forms;
using DL500.Utilities;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;
using static DL500.Tests.Host.HostJobTests;

namespace DL500.Tests.Online
{
    /// <summary>
    /// The panel stand-in's own events (a zone isolated through command and control) read into
    /// the database and shown in the window's event log.
    /// </summary>
    public class StandInEventTests
    {
        [Fact]
        public void ZoneIsolatedShowsInTheEventLogWithItsTypeAndCategory()
        {
            OnlineSystem.Run("<panel model='ATS1000A'><block kind='0'><record index='1' stamp='1'/></block></panel>", system =>
            {
                system.Editor.CreatePanel();
                system.Control.StartCommandAndControl(1, new RecordingObserver());
                using (var control = system.Control.BeginControl<IControlZone>(1, "UGP_ISOLATE"))
                    Assert.True(control.Isolate(1));
                system.Control.StopCommandAndControl(1);
                system.Control.ReadLogEvents(1, system);

                Form window = (Form)system.Editor;
                window.Show();
                TabControl tabs = Find<TabControl>(window, "treeTabControl");
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => (string)page.Tag == "eventLog");
                ListView log = Controls(tabs.SelectedTab).OfType<ListView>().Single();
                ListViewItem isolated = log.Items[0];

                Assert.Equal(1, log.VirtualListSize);
                Assert.Equal("Zone isolated", isolated.SubItems[2].Text);
                Assert.Equal("Information", isolated.SubItems[6].Text);
            });
        }
    }
}
