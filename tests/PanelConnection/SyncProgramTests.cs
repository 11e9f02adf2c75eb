/*
 * Checks that SyncProgram.Load turns synchronisation XML into blocks, messages, deletes and
 * updates, and that the conditions and values it builds give the expected results. Programs with
 * version '1.0' use the newer grammar, programs with no version use the older one, and any other
 * version gives null. Each test parses its own text through the Load helper. Values are then
 * evaluated for a chosen record index through Eval.
 */
using System.IO;
using System.Linq;
using System.Text;
using DL500.Panel.Connection.Synchronization.Program;
using Xunit;

namespace DL500.Tests.PanelConnection
{
    /// <summary>
    /// The synchronisation program loader (SyncProgram.Load) on short programs held here.
    /// </summary>
    public class SyncProgramTests
    {
        /// <summary>
        /// Version '1.0' program whose single block covers every element the tests look at. The
        /// upload has two messages, a delete and an update with two queries. The download has a
        /// query, a delete, and an update guarded by index &lt; 33 that sends index + 100.
        /// </summary>
        internal const string Program = @"<synchronization version='1.0' global='crc.GLOBAL'>
  <sql-template name='drop'><sql>DELETE FROM ZONES WHERE ID_PANEL=@panel AND ID_INDEX=@index</sql><param name='@panel' type='int'/><param name='@index' type='int'/></sql-template>
  <block type='0' min='1' max='40' test='crc.ZONE' title='ZonesDev' shell='dgp' available='available.ZONE' multidelete='mdelete.ZONE'>
    <upload>
      <message id='get' name='select.ZONE'><always/><let name='index'><index/></let></message>
      <message id='more' name='select.ZONE2'><relation type='=='><property id='get' name='ZNA_TYPE' type='int'/><const type='int'>3</const></relation></message>
      <delete><always/><query name='drop'/><param name='@panel'><panel/></param><param name='@index'><index/></param></delete>
      <update><test-property id='get' name='ZNA_NAME' test='!null'/>
        <query>UPDATE ZONES SET ZNA_NAME=@name WHERE ID_INDEX=@index</query>
        <query>INSERT INTO ZONES (ID_INDEX, ZNA_NAME) VALUES (@index, @name)</query>
        <param name='@index'><index/></param><param name='@name'><property id='get' name='ZNA_NAME' type='text'/></param>
      </update>
    </upload>
    <download>
      <query>SELECT ID_INDEX FROM SYNC_STAMP WHERE ID_PANEL=@panel AND ID_INDEX=@index</query><param name='@panel'><panel/></param><param name='@index'><index/></param>
      <delete name='delete.ZONE'><always/><let name='index'><index/></let></delete>
      <update name='update.ZONE'><relation type='&lt;'><index/><const type='int'>33</const></relation>
        <let name='index'><calculate type='+'><index/><const type='int'>100</const></calculate></let>
        <let name='ZNA_NAME'><select name='ID_INDEX' type='int'/></let>
      </update>
    </download>
  </block>
</synchronization>";

        /// <summary>
        /// Loads from a UTF-8 MemoryStream that is disposed when this method returns, so
        /// SyncProgram.Load must have read it all by then.
        /// </summary>
        internal static SyncProgram Load(string text)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                return SyncProgram.Load(stream);
        }

        /// <summary>
        /// Evaluates with an evaluator that is given only the record index and is nested over one
        /// built from two nulls. Every value evaluated here depends only on the index and
        /// constants.
        /// </summary>
        private static object Eval(SyncValue value, int index)
        {
            return value.Eval(new SyncEvaluator(new SyncEvaluator(null, null), index));
        }

        [Fact]
        public void ProgramGivesItsBlocksAndMessages()
        {
            var program = Load(Program);

            Assert.Equal("crc.GLOBAL", program.Global);
            var block = Assert.Single(program.Blocks);
            // Attribute to property mapping: type→Kind, min/max→Minimum/Maximum,
            // test→StampRequest, title, shell 'dgp'→SyncShell.Dgp, available,
            // multidelete→MultiDelete.
            Assert.Equal(new object[] { 0, 1, 40, "crc.ZONE", "ZonesDev", SyncShell.Dgp, "available.ZONE", "mdelete.ZONE" },
                new object[] { block.Kind, block.Minimum, block.Maximum, block.StampRequest, block.Title, block.Shell, block.Available, block.MultiDelete });
            Assert.Equal(new[] { "select.ZONE", "select.ZONE2" }, block.Upload.Messages.Select(m => m.Name));
            // Only the 'get' message has a let, so its Properies holds just 'index'. The 'more'
            // message carries only a relation condition.
            Assert.Equal(new[] { "index" }, block.Upload.Messages[0].Properies.Select(p => p.Name));
            Assert.Single(block.Upload.Deletes);
            // Parameters keep document order, and both queries of the update share them.
            Assert.Equal(new[] { "@index", "@name" }, block.Upload.Updates[0].Parameters.Select(p => p.Name));
            Assert.Equal(new[] { "delete.ZONE" }, block.Download.Deletes.Select(m => m.Name));
            // The download update's lets become Properies in order; the select-based ZNA_NAME is
            // not evaluated here.
            Assert.Equal(new[] { "index", "ZNA_NAME" }, block.Download.Updates[0].Properies.Select(p => p.Name));
        }

        [Theory]
        [InlineData(32, true, 132)]
        [InlineData(33, false, 133)]
        public void DownloadValuesAreEvaluatedForTheRecord(int index, bool sent, int sentIndex)
        {
            var update = Load(Program).Blocks[0].Download.Updates[0];

            // With index 32, 32 < 33 gives true; with index 33 the relation gives false.
            Assert.Equal(sent, Eval(update.When, index));
            // The index value is still computed when the condition is false: 33 + 100 = 133.
            Assert.Equal(sentIndex, Eval(update.Properies[0].Value, index));
        }

        [Fact]
        public void ProgramWithoutVersionIsReadByTheOldGrammarAndDgpKindGetsTheDgpShell()
        {
            // Older grammar with no version attribute. The request's index attribute names the
            // property that carries the record index, and the update's index attribute restricts
            // it to that single record.
            var program = Load(@"<synchronization>
  <block type='3' min='1' max='4' test='crc.DGP' title='DgpDev'>
    <upload><request name='select.DGP' index='dgpIndex'/></upload>
    <download><prepare><sql>SELECT 1</sql></prepare><update name='update.DGP' index='2'/></download>
  </block>
</synchronization>");

            // With no global attribute, Global stays null.
            Assert.Null(program.Global);
            var block = Assert.Single(program.Blocks);
            // No shell attribute is given, yet type 3 yields SyncShell.Dgp.
            Assert.Equal(SyncShell.Dgp, block.Shell);
            Assert.Equal("dgpIndex", block.Upload.Messages[0].Properies[0].Name);
            Assert.Equal(3, Eval(block.Upload.Messages[0].Properies[0].Value, 3));
            // The update applies only where the record index equals 2: index 1 gives false and
            // index 2 gives true.
            Assert.Equal(new object[] { false, true }, new[] { Eval(block.Download.Updates[0].When, 1), Eval(block.Download.Updates[0].When, 2) });
        }

        [Fact]
        public void UnknownVersionGivesNoProgram()
        {
            // An unsupported version is reported by a null program, not by an exception.
            Assert.Null(Load("<synchronization version='2.0'/>"));
        }
    }
}
