using System.Net;
using Ace;
using Ace.Utilities;
using Xunit;

namespace DL500.Tests.Ace
{
    /// <summary>
    /// Messages on the wire: what a request carries and what a decoded reply says of its properties.
    /// </summary>
    public class MessageCodecTests
    {
        [Fact]
        public void RequestPropertiesSurviveTheWire()
        {
            var factory = Protocols.GetAts4000Factory();
            var request = factory.CreateMessage("chiron-vds:record");
            request.Count = 2;
            request.SetProperty("address", 1, IPAddress.Parse("10.0.0.7"));
            request.SetProperty("key", 2, new byte[] { 0, 255 });
            request.SetProperty("port", 2, (short)80);
            // 1L << 40 is 1099511627776, past the Int32 range, so the value must travel as a
            // 64-bit number.
            request.SetProperty("timeStamp", 0, 1L << 40);
            // Tab and % carry meaning in the wire line, so they must be escaped and come back
            // unchanged.
            request.SetProperty("name", 0, "a\tb%c");
            // A null value must decode as null, not as a default 0.
            request.SetProperty("id-zone.1", 0, null);
            // A property that was never set reports AvailableIn on a fresh request.
            Assert.Equal(PropertyStatus.AvailableIn, request.GetPropertyStatus("options.1", 0));

            var copy = WireCodec.DecodeMessage(factory, request.ToString());
            Assert.Equal(2, copy.Count);
            Assert.Equal(IPAddress.Parse("10.0.0.7"), copy.GetProperty("address", 1, typeof(IPAddress)));
            Assert.Equal(new byte[] { 0, 255 }, copy.GetProperty("key", 2, typeof(byte[])));
            // The value is set as a short and read as an int, so reading converts to the type
            // asked for.
            Assert.Equal(80, copy.GetProperty("port", 2, typeof(int)));
            Assert.Equal(1L << 40, copy.GetProperty("timeStamp", 0, typeof(long)));
            Assert.Equal("a\tb%c", copy.GetProperty("name", 0, typeof(string)));
            Assert.Null(copy.GetProperty("id-zone.1", 0, typeof(int)));
            Assert.Equal("text", copy.Info.Properties["name"].Attributes["type"]);
        }

        [Theory]
        [InlineData("blockID", 0, PropertyStatus.Enabled)]
        [InlineData("blockIDM", 2, PropertyStatus.Enabled)]
        [InlineData("options.1", 0, PropertyStatus.Disabled)]
        [InlineData("type-zone.1", 0, PropertyStatus.FaultDefault)]
        [InlineData("APPOBJ_SCHDL_CAL", 0, PropertyStatus.Unsupported)]
        public void DecodedReplyReportsThePropertyStatus(string name, int index, PropertyStatus expected)
        {
            // In this line "n:" with no value gives Disabled, a "!" entry after a value gives
            // FaultDefault, and a name the line lacks gives Unsupported.
            var reply = WireCodec.DecodeMessage(Protocols.GetAts5MessageFactory(),
                "return.BlockId\tblockID#0=i:5\tblockIDM#2=i:9\toptions.1#0=n:\ttype-zone.1#0=i:0\t!type-zone.1#0");
            Assert.Equal(expected, reply.GetPropertyStatus(name, index));
            Assert.Equal(2, reply.Count);
            Assert.False(reply.Valid);
        }
    }
}
