/*
 * Reads the menu trees, entities, enums and status-flag definitions through the GUI's parsers and
 * checks what they give. It builds SELECT statements from them and runs those on a fresh schema
 * database. Run collects each failing statement with its error instead of stopping, so one test
 * reports every mismatch. Walk flattens the menu trees so every node is checked. No system or
 * panel rows are inserted, so the queries only prove that tables and columns exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DL500.Config;
using DL500.DB;
using DL500.Tests.Database;
using DL500.Utilities;
using DL500.Utilities.Configuration;
using DL500GUI;
using DL500GUI.Reflection;
using Xunit;

namespace DL500.Tests.Data
{
    /// <summary>
    /// The menu tree, entities, enums and status flags files through the GUI's parsers; their
    /// tables and columns against a database made from the schema.
    /// </summary>
    public class GuiDefinitionTests : IDisposable
    {
        /// <summary>
        /// This firmware string is also passed when the ATS2000AIP enums and the ATS1000AIP control
        /// definition are loaded.
        /// </summary>
        private static readonly string Firmware = PanelModelData.ValueOf(PanelModel.ATS1000A).LatestFirmware;

        private readonly TempDatabase database = new TempDatabase();
        private readonly DbConnection connection;

        public GuiDefinitionTests()
        {
            connection = database.Open(DBCreationDisposition.CreateNew).CreateConnection();
            connection.Open();
        }

        public void Dispose()
        {
            connection.Dispose();
            database.Dispose();
        }

        [Fact]
        public void MenuTreeGivesTheFourTreesWithDeviceNodesOnTheSchema()
        {
            Dictionary<string, MenuTreeData> trees = GlobalData.mXmlMenuTreeParser.GetTreeList();

            // Keys are sorted ordinally so the assertion does not depend on dictionary order.
            Assert.Equal(new[] { "commandControl", "eventLog", "programmingTree", "userTree" }, trees.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(DeviceMenuControlType.TreeView, trees["programmingTree"].ControlType);
            Assert.Equal(DeviceMenuControlType.CommandControl, trees["commandControl"].ControlType);
            // The first root of the programming tree is the panel node, filtered on ID_SYS.
            TNodeData panel = (TNodeData)trees["programmingTree"].MenuTree.Nodes[0].Tag;
            Assert.Equal("PanelDev", panel.devType);
            Assert.Equal("ID_SYS", panel.filterField);

            List<string> problems = new List<string>();
            // Trees whose MenuTree is null are skipped.
            foreach (MenuTreeData tree in trees.Values.Where(t => t.MenuTree != null))
                foreach (TNodeData node in Walk(tree.MenuTree.Nodes))
                {
                    // Only device nodes without caption or text that carry a filter SQL are run.
                    // Their {0} and {1} are replaced by plain text with 1, not through
                    // string.Format.
                    if (node.caption == null && node.text == null && node.devType != null && node.filterSQL != null)
                        Run(node.filterSQL.Replace("{0}", "1").Replace("{1}", "1"), problems);
                    // Enum.IsDefined matches the exact member name, so the case of devType must
                    // match ATSDevices.
                    if (node.devType != null && !Enum.IsDefined(typeof(ATSDevices), node.devType))
                        problems.Add("device " + node.devType);
                    // A null contextMenuItems counts as empty. Each item must be an
                    // EContextMenuItems member and have an "s_"-prefixed resource string.
                    foreach (string item in node.contextMenuItems ?? new System.Collections.ArrayList())
                        if (!Enum.IsDefined(typeof(EContextMenuItems), item) || CultureResources.GetString("s_" + item) == null)
                            problems.Add("menu item " + item);
                }
            TNodeData users = (TNodeData)trees["userTree"].MenuTree.Nodes[0].Tag;
            // readCashSQL takes a WHERE and ORDER BY clause as {0}, and readSQL takes a PANELUSERS
            // filter.
            Run(string.Format(users.readCashSQL, " WHERE ID_PANEL = 1 ORDER BY ID_INDEX"), problems);
            Run(string.Format(users.readSQL, " WHERE PANELUSERS.ID_PANELUSER = 1"), problems);
            Assert.Empty(problems);
        }

        [Fact]
        public void AdditionalsSectionGivesOneGridEntryPerAdditionalPassingOverAComment()
        {
            var document = new XmlDocument();
            document.LoadXml("<additionals><!-- wireless --><additional paramname='DGP_TYPE'><section><paramvalue>3</paramvalue>"
                + "<device>WirelessDGP_1235</device><table>WDGP_GENERAL</table></section></additional></additionals>");
            // The null second element is the out argument. Invoke writes its value back into this
            // array.
            object[] arguments = { document.DocumentElement.ChildNodes, null };

            // The private static method is called by reflection, and the comment node before the
            // additional must be passed over. Exactly one AdditionalGridData must result.
            typeof(XmlDeviceTreeParser).GetMethod("ReadAdditionalsSection", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);

            Assert.Equal("DGP_TYPE", ((AdditionalGridData)((ArrayList)arguments[1]).Cast<object>().Single()).FieldName);
        }

        [Fact]
        public void EveryDeviceOfTheTreesHasItsEntityWhosePropertiesAreColumns()
        {
            XmlPropertyParser parser = new XmlPropertyParser(PanelModelData.ValueOf(PanelModel.ATS1000A).GetEntitiesDefinition(Firmware));
            TypeMaker types = new TypeMaker(PanelModelData.ValueOf(PanelModel.ATS1000A).GetEnumsDefinition(Firmware));

            List<string> problems = new List<string>();
            foreach (MenuTreeData tree in GlobalData.mXmlMenuTreeParser.GetTreeList().Values.Where(t => t.MenuTree != null))
                foreach (TNodeData node in Walk(tree.MenuTree.Nodes).Where(n => n.caption == null))
                {
                    string table;
                    int maxRecords;
                    TreeNode entity = parser.GetDeviceData(node.devType, out table, out maxRecords);
                    // The entity's table must equal the node's tableName and allow at least one
                    // record. continue keeps a missing entity from being read below.
                    if (entity == null || table != node.tableName || maxRecords < 1)
                    {
                        problems.Add("entity " + node.devType);
                        continue;
                    }
                    List<TDeviceNodeData> properties = entity.Nodes.Cast<TreeNode>().Select(n => (TDeviceNodeData)n.Tag).ToList();
                    // Properties with their own ReadSQL are left out. The remaining ids must all
                    // be columns of the entity's table.
                    Run("SELECT " + string.Join(", ", properties.Where(p => p.ReadSQL == null).Select(p => p.Id)) + " FROM " + table, problems);
                    foreach (TDeviceNodeData property in properties)
                        if (property.Caption == null || (Type.GetType(property.Type) == null && types.GetDefType(property.Type) == null))
                            problems.Add("property " + property.Id);
                    // A key name, when the parser gives one, must be one of the entity's
                    // properties.
                    string name = parser.GetKeyName(node.devType);
                    if (name != null && !properties.Any(p => p.Id == name))
                        problems.Add("name of " + node.devType);
                }
            Assert.Empty(problems);
        }

        [Fact]
        public void EnumsGiveEveryTypeTheCodeAsksFor()
        {
            TypeMaker types = new TypeMaker(PanelModelData.ValueOf(PanelModel.ATS2000AIP).GetEnumsDefinition(Firmware));

            foreach (string name in new[] { "AreaEventType", "CSEventType", "CalendarDoorbell", "CalendarEventType", "CalendarMonths",
                "CalendarRAS", "CalendarSetTrigger", "DGPEventType", "EventSources", "EventType", "EventTypeDetails", "ExceptionEventType",
                "ExternalTriggerType", "FilterEventSources", "FilterEventType", "FobButtonSet", "FobEventType", "FunctionTypeNames", "FuseID",
                "LogicOperator", "MonthsEnum", "OutputEventType", "PanelEventCategory", "PanelEventType", "RASEventType", "SirenID",
                "SystemEventType", "TamperID", "UGEventType", "UGOptions", "UserEventType", "WirelessDGPSensorType",
                "WirelessDGPSensorType1235", "WirelessDGPSvisionFlag", "WirelessDGPZonesNo", "ZoneEventType", "panelLang", "timeZone" })
                Assert.True(types.GetDefType(name) != null, name);
            // Event source enums give their number in front of the name.
            Assert.Equal("1. Alarm", Enum.GetName(types.GetDefType("ZoneEventType"), 1));
            // The generated EventType must use the same numbers as the compiled EventType enum,
            // with the display text as its member name.
            Assert.Equal("Fuse fault", Enum.GetName(types.GetDefType("EventType"), (int)EventType.FuseFault));
        }

        [Fact]
        public void StatusFlagsCoverEveryStatusTypeOnTheSchema()
        {
            XmlStatusFlagsReader reader = new XmlStatusFlagsReader(PanelModelData.ValueOf(PanelModel.ATS1000AIP).GetControlDefinition(Firmware));

            List<StatusDeviceData> devices = reader.GetSatusList;
            // The ids are sorted before comparing, so the reader's order does not matter.
            Assert.Equal(new[] { 0, 1, 2, 3, 8, 9, 10, 11, 14, 15, 16, 17, 19, 20, 23, 25 }, devices.Select(d => d.Id).OrderBy(i => i));
            List<string> problems = new List<string>();
            foreach (StatusDeviceData device in devices)
            {
                // A device with no name or no flags counts as a problem, as does a flag name
                // ending in ". ".
                if (device.Name == null || device.DeviceStatusList.Count == 0 || device.DeviceStatusList.Any(f => f.Name.EndsWith(". ")))
                    problems.Add("flags of " + device.Id);
                if (device.TableName != null)
                    Run(string.Format("SELECT {0}, {1} FROM {2} WHERE ID_PANEL = 1", device.IndexField, device.NameField, device.TableName), problems);
            }
            Assert.Contains(devices.Single(d => d.Id == 17).DeviceStatusList, f => f.Id == "SYSEV_TIMECHG");
            Assert.Empty(problems);
        }

        /// <summary>
        /// This walks depth-first with each parent before its children. Every node's Tag must be a
        /// TNodeData or the cast throws.
        /// </summary>
        private static IEnumerable<TNodeData> Walk(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return (TNodeData)node.Tag;
                foreach (TNodeData child in Walk(node.Nodes))
                    yield return child;
            }
        }

        private void Run(string sql, List<string> problems)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                try
                {
                    // The reader is disposed at once, since only whether the statement runs is
                    // checked.
                    command.ExecuteReader().Dispose();
                }
                catch (Exception ex)
                {
                    problems.Add(ex.Message + ": " + sql);
                }
            }
        }
    }
}
