/*
 * Opens temporary databases with each DBCreationDisposition and checks the result. A new database
 * must reopen at version 21 with every table empty, and an older one must be brought up to 21 by
 * UpdateExisting. OpenAlways must create a missing file. Unusable databases and a bad password
 * must be refused with the localised message for their case. TempDatabase gives the file path and
 * opens, creates-and-changes and queries the database.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using DL500.Config;
using DL500.DB;
using DL500.DB.SqlServerCE;
using Xunit;

namespace DL500.Tests.Database
{
    public class DBProviderTests
    {
        /// <summary>
        /// This recreates CHIRON with one column. It is refused by OpenExisting and upgraded by
        /// UpdateExisting.
        /// </summary>
        private const string OldChiron = "DROP TABLE CHIRON; CREATE TABLE CHIRON (ID_CP_COMMPATH int)";

        [Fact]
        public void CreateNewGivesADatabaseThatOpenExistingOpensWithEveryTable()
        {
            using (TempDatabase database = new TempDatabase())
            {
                // The database is created with a password containing a space, closed, and reopened
                // with the same password.
                database.Open(DBCreationDisposition.CreateNew, "se cret").Close();
                DBProvider provider = database.Open(DBCreationDisposition.OpenExisting, "se cret");

                Assert.Equal(21, TempDatabase.Scalar(provider, "SELECT VERSION FROM CONFIG"));
                // Each table must exist and be empty, or the COUNT fails or differs.
                foreach (string table in new[] { "SYSTEMS", "PANELS", "ZONES", "AREAS", "RASES", "DGPS", "WDGP_GENERAL",
                    "WDGP_ZONE", "WDGP_FOB", "OUTPUTS", "PANELUSERS", "USER_GROUPS", "CONDITION_FILTERS", "CENTRAL_STATIONS",
                    "ACCOUNTS", "COMMUNICATION_PATHS", "CHIRON", "PC_CONNECTION", "PC_CP", "TRIGGERS", "CALENDARS",
                    "EXCEPTIONS", "REL_CALENDAR_EXCEPTION", "ACTIONS", "ACTION_LISTS", "REL_CALENDAR_ACTION", "REL_CALENDAR_ACTION_LIST",
                    "REL_EXCEPTION_ACTION", "REL_EXCEPTION_ACTION_LIST", "REL_LIST_ACTION", "FUNCTIONS", "SIA_EVENTS",
                    "CS_SIA_EVENT", "SYNC_FLAG", "SYNC_STAMP", "EVENT_LOG", "AreasUserGroups", "FiltersUserGroups",
                    "UsersUsersGroups", "AreasRASA_ARVIEW", "AreasRASA_ARCTRL" })
                    Assert.Equal(0, TempDatabase.Scalar(provider, "SELECT COUNT(*) FROM " + table));
                provider.Close();
            }
        }

        /// <summary>
        /// Version 22 is newer than supported and 20 needs an update. A wrong type, a second CONFIG
        /// row or a missing CONFIG table marks the database invalid.
        /// </summary>
        [Theory]
        [InlineData("UPDATE CONFIG SET VERSION = 22", "TheDatabaseIsNotSupported")]
        [InlineData("UPDATE CONFIG SET VERSION = 20", "UpdateRequiredToAccessTheDatabase")]
        [InlineData(OldChiron, "UpdateRequiredToAccessTheDatabase")]
        [InlineData("UPDATE CONFIG SET TYPE = 501", "TheDatabaseIsInvalid")]
        [InlineData("INSERT INTO CONFIG (TYPE, VERSION) VALUES (500, 21)", "TheDatabaseIsInvalid")]
        [InlineData("DROP TABLE CONFIG", "TheDatabaseIsInvalid")]
        public void OpenExistingRefusesADatabaseItCannotUse(string change, string message)
        {
            using (TempDatabase database = new TempDatabase())
            {
                // The database is created, then the change SQL is run on it.
                database.CreateAndChange(change);

                ArgumentException ex = Assert.Throws<ArgumentException>(() => database.Open(DBCreationDisposition.OpenExisting));
                // The message is compared with the localised text of the resource key.
                Assert.Equal(CultureResources.GetString(message), ex.Message);
            }
        }

        [Fact]
        public void AFileThatIsNoDatabaseIsRefusedWhenOpened()
        {
            using (TempDatabase database = new TempDatabase())
            {
                // A text file takes the place of the database at its path.
                File.WriteAllText(database.Path, "Not a database file, whatever its name says.");

                // The engine refuses it on Open, which DBProvider lets through unwrapped, so even
                // OpenAlways leaves the file alone.
                Assert.Throws<SqlCeException>(() => database.Open(DBCreationDisposition.OpenAlways));
                // The file's content must be unchanged after the refused open.
                Assert.StartsWith("Not a database", File.ReadAllText(database.Path));
            }
        }

        [Theory]
        [InlineData("UPDATE CONFIG SET VERSION = 18")]
        [InlineData(OldChiron)]
        public void UpdateExistingBringsAnOlderDatabaseToTheCurrentVersion(string change)
        {
            using (TempDatabase database = new TempDatabase())
            {
                database.CreateAndChange(change);

                DBProvider provider = database.Open(DBCreationDisposition.UpdateExisting);

                Assert.Equal(21, TempDatabase.Scalar(provider, "SELECT VERSION FROM CONFIG"));
                // The sum does not compile unless both columns exist, so this checks the upgrade
                // added them.
                Assert.Null(TempDatabase.Scalar(provider, "SELECT IP_LF + GPRS_LF FROM CHIRON"));
                provider.Close();
            }
        }

        [Fact]
        public void OpenAlwaysCreatesAMissingDatabase()
        {
            using (TempDatabase database = new TempDatabase())
            {
                DBProvider provider = database.Open(DBCreationDisposition.OpenAlways);

                Assert.Equal(21, TempDatabase.Scalar(provider, "SELECT VERSION FROM CONFIG"));
                provider.Close();
            }
        }

        [Fact]
        public void APasswordWithADoubleQuoteIsRefused()
        {
            using (TempDatabase database = new TempDatabase())
            {
                ArgumentException ex = Assert.Throws<ArgumentException>(() => database.Open(DBCreationDisposition.CreateNew, "a\"b"));
                Assert.Equal(CultureResources.GetString("IllegalCharacterInPassword"), ex.Message);
                // No database file may be left when the password is refused.
                Assert.False(File.Exists(database.Path));
            }
        }
    }
}
