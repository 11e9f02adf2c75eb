/*
 * Checks that Manager.GetPanelModel reads the model, firmware version and language from
 * panel-template XML. A built-in template (true) is read without a dbversion attribute. A custom
 * template (false) needs a numeric dbversion and otherwise throws FileLoadException.
 */
using System.IO;
using DL500.Panel.Template;
using Xunit;

namespace DL500.Tests.Utilities
{
    public class PanelTemplateTests
    {
        /// <summary>
        /// A null dbVersion leaves the dbversion attribute out entirely.
        /// </summary>
        private static string Template(string dbVersion, string language)
        {
            return "<panel-template" + (dbVersion == null ? "" : " dbversion=\"" + dbVersion + "\"") + "><record name=\"PANELS\">" +
                   "<field name=\"ID_MODEL\">ATS2000A</field><field name=\"ID_FIRMWARE\">MR_015.019.0001</field>" +
                   "<field name=\"SYO_LANG\">" + language + "</field></record></panel-template>";
        }

        [Theory]
        [InlineData("3", 3)]
        [InlineData("", -1)]
        public void BuiltInTemplateGivesItsPanelModel(string language, int expected)
        {
            // Protocol 19 is the middle part of MR_015.019.0001. An empty SYO_LANG gives -1 and
            // "3" gives 3.
            var data = new Manager(null, 1, 1).GetPanelModel(new StringReader(Template(null, language)), true);

            Assert.Equal("ATS2000A", data.Model);
            Assert.Equal("MR_015.019.0001", data.Version);
            Assert.Equal(19, data.PanelVersion.Protocol);
            Assert.Equal(expected, data.Language);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("abc")]
        [InlineData("+5")]
        public void CustomTemplateNeedsANumericVersion(string dbVersion)
        {
            // A missing dbversion, letters, or a leading plus sign all throw; "+5" is rejected
            // even though int.Parse would accept it.
            Assert.Throws<FileLoadException>(() =>
                new Manager(null, 1, 1).GetPanelModel(new StringReader(Template(dbVersion, "3")), false));
        }
    }
}
