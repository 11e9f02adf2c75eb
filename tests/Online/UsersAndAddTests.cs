using DL500.Api;
using Xunit;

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

                Assert.Equal(-1, system.Editor.CreateOnlinePanel(info, system.Dial(), "9999", OnlineSystem.Timeout, 0, system, true));

                Assert.Equal(0, system.Sql("SELECT COUNT(*) FROM PANELS"));
                system.AddOnline();
            });
        }
    }
}
