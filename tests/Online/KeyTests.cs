using System;
using Ace.Ats;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.Online
{
    /// <summary>
    /// The panel's encryption key as a host hands it on (the host example's --key), against the
    /// panel stand-in.
    /// </summary>
    public class KeyTests
    {
        [Fact]
        public void AfterAKeyChangeAHostStartedLaterConnectsOnlyWithTheKey()
        {
            OnlineSystem.Run(SyncTests.NewPanel, system =>
            {
                system.AddOnline();
                system.Control.ChangeEncryptionKey(1, EncryptionKeysTypes.Physical, "first", "second", null, null);
                // A host started later: the system opened and activated again.
                system.Editor.Close();
                system.Editor = system.Api.OpenSystem(system.Database.Path, null, 1);
                system.Control = system.Editor.ActivateSystem(system);

                AtsFaultException refused = Assert.Throws<AtsFaultException>(() => system.Control.ReadLogEvents(1, system));
                system.Key = BitConverter.ToString(AtsAdvancedPanel.MakeEncryptionKey("first", "second")).Replace("-", "");
                system.Control.ReadLogEvents(1, system);

                Assert.Equal(2, refused.Code);
            });
        }
    }
}
