/*
 * Checks that CultureResources.GetString gives null for an unknown key and the text for a known
 * one.
 */
using DL500.Config;
using Xunit;

namespace DL500.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void UnknownKeyGivesNullAndKnownKeyItsText()
        {
            Assert.Null(CultureResources.GetString("NO_SUCH_KEY"));
            Assert.Equal("OK", CultureResources.GetString("OK"));
        }
    }
}
