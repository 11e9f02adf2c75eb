/*
 * Checks how PanelVersion parses "PURPOSE_DDD.PPP.VVVV" text into a purpose and three numeric
 * parts, where "***" stands for a null part. It also checks that malformed text is rejected.
 */
using System;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.Utilities
{
    public class PanelVersionTests
    {
        /// <summary>
        /// Parts are three, three and four digits. ToString gives back the exact input, including
        /// the wildcards.
        /// </summary>
        [Theory]
        [InlineData("MR_015.019.0001", "MR", 15, 19, 1)]
        [InlineData("PR_***.***.***", "PR", null, null, null)]
        [InlineData("MR_003.***.0120", "MR", 3, null, 120)]
        public void PartsAreReadAndWildcardsGiveNull(string text, string purpose, int? database, int? protocol, int? variant)
        {
            var version = new PanelVersion(text);

            Assert.Equal(purpose, version.Purpose);
            Assert.Equal(database, version.Database);
            Assert.Equal(protocol, version.Protocol);
            Assert.Equal(variant, version.Variant);
            Assert.Equal(text, version.ToString());
        }

        /// <summary>
        /// Each case breaks one rule: a two-digit database part, no underscore, a three-digit
        /// variant, an empty purpose, and empty text.
        /// </summary>
        [Theory]
        [InlineData("MR_15.019.0001")]
        [InlineData("MR015.019.0001")]
        [InlineData("MR_015.019.001")]
        [InlineData("_015.019.0001")]
        [InlineData("")]
        public void MalformedVersionIsRejected(string text)
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new PanelVersion(text));
        }

        [Fact]
        public void MissingVersionIsRejected()
        {
            // Null text throws ArgumentNullException, not the out-of-range exception used for
            // malformed text.
            Assert.Throws<ArgumentNullException>(() => new PanelVersion(null));
        }
    }
}
