using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using Ace;
using Ace.Ats;
using Ace.Communication;
using Ace.Utilities;
using Xunit;

namespace DL500.Tests.Ace
{
    /// <summary>
    /// The panel library against a peer on a real loopback socket.
    /// </summary>
    public class PanelLinkTests
    {
        private static AtsAdvancedPanel Open(LoopbackPeer peer)
        {
            var panel = new AtsAdvancedPanel();
            panel.Open(new TcpCommunicationChannel(peer.Client), true);
            return panel;
        }

        private static IMessage Request(string id)
        {
            return Protocols.GetAts5MessageFactory().CreateMessage(id);
        }

        [Fact]
        public void RequestIsWrittenAndItsReplyRead()
        {
            using (var peer = new LoopbackPeer())
            using (var panel = Open(peer))
            {
                var request = Request("device.getConnect");
                request.SetProperty("userPIN", 0, "12 34");
                request.SetProperty("userAction_CTRL", 0, true);
                // After the request come a timeout and the number of resends: 0 here, and 1 in the
                // resend test below.
                var pending = panel.BeginSend(request, 5000, 0, null, null);
                var line = peer.ReadLine();
                // The reply must echo the request's sequence number, which is taken from the
                // second field of the line.
                var seq = LoopbackPeer.Sequence(line);
                // The fields are the kind Q, the sequence, the target (0 for the panel) and the
                // message id, then tab-separated name#index=type:value; the space goes as %20 and
                // true as b:1.
                Assert.Equal("Q " + seq + " 0 device.getConnect\tuserPIN#0=s:12%2034\tuserAction_CTRL#0=b:1", line);
                // x: carries hex bytes, so 0a0b0c0d0e0f reads as 10 to 15.
                peer.WriteLine("R " + seq + " 0 device.Description\tsysPanelLang#0=i:1\tdevice.name#0=s:Caf%E9\tdevice.FWID_MAC#0=x:0a0b0c0d0e0f");

                var reply = panel.EndSend(pending);
                Assert.Equal("device.Description", reply.Info.Id);
                Assert.Equal(1, reply.GetProperty("sysPanelLang", 0, typeof(int)));
                Assert.Equal(new byte[] { 10, 11, 12, 13, 14, 15 }, reply.GetProperty("device.FWID_MAC", 0, typeof(byte[])));
                // Text is read with the encoding the factory has when it is read.
                reply.Factory.Encoding = Encoding.GetEncoding("iso-8859-1");
                // %E9 is the single byte 0xE9, which is é in ISO-8859-1.
                Assert.Equal("Caf\u00e9", reply.GetProperty("device.name", 0, typeof(string)));
            }
        }

        [Theory]
        [InlineData("0", 23)]
        [InlineData("dgp:2", 21)]
        [InlineData("ras:5", 3)]
        public void FaultReplyGivesItsCode(string target, int code)
        {
            using (var peer = new LoopbackPeer())
            using (var panel = Open(peer))
            {
                // Target "0" is the panel itself, while dgp:2 and ras:5 are devices addressed
                // through it; the target appears as the third field of the request.
                ISender sender = target == "0" ? panel : target == "dgp:2" ? new AtsDgpDevice(panel, 2) : (ISender)new AtsRasDevice(panel, 5);
                var factory = target == "0" ? Protocols.GetAts5MessageFactory() : Protocols.GetAts4000Factory();
                var pending = sender.BeginSend(factory.CreateMessage("version:request-unit"), 5000, 0, null, null);
                var line = peer.ReadLine();
                Assert.Equal(target, line.Split(' ')[2]);
                // A fault line holds F, the sequence, the target, the code and the escaped text;
                // EndSend throws it as AtsFaultException with the text unescaped.
                peer.WriteLine("F " + LoopbackPeer.Sequence(line) + " " + target + " " + code + " FAULT%20TEXT");

                var fault = Assert.Throws<AtsFaultException>(() => sender.EndSend(pending));
                Assert.Equal(code, fault.Code);
                Assert.Equal("FAULT TEXT", fault.Message);
            }
        }

        [Fact]
        public void UnansweredRequestIsSentAgainThenTimesOut()
        {
            using (var peer = new LoopbackPeer())
            using (var panel = Open(peer))
            {
                // With 1 resend the same line is written twice, and no reply to either makes
                // EndSend throw TimeoutException.
                var pending = panel.BeginSend(Request("is.Alive"), 300, 1, null, null);
                var first = peer.ReadLine();
                var second = peer.ReadLine();

                Assert.Throws<TimeoutException>(() => panel.EndSend(pending));
                Assert.Equal(first, second);
                // A timeout leaves the link open, unlike the lost-link cases, where Channel
                // becomes null.
                Assert.NotNull(panel.Channel);
            }
        }

        [Fact]
        public void EventsReachTheListenerInOrder()
        {
            using (var peer = new LoopbackPeer())
            using (var panel = Open(peer))
            {
                var listener = new Listener();
                // Events answer no request, so they carry sequence 0; the event factory is set
                // before they arrive.
                panel.EventMessageFactory = Protocols.GetAts5MessageFactory();
                panel.AddListener(listener);
                peer.WriteLine("E 0 0 msgCOS.ALL\tAPPOBJ_SYS#0=b:1");
                peer.WriteLine("E 0 0 msg.MONITOR\tunique_id#0=i:7");

                IMessage first, second;
                Assert.True(listener.Events.TryTake(out first, 5000));
                Assert.True(listener.Events.TryTake(out second, 5000));
                Assert.Equal("msgCOS.ALL", first.Info.Id);
                Assert.Equal(true, first.GetProperty("APPOBJ_SYS", 0, typeof(bool)));
                Assert.Equal("msg.MONITOR", second.Info.Id);
                // The listener is handed the panel itself as the sender.
                Assert.Same(panel, listener.Device);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LostLinkClosesThePanelAndIsReportedOffline(bool peerCloses)
        {
            using (var peer = new LoopbackPeer())
            using (var panel = Open(peer))
            {
                var listener = new Listener();
                panel.AddListener(listener);
                if (peerCloses)
                {
                    var pending = panel.BeginSend(Request("select.SYS0"), 5000, 0, null, null);
                    peer.ReadLine();
                    // Dropping the link while a request waits fails that request with IOException.
                    peer.Drop();
                    Assert.Throws<IOException>(() => panel.EndSend(pending));
                }
                else
                {
                    // An idle link is pinged; a ping without reply kills it.
                    panel.PingSettings = new PingSettings(200, 200, 0);
                    Assert.EndsWith(" 0 is.Alive", peer.ReadLine());
                }

                bool online;
                Assert.True(listener.States.TryTake(out online, 5000));
                Assert.False(online);
                // Either way the panel closes, the listener is told it is offline, and Channel is
                // null.
                Assert.Null(panel.Channel);
            }
        }

        [Fact]
        public void ExchangeIsEncryptedUnderTheKey()
        {
            var key = AtsAdvancedPanel.MakeEncryptionKey("1234", "5678");
            using (var peer = new LoopbackPeer())
            using (var panel = Open(peer))
            {
                panel.SetEncryptionKey(key);
                var pending = panel.BeginSend(Request("is.Alive"), 5000, 0, null, null);
                var line = peer.ReadLine();
                var seq = LoopbackPeer.Sequence(line);
                // An encrypted line keeps the sequence and target in clear, and its fourth field
                // holds the whole plain line, kind Q included.
                Assert.StartsWith("X " + seq + " 0 ", line);
                Assert.Equal("Q " + seq + " 0 is.Alive", WireCodec.Decrypt(line.Split(' ')[3], key));
                // A reply under another key is not read; the one under the key is.
                peer.WriteLine("X " + seq + " 0 " + WireCodec.Encrypt("R " + seq + " 0 return.bool", new byte[16]));
                peer.WriteLine("X " + seq + " 0 " + WireCodec.Encrypt("R " + seq + " 0 return.void", key));

                Assert.Equal("return.void", panel.EndSend(pending).Info.Id);
            }
        }

        [Fact]
        public void PanelsSharingAChannelGetTheirOwnReplies()
        {
            using (var peer = new LoopbackPeer())
            using (var first = new AtsAdvancedPanel())
            using (var second = new AtsAdvancedPanel())
            {
                var channel = new TcpCommunicationChannel(peer.Client);
                first.Open(channel, false);
                second.Open(channel, false);
                var pendingFirst = first.BeginSend(Request("select.SYS0"), 5000, 0, null, null);
                var seqFirst = LoopbackPeer.Sequence(peer.ReadLine());
                var pendingSecond = second.BeginSend(Request("device.getDescription"), 5000, 0, null, null);
                var seqSecond = LoopbackPeer.Sequence(peer.ReadLine());
                // The replies are written in reverse order, and each panel must still take the one
                // that carries its own sequence.
                peer.WriteLine("R " + seqSecond + " 0 device.Description");
                peer.WriteLine("R " + seqFirst + " 0 return.SYS0");

                Assert.Equal("device.Description", second.EndSend(pendingSecond).Info.Id);
                Assert.Equal("return.SYS0", first.EndSend(pendingFirst).Info.Id);
                // The panels were opened with false, and the test disposes the shared channel
                // itself.
                channel.Dispose();
            }
        }

        /// <summary>
        /// Callbacks may come on a thread other than the test's, so they go into blocking
        /// collections that the test waits on with a timeout.
        /// </summary>
        private sealed class Listener : IEventListener, IConnectionStateListener
        {
            internal readonly BlockingCollection<IMessage> Events = new BlockingCollection<IMessage>();
            internal readonly BlockingCollection<bool> States = new BlockingCollection<bool>();
            internal ISender Device;

            public bool Received(ISender device, IMessage message)
            {
                Device = device;
                Events.Add(message);
                return true;
            }

            public void ConnectionState(ISender device, bool online)
            {
                States.Add(online);
            }
        }
    }
}
