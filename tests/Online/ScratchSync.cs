using DL500.Api;
using Xunit;
namespace DL500.Tests.Online
{
    public class ScratchSync
    {
        [Fact]
        public void Scratch()
        {
            OnlineSystem.Run("<panel serial='0000000ABCDE'/>", system =>
            {
                var ch = system.Panel.Dial();
                IDeviceDiscoveryData info = system.Api.Discover(ch, 5000, 0);
                Assert.Equal(1, system.Editor.CreateOnlinePanel(info, ch, "1234", 5000, 0, system, false));
                system.Control.SetUser(1, "1234");
                system.Control.Connect(1, ch, 5000, 0);
                try { system.Control.Synchronize(1, SynchronizeMaster.Database, system, true); }
                catch (System.Exception e) { System.Console.WriteLine("XXX " + e); throw; }
            });
        }
    }
}
