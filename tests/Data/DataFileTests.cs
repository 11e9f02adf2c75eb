/*
 * Each test opens its own fresh database from the schema, because xUnit builds a new instance per
 * test and calls Dispose after it. The constructor adds one system row with index 1. The tests
 * load built-in templates into it through Manager, save panels and load them back, convert
 * templates to reports and compare them, and upgrade a template to another model. Results are read
 * back with SQL through Scalar. All work goes through the one open connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using DL500.Config;
using DL500.DB;
using DL500.Panel.Template;
using DL500.Tests.Database;
using DL500.Utilities;
using DL500.Utilities.Configuration;
using Xunit;

namespace DL500.Tests.Data
{
    /// <summary>
    /// The shipped data files, each read by its own parser from LoaderStream, against a database
    /// made from the schema.
    /// </summary>
    public class DataFileTests : IDisposable
    {
        /// <summary>
        /// The numeric value of each model is also used as its panel index in
        /// BuiltInTemplateOfEveryModelFillsANewPanel.
        /// </summary>
        private static readonly PanelModel[] Models = { PanelModel.ATS1000A, PanelModel.ATS2000A, PanelModel.ATS1000AIP, PanelModel.ATS2000AIP };

        private readonly TempDatabase database = new TempDatabase();
        private readonly DbConnection connection;

        public DataFileTests()
        {
            IDBProvider provider = database.Open(DBCreationDisposition.CreateNew);
            connection = provider.CreateConnection();
            connection.Open();
            // Panels loaded with Manager(connection, 1, ...) are expected under ID_SYS = 1, so
            // this system row must exist before any load.
            Scalar("INSERT INTO SYSTEMS (ID_INDEX, ID_NAME) VALUES (1, 'north')");
        }

        public void Dispose()
        {
            // The connection is disposed before the database it was opened on.
            connection.Dispose();
            database.Dispose();
        }

        [Fact]
        public void EveryModelHasAVariantWhoseFilesAreShipped()
        {
            // For each model, the four definitions named for its latest firmware must open through
            // LoaderStream and give at least one byte. The file name is the failure message.
            foreach (PanelModel model in Models)
            {
                PanelModelData data = PanelModelData.ValueOf(model);
                string firmware = data.LatestFirmware;
                foreach (string file in new[] { data.GetEntitiesDefinition(firmware), data.GetEnumsDefinition(firmware),
                    data.GetSynchronizationDefinition(firmware), data.GetControlDefinition(firmware) })
                    using (Stream stream = new LoaderStream(file))
                        Assert.True(stream.ReadByte() >= 0, file);
            }
            // A panel whose firmware database is newer than the schema is refused, so no variant may be.
            Assert.Equal(Convert.ToInt32(Scalar("SELECT VERSION FROM CONFIG")), PanelModelData.GetHighestDatabaseVersion());
        }

        [Fact]
        public void BuiltInTemplateOfEveryModelFillsANewPanel()
        {
            TemplateInfo[] templates = TemplateInfo.Available();
            foreach (PanelModel model in Models)
            {
                // Single throws unless exactly one template names the model.
                TemplateInfo template = templates.Single(t => t.Model == model.ToString());
                int panelIndex = (int)model;
                int panelId = LoadBuiltIn(template, panelIndex);

                // Load returns the new ID_PANEL, which must be the row stored at system 1 and the
                // given index.
                Assert.Equal(panelId, Scalar("SELECT ID_PANEL FROM PANELS WHERE ID_SYS = 1 AND ID_INDEX = " + panelIndex));
                Assert.Equal(model.ToString(), Scalar("SELECT ID_MODEL FROM PANELS WHERE ID_PANEL = " + panelId));
                // The firmware the template gives must be one its model supports.
                string firmware = (string)Scalar("SELECT ID_FIRMWARE FROM PANELS WHERE ID_PANEL = " + panelId);
                Assert.NotNull(PanelModelData.ValueOf(model).GetSynchronizationDefinition(firmware));
                // Assert.Equal here compares boxed objects, so the count passes only if the
                // provider returns it as an Int32.
                Assert.Equal(2, Scalar("SELECT COUNT(*) FROM USER_GROUPS WHERE ID_PANEL = " + panelId));
                Assert.Equal(84, Scalar("SELECT COUNT(*) FROM SIA_EVENTS WHERE ID_PANEL = " + panelId));
                Assert.NotNull(template.Name);
            }
        }

        [Fact]
        public void SavedPanelLoadsBackThroughTheTemplateProgram()
        {
            int first = LoadBuiltIn(TemplateInfo.Available()[0], 1);
            // Area index 3 of the first panel is linked below to that panel's user group with
            // index 2.
            Scalar("INSERT INTO AREAS (ID_PANEL, ID_INDEX, ARA_NAME) VALUES (" + first + ", 3, 'Hall')");
            Scalar("INSERT INTO AreasUserGroups (ID_AREA, ID_USER_GROUP) SELECT A.ID_AREA, G.ID_USER_GROUP FROM AREAS A, USER_GROUPS G " +
                   "WHERE A.ID_PANEL = " + first + " AND G.ID_PANEL = " + first + " AND G.ID_INDEX = 2");

            StringWriter saved = new StringWriter();
            new Manager(connection, 1, 1).Save(saved);
            // The text saved from panel index 1 is loaded as panel index 2 of the same system. It
            // is given false where LoadBuiltIn gives true.
            int second = new Manager(connection, 1, 2).Load(new StringReader(saved.ToString()), false);

            Assert.Equal("Hall", Scalar("SELECT ARA_NAME FROM AREAS WHERE ID_INDEX = 3 AND ID_PANEL = " + second));
            // The join is on the second panel's groups. The link must therefore point at the
            // copied group, found by its ID_INDEX, not at the first panel's group.
            Assert.Equal(2, Scalar("SELECT G.ID_INDEX FROM AreasUserGroups R JOIN USER_GROUPS G ON G.ID_USER_GROUP = R.ID_USER_GROUP " +
                                   "WHERE G.ID_PANEL = " + second));
        }

        [Fact]
        public void ReportStyleSheetTurnsABuiltInTemplateIntoAReport()
        {
            XmlDocument report = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(new LoaderStream(TemplateInfo.Available()[1].Source)))
            {
                StringWriter text = new StringWriter();
                using (XmlWriter writer = XmlWriter.Create(text))
                    Manager.ConvertToReport(reader, writer, 21);
                report.LoadXml(text.ToString());
            }

            Assert.Equal("021", report.SelectSingleNode("/report/@dbversion").Value);
            // Template 1 of Available is expected to be the ATS2000A one, and user group key 2 in
            // it is named Master.
            Assert.Equal("ATS2000A", report.SelectSingleNode("/report/area[@name='PANELS']/item/value[@name='ID_MODEL']").InnerText);
            Assert.Equal("Master", report.SelectSingleNode("/report/area[@name='USER_GROUPS']/item[@key='2']/value[@name='UGA_NAME']").InnerText);
        }

        [Fact]
        public void ACalendarsActionSavedInATemplateIsADifferenceFromTheBuiltInOne()
        {
            TemplateInfo builtIn = TemplateInfo.Available()[1];
            int panel = LoadBuiltIn(builtIn, 1);
            Scalar("INSERT INTO CALENDARS (ID_PANEL, ID_INDEX, CALENDAR_NAME) VALUES (" + panel + ", 1, 'Week')");
            Scalar("INSERT INTO ACTIONS (ID_PANEL, ID_INDEX, ACTION_NAME) VALUES (" + panel + ", 2, 'Open')");
            // The INSERT ... SELECT links every calendar to every action for weekday 1. The single
            // difference asserted below expects this to give one row.
            Scalar("INSERT INTO REL_CALENDAR_ACTION (ID_CALENDAR, WEEKDAY, ID_ACTION) SELECT ID_CALENDAR, 1, ID_ACTION FROM CALENDARS, ACTIONS");
            StringWriter saved = new StringWriter();
            new Manager(connection, 1, 1).Save(saved);

            StringWriter comparison = new StringWriter();
            // The saved panel is side a and the built-in template is side b. Both are turned into
            // version-21 reports before being compared.
            using (Stream template = new LoaderStream(builtIn.Source))
            using (XmlReader a = Report(XmlReader.Create(new StringReader(saved.ToString()))))
            using (XmlReader b = Report(XmlReader.Create(template)))
            using (XmlWriter writer = XmlWriter.Create(comparison))
                DL500GUI.XmlReportComparer.CompareReports(a, b, writer);

            XmlDocument result = new XmlDocument();
            result.LoadXml(comparison.ToString());
            // Only the added calendar-action link is expected to differ from the built-in
            // template.
            Assert.Equal("1", result.SelectSingleNode("/comparison/area[@name='REL_CALENDAR_ACTION']/@differences").Value);
            Assert.Equal("1.1.2", result.SelectSingleNode("/comparison/area[@name='REL_CALENDAR_ACTION']/item/value/@a").Value);
        }

        /// <summary>
        /// This consumes and disposes the given template reader. The report is buffered in a
        /// string, so the reader it returns does not depend on the disposed source.
        /// </summary>
        private static XmlReader Report(XmlReader template)
        {
            StringWriter report = new StringWriter();
            using (template)
            using (XmlWriter writer = XmlWriter.Create(report))
                Manager.ConvertToReport(template, writer, 21);
            return XmlReader.Create(new StringReader(report.ToString()));
        }

        [Fact]
        public void UpgradedTemplateOfAnotherModelLoads()
        {
            TemplateInfo[] templates = TemplateInfo.Available();
            StringWriter converted = new StringWriter();
            using (Stream source = new LoaderStream(templates[0].Source))
            using (XmlWriter writer = XmlWriter.Create(converted))
            {
                Dictionary<string, string> root = new Dictionary<string, string> { { "ID_MODEL", "ATS2000A" } };
                // Template 0 is read from source and written with ID_MODEL replaced by ATS2000A.
                // Template 1's source name is the first argument.
                TemplateUpgrader.Upgrade(templates[1].Source, source, root, writer, 21, null);
            }

            // The upgraded text is loaded as panel index 5 of system 1. It must come back as an
            // ATS2000A panel with two user groups.
            int panelId = new Manager(connection, 1, 5).Load(new StringReader(converted.ToString()), false);

            Assert.Equal("ATS2000A", Scalar("SELECT ID_MODEL FROM PANELS WHERE ID_PANEL = " + panelId));
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM USER_GROUPS WHERE ID_PANEL = " + panelId));
        }

        [Theory]
        [InlineData(@"Synchronization\program.xml")]
        [InlineData(@"Synchronization\UploadUsers.xml")]
        public void EverySqlOfTheProgramRunsOnTheSchema(string program)
        {
            // A panel is loaded first so the queries run on data, but only errors are checked, not
            // results.
            LoadBuiltIn(TemplateInfo.Available()[0], 1);
            XmlDocument document = new XmlDocument();
            using (Stream stream = new LoaderStream(program))
                document.Load(stream);

            List<string> failed = new List<string>();
            foreach (XmlNode query in document.SelectNodes("//query[text()]"))
            {
                // Each query runs in its own transaction that is rolled back, so no query's
                // changes reach the next one or the loaded panel.
                using (DbTransaction transaction = connection.BeginTransaction())
                using (DbCommand command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = query.InnerText;
                    // Every @name in the text gets the value 1. Distinct adds each name once even
                    // when a query uses it several times.
                    foreach (string name in Regex.Matches(query.InnerText, @"@\w+").Cast<Match>().Select(m => m.Value).Distinct())
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = name;
                        parameter.Value = 1;
                        command.Parameters.Add(parameter);
                    }
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Failures are collected instead of thrown, so one run reports every bad
                        // query at once.
                        failed.Add(ex.Message + ": " + query.InnerText);
                    }
                    transaction.Rollback();
                }
            }

            Assert.Empty(failed);
        }

        /// <summary>
        /// This streams the template into Manager for system 1 at the given panel index with the
        /// flag true, and returns the new panel's id.
        /// </summary>
        private int LoadBuiltIn(TemplateInfo template, int panelIndex)
        {
            using (Stream stream = new LoaderStream(template.Source))
                return new Manager(connection, 1, panelIndex).Load(new StreamReader(stream), true);
        }

        /// <summary>
        /// This serves both queries and the INSERT statements, whose result is ignored. Each call
        /// uses and disposes its own command.
        /// </summary>
        private object Scalar(string sql)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }
    }
}
