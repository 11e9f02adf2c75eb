/*
 * Builds a new panel-template XML document from three inputs: a program description read from
 * Template\Program.xml, a reference template, and the caller's source document. The program lists
 * every record type and its fields. For each record type, its migrate attribute decides whether
 * source records are copied, template records are upgraded with matching source values, template
 * records are cloned, or a custom routine runs. For every field, the value comes from the source
 * record if it has one and from the template record otherwise. A migration function chosen by the
 * field's own migrate attribute then supplies defaults or rewrites the value according to the
 * output database version. Upgrade is the only entry point: it builds an instance, which loads all
 * three documents and reads the versions, then runs Process, which streams everything to the
 * caller's XmlWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using DL500.Api;
using DL500.Config;

namespace DL500.Utilities
{
    /// <summary>
    /// Each instance serves a single Upgrade call; all of its state is read-only once the
    /// constructor finishes.
    /// </summary>
    public class TemplateUpgrader
    {
        private readonly XPathDocument program;
        private readonly XPathNavigator programNavigator;
        /// <summary>
        /// Resolves the "p" prefix used in program queries; template and source queries use
        /// unprefixed names because those documents are not in that namespace.
        /// </summary>
        private readonly IXmlNamespaceResolver programNamespaceResolver;
        private readonly XPathDocument template;
        private readonly XPathNavigator templateNavigator;
        private readonly XPathDocument source;
        private readonly XPathNavigator sourceNavigator;
        private readonly XmlWriter output;
        /// <summary>
        /// Selects the field definitions of a program record; p:ref elements pointing at PANELS are
        /// left out, so no record gets a field for its link to the root record.
        /// </summary>
        private readonly XPathExpression programFieldsXPath;
        /// <summary>
        /// Selects the fields that identify a record, used by PrepareKeyXPath to find the matching
        /// record in the other document.
        /// </summary>
        private readonly XPathExpression programKeysXPath;
        private readonly int? sourceVersion;
        /// <summary>
        /// Version handed to every migration function; most of them compare its Database value
        /// against thresholds.
        /// </summary>
        private readonly PanelVersion outputVersion;

        /// <summary>
        /// The namespace manager is built on the program's NameTable, so the program must be loaded
        /// before the XPath expressions are compiled.
        /// </summary>
        private TemplateUpgrader(string template, Stream source, XmlWriter output, string outputVersion)
        {
            // The using block closes the loader stream right after the XPathDocument has read it;
            // the caller's source stream below is not closed here.
            using (Stream stream = new LoaderStream(@"Template\Program.xml"))
                program = new XPathDocument(stream);
            programNavigator = program.CreateNavigator();

            XmlNamespaceManager nameSpaceManager = new XmlNamespaceManager(programNavigator.NameTable);
            nameSpaceManager.AddNamespace("p", "http://www.ge.com/security/2008/panelTemplateProgram");
            programNamespaceResolver = nameSpaceManager;

            using (Stream stream = new LoaderStream(template))
                this.template = new XPathDocument(stream);
            templateNavigator = this.template.CreateNavigator();

            this.source = new XPathDocument(source);
            sourceNavigator = this.source.CreateNavigator();

            this.output = output;
            // An explicit output version from the caller takes priority; the source firmware is
            // only used as a fallback further down.
            if (outputVersion != null)
                this.outputVersion = new PanelVersion(outputVersion);

            string xpath;

            xpath = "p:index|p:ref[@record!='PANELS']|p:text|p:int|p:bit|p:bin";
            programFieldsXPath = XPathExpression.Compile(xpath, programNamespaceResolver);

            xpath = "p:index|p:int[@key='true']|p:ref[@record!='PANELS']";
            programKeysXPath = XPathExpression.Compile(xpath, programNamespaceResolver);

            // The firmware string is read from the ID_FIRMWARE field of the source PANELS record.
            XPathNavigator sourceVersionNavigator = sourceNavigator.SelectSingleNode("/panel-template/record[@name='PANELS']/field[@name='ID_FIRMWARE']");
            if (sourceVersionNavigator != null)
            {
                PanelVersion sourceVersion1 = new PanelVersion(sourceVersionNavigator.Value);
                if (this.outputVersion == null)
                    this.outputVersion = sourceVersion1;
                // A firmware string without a database part leaves sourceVersion null, so records
                // and fields with @min are then taken from the source as usual.
                if (sourceVersion1.Database.HasValue)
                    sourceVersion = sourceVersion1.Database;
            }
        }

        /// <summary>
        /// rootUpgrade holds field values that replace those of the root PANELS record, and its
        /// ID_FIRMWARE entry also fixes the output version. templateVersion becomes the dbversion
        /// attribute of the output, and progressIndicator may be null.
        /// </summary>
        public static void Upgrade(string template, Stream source, IDictionary<string, string> rootUpgrade, XmlWriter output, int templateVersion, IProgressIndicator progressIndicator)
        {
            string outputVersion = null;
            // TryGetValue leaves outputVersion null when the key is absent, so the constructor
            // falls back to the source firmware.
            rootUpgrade.TryGetValue("ID_FIRMWARE", out outputVersion);

            TemplateUpgrader upgrader = new TemplateUpgrader(template, source, output, outputVersion);
            upgrader.Process(rootUpgrade, templateVersion, progressIndicator);
        }

        private static string PrepareKeyXPath(string recordName, XPathNodeIterator programKeys, XPathNavigator record)
        {
            StringBuilder xpathBuilder = new StringBuilder("/panel-template/record[");
            xpathBuilder.AppendFormat("(@name='{0}')", recordName);

            string nodeXPath;
            XPathNavigator indexNavigator;
            // foreach enumerates a clone of the iterator, so callers can pass the same programKeys
            // for every record.
            foreach (XPathNavigator keyNavigator in programKeys)
            {
                nodeXPath = string.Format("field[@name='{0}']", keyNavigator.Value);
                indexNavigator = record.SelectSingleNode(nodeXPath);
                // The navigator formats as its text value; a missing key field formats as an empty
                // string, which then only matches records whose key field is empty.
                xpathBuilder.AppendFormat(" and ({0}='{1}')", nodeXPath, indexNavigator);
            }

            xpathBuilder.Append(']');
            return xpathBuilder.ToString();
        }

        /// <summary>
        /// Three outcomes drive what CopyField writes: null means the field is omitted, DBNull
        /// means an empty field element is written, and a string means a field with that text.
        /// </summary>
        private static object StandardMigration(XPathNavigator programField, XPathNavigator field, string defaultValue)
        {
            if (field == null)
                return defaultValue;

            if (field.IsEmptyElement)
                return DBNull.Value;

            return field.Value;
        }

        /// <summary>
        /// Requires an ID_INDEX field on the record; only the value "3" qualifies, compared as
        /// text.
        /// </summary>
        private static bool CheckIfFieldBelongsToGsmRecord(XPathNavigator record)
        {
            XPathNavigator zn_index = record.SelectSingleNode("field[@name='ID_INDEX']");
            return "3".Equals(zn_index.Value);
        }

        /// <summary>
        /// Applies only to output databases at or above minimumDatabaseVersion, and only to records
        /// accepted by required. Otherwise the value falls through to StandardMigration without a
        /// default. When it applies, both a missing field and an empty field become defaultValue. A
        /// null Database makes the comparison false, so an unknown version counts as new enough.
        /// </summary>
        private static object MigrateReusedEmptyField(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field, int minimumDatabaseVersion, Predicate<XPathNavigator> required, string defaultValue)
        {
            if (panelVersion.Database < minimumDatabaseVersion && panelVersion.Database != null)
                return StandardMigration(programField, field, null);

            if (required != null && !required(record))
                return StandardMigration(programField, field, null);

            if (field == null)
                return defaultValue;

            if (field.IsEmptyElement)
                return defaultValue;

            return field.Value;
        }

        private static object MigrateDefault(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            XPathNavigator migrate = programField.SelectSingleNode("@migrate");
            return StandardMigration(programField, field, migrate != null ? migrate.Value : null);
        }

        /// <summary>
        /// Before database 11, and for records that are not GSM records, standard rules apply. For
        /// databases 11 to 13, a missing or empty value becomes "0". From 14 on, the reverse holds:
        /// missing, empty or "0" becomes an empty field, and any other value is kept.
        /// </summary>
        private static object MigrateSmsForwarding(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 11 && panelVersion.Database != null)
                return StandardMigration(programField, field, null);

            if (CheckIfFieldBelongsToGsmRecord(record) == false)
                return StandardMigration(programField, field, null);

            if (panelVersion.Database < 14 && panelVersion.Database != null)
            {
                if (field == null || field.IsEmptyElement)
                    return "0";
                return field.Value;
            }

            if (field == null || field.IsEmptyElement)
                return DBNull.Value;

            string value = field.Value;
            if ("0".Equals(value))
                return DBNull.Value;
            return value;
        }

        /// <summary>
        /// Applies from database 14 to records that have a sibling PC_CP record linking their
        /// ID_INDEX to comm path 3. The sibling is searched in whichever document the record came
        /// from. For those records a missing field gives "5", the value "5" is kept, and any other
        /// value gives "4".
        /// </summary>
        private static object MigrateModemProtocol(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 14 && panelVersion.Database != null)
                return StandardMigration(programField, field, null);

            // Requires ID_INDEX on the record, because its value is spliced into the PC_CP query.
            XPathNavigator zn_index = record.SelectSingleNode("field[@name='ID_INDEX']");
            string xpath = string.Format("../record[(@name='PC_CP') and (field[@name='ID_PC_CONN']='{0}') and (field[@name='ID_CP_COMMPATH']='3')]", zn_index.Value);
            XPathNavigator pc_cp = record.SelectSingleNode(xpath);
            if (pc_cp == null)
                return StandardMigration(programField, field, null);

            if (field == null)
                return "5";

            switch (field.Value)
            {
                case "5":
                    return "5";
                case "4":
                    return "4";
                default:
                    return "4";
            }
        }

        /// <summary>
        /// From database 14, GSM records get "0" when the field is missing or empty; all other
        /// records follow the standard rules.
        /// </summary>
        private static object MigrateDnsServer(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            return MigrateReusedEmptyField(panelVersion, programField, record, field, 14, CheckIfFieldBelongsToGsmRecord, "0");
        }

        /// <summary>
        /// From database 14, GSM records get "true" when the field is missing or empty.
        /// </summary>
        private static object MigrateAutoDns(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            return MigrateReusedEmptyField(panelVersion, programField, record, field, 14, CheckIfFieldBelongsToGsmRecord, "true");
        }

        /// <summary>
        /// From database 14, GSM records get "false" when the field is missing or empty.
        /// </summary>
        private static object MigrateUseFirewall(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            return MigrateReusedEmptyField(panelVersion, programField, record, field, 14, CheckIfFieldBelongsToGsmRecord, "false");
        }

        /// <summary>
        /// From database 14, GSM records get "false" when the field is missing or empty.
        /// </summary>
        private static object MigrateReplyPing(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            return MigrateReusedEmptyField(panelVersion, programField, record, field, 14, CheckIfFieldBelongsToGsmRecord, "false");
        }

        /// <summary>
        /// A missing or empty value becomes "3" from database 13. Database 13 keeps any other
        /// value, while from 14 on the values "1" and "2" are raised to "3".
        /// </summary>
        private static object MigrateOutputActiveTime(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 13 && panelVersion.Database != null)
                return StandardMigration(programField, field, null);

            if (field == null)
                return "3";

            if (field.IsEmptyElement)
                return "3";

            if (panelVersion.Database < 14 && panelVersion.Database != null)
                return field.Value;

            string value = field.Value;

            switch (value)
            {
                case "":
                case "1":
                case "2":
                    return "3";
                default:
                    return value;
            }
        }
        
        /// <summary>
        /// Applies at every database version and requires a ZNA_TYPE field. The listed zone types
        /// always get "false", even if the source says otherwise; any other type keeps its value,
        /// and a missing field gets "true".
        /// </summary>
        private static object MigrateZonePartSet(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            XPathNavigator type = record.SelectSingleNode("field[@name='ZNA_TYPE']");
            switch (type.Value)
            {
                case "4":
                case "5":
                case "6":
                case "7":
                case "10":
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                case "17":
                    return "false";

                default:
                    return StandardMigration(programField, field, "true");
            }
        }

        /// <summary>
        /// From database 15, a missing or empty value becomes "600". From 19, the value is rounded
        /// to whole minutes, with exactly 30 seconds rounding down: 615 gives 600, 645 gives 660,
        /// and 630 gives 600. int.Parse throws on non-numeric text.
        /// </summary>
        private static object MigrateAutoArmingWarningTime(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 15 && panelVersion.Database != null)
                return StandardMigration(programField, field, null);

            if (field == null)
                return "600";

            if (field.IsEmptyElement)
                return "600";

            if (panelVersion.Database < 19 && panelVersion.Database != null)
                return field.Value;

            string value = field.Value;
            int time = int.Parse(value);
            int modulo = time % 60;
            time = time - modulo;
            if (modulo > 30)
                time += 60;

            return time.ToString();
        }

        /// <summary>
        /// From database 12, records whose ZNA_TYPE is "16" always get "false"; other types follow
        /// the standard rules.
        /// </summary>
        private static object MigrateZoneWalkTest(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 12 && panelVersion.Database != null)
                return StandardMigration(programField, field, null); 
            
            XPathNavigator type = record.SelectSingleNode("field[@name='ZNA_TYPE']");
            switch (type.Value)
            {
                case "16": return "false";
                default: return StandardMigration(programField, field, null); 
            }
        }

        /// <summary>
        /// From database 16, a missing, empty, non-numeric, zero or negative value becomes "60".
        /// For example "-5" and "abc" both give "60", while "90" is returned unchanged as the
        /// original text.
        /// </summary>
        private static object MigrateHBPeriod(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 16 && panelVersion.Database != null)
                return StandardMigration(programField, field, null); 
            if (field == null)
                return "60";
            if (field.IsEmptyElement)
                return "60";

            string value = field.Value;
            int result = 0;
            if (!Int32.TryParse(value, out result))
                return "60";
            if (result <= 0)
                return "60";

            return value;
        }

        /// <summary>
        /// From database 16, a missing or empty value becomes "120"; any other text is kept as is.
        /// </summary>
        private static object MigrateGSMPPPTimeout(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 16 && panelVersion.Database != null)
                return StandardMigration(programField, field, null);
            if (field == null)
                return "120";
            if (field.IsEmptyElement)
                return "120";
            
            return field.Value;

        }

        /// <summary>
        /// From database 16, a missing or empty value becomes "0"; any other text is kept as is.
        /// </summary>
        private static object MigrateGSMLineFault(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 16 && panelVersion.Database != null)
                return StandardMigration(programField, field, null);
            if (field == null)
                return "0";
            if (field.IsEmptyElement)
                return "0";

            return field.Value;
        }

        /// <summary>
        /// From database 20, the result depends on the sibling CalendarPanel record. When that
        /// record and this record's ID_INDEX both have content, "1" is returned if their integer
        /// values are equal and "0" if they differ. Without them, the field's own value or "0" is
        /// used.
        /// </summary>
        private static object MigrateCalendarActivation(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 20 && panelVersion.Database != null)
                return StandardMigration(programField, field, null);

            // Calendar panel record
            XPathNavigator panelNavigator = record.SelectSingleNode("../record[(@name='CalendarPanel')]");

            // Identifier for the zone-like panel, null if unavailable
            XPathNavigator indexNavigator = record.SelectSingleNode("field[@name='ID_INDEX']");
            // ValueAsInt throws when either value does not parse as an integer.
            if (panelNavigator != null && !panelNavigator.IsEmptyElement &&
                indexNavigator != null && !indexNavigator.IsEmptyElement)
            {
                // Return 1 iff the record is the same as the panel record 
                if (panelNavigator.ValueAsInt != indexNavigator.ValueAsInt)
                    return "0"; // Calendar as a zone-like panel
                else
                    return "1"; // Calendar as a link field
            }
            else if (field != null && !field.IsEmptyElement)
            {
                return field.Value;
            }
            else
            {
                return "0"; // Default to the zone-like panel representation
            }
        }

        /// <summary>
        /// From database 20, a non-empty UGN_DOORACCESS decides the value, ignoring the field
        /// itself: a value above 0 gives "1" and anything else gives "0".
        /// </summary>
        private static object MigrateUserGroupsRases(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 20 && panelVersion.Database != null)
                return StandardMigration(programField, field, null);

            XPathNavigator accessNavigator = record.SelectSingleNode("field[@name='UGN_DOORACCESS']");
            if (accessNavigator != null && !accessNavigator.IsEmptyElement)
            {
                // Grant access to all groups with non-null door access
                if (accessNavigator.ValueAsInt > 0)
                    return "1";
                else
                    return "0";
            }
            else if (field != null && !field.IsEmptyElement)
            {
                return field.Value;
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// From database 20, values that come from a document whose root dbversion is 19 or lower
        /// are converted. When bit 22 is set, bits 23 to 30 are set as well; otherwise the value is
        /// kept. For example, 4194304 (bit 22 only) becomes 2143289344, and 5 stays 5.
        /// </summary>
        private static object MigrateFunctonsAreas(PanelVersion panelVersion, XPathNavigator programField, XPathNavigator record, XPathNavigator field)
        {
            if (panelVersion.Database < 20 && panelVersion.Database != null)
                return StandardMigration(programField, field, null);

            if (field == null)
                return "0";

            if (field.IsEmptyElement)
                return "0";

            // The record is a child of the root panel-template element, so ../.. is the document
            // node and this selects the root's dbversion attribute.
            XPathNavigator piRecord = record.SelectSingleNode("../../panel-template[@dbversion]/@dbversion");
            if (piRecord == null || piRecord.IsEmptyElement)
                return "0";

            if (piRecord.ValueAsInt > 19)
                return field.Value;

            int offset0 = 22;
            int fieldType = 1 << offset0;
            int key = field.ValueAsInt;
            if ((fieldType & field.ValueAsInt) != 0)
            {
                // Insert the undefined keys that follow the set bit
                for (int j = offset0 + 1; j < offset0 + 9; j++)
                {
                    fieldType = (1 << j);
                    key |= fieldType;
                }
            }
            return key.ToString();
        }

        /// <summary>
        /// Writes the root element, then the PANELS record, then every other program record in
        /// program order, so the output follows the program's record order and not that of the
        /// source.
        /// </summary>
        private void Process(IDictionary<string, string> rootUpgrade, int templateVersion, IProgressIndicator progressIndicator)
        {
            output.WriteStartElement("panel-template");
            output.WriteStartAttribute("dbversion"); output.WriteValue(templateVersion); output.WriteEndAttribute();

            CopyRootRecord(programNavigator.SelectSingleNode("/p:panel-template-program/p:record[@name='PANELS']", programNamespaceResolver), rootUpgrade);


            XPathNodeIterator records = programNavigator.Select("/p:panel-template-program/p:record[@name!='PANELS']", programNamespaceResolver);
            int progress = 1;
            const int RECORDS = 1; // The records already processed by *this* method
            // The extra 1 accounts for the PANELS record. With 9 other records the divisor is 10,
            // so the reports read 10, 20 … 90, followed by 100 at the end.
            int processed = records.Count + RECORDS;

            foreach (XPathNavigator recordProgram in programNavigator.Select("/p:panel-template-program/p:record[@name!='PANELS']", programNamespaceResolver))
            {
                if (progressIndicator != null)
                    progressIndicator.Progress(100 * progress++ / processed, null);

                XPathNavigator minimum = recordProgram.SelectSingleNode("@min");
                if (minimum != null)
                {
                    int minVersion = int.Parse(minimum.Value);
                    // A record type introduced after the source database version cannot exist in
                    // the source, so its template records are copied instead. For example, @min 16
                    // with source database 15 clones the template records.
                    if (minVersion > sourceVersion.GetValueOrDefault() && sourceVersion != null)
                    {
                        CloneRecords(recordProgram);
                        continue;
                    }
                }

                // Every non-root program record must carry @migrate, or .Value throws. A value
                // other than the three handled here writes no records of that type.
                string migrate = recordProgram.SelectSingleNode("@migrate").Value;
                switch (migrate)
                {
                    case "copy":
                        CopyRecords(recordProgram);
                        break;
                    case "upgrade":
                        UpgradeRecords(recordProgram);
                        break;
                    case "custom":
                        MigrateCustomRecords(recordProgram);
                        break;
                }
            }

            output.WriteEndElement();

            if (progressIndicator != null)
                progressIndicator.Progress(100, null);
        }

        /// <summary>
        /// Only AreasUserGroups and SIA_EVENTS have custom routines; any other name marked custom
        /// produces no output records.
        /// </summary>
        private void MigrateCustomRecords(XPathNavigator element)
        {
            string name = element.SelectSingleNode("@name").Value;
            switch (name)
            {
                case "AreasUserGroups": MigrateAreasUserGroups(element); break;
                case "SIA_EVENTS": MigrateSiaEvents(element); break;
            }
        }

        private void WriteStartRecord(string name)
        {
            output.WriteStartElement("record");
            output.WriteStartAttribute("name"); output.WriteValue(name); output.WriteEndAttribute();
        }

        private void WriteEndRecord()
        {
            output.WriteEndElement();
        }

        /// <summary>
        /// A null value writes an element with no content; CopyField uses this for DBNull results.
        /// </summary>
        private void WriteField(string name, string value)
        {
            output.WriteStartElement("field");
            output.WriteStartAttribute("name"); output.WriteValue(name); output.WriteEndAttribute();
            if (value != null)
                output.WriteValue(value);
            output.WriteEndElement();
        }

        /// <summary>
        /// Writes one record per source PANELS record; with no source PANELS record, the output has
        /// no root record. rootUpgrade values are written verbatim and skip migration functions,
        /// and the template PANELS record is the fallback for every other field.
        /// </summary>
        private void CopyRootRecord(XPathNavigator recordProgram, IDictionary<string, string> rootUpgrade)
        {
            string name = recordProgram.SelectSingleNode("@name").Value;
            XPathNodeIterator programFields = recordProgram.Select(programFieldsXPath);
            string xpath = string.Format("/panel-template/record[@name='{0}']", name);
            XPathNavigator templateRecord = templateNavigator.SelectSingleNode(xpath);
            XPathNodeIterator sourceRecords = sourceNavigator.Select(xpath);

            foreach (XPathNavigator sourceRecord in sourceRecords)
            {
                WriteStartRecord(name);
                foreach (XPathNavigator programField in programFields)
                {
                    string name2 = programField.Value;
                    string value;
                    if (rootUpgrade.TryGetValue(name2, out value))
                        WriteField(name2, value);
                    else
                        CopyField(programField, sourceRecord, templateRecord);
                }
                WriteEndRecord();
            }
        }

        /// <summary>
        /// Writes every template record of this name with template values only. Migration functions
        /// still run, with the template record as their record.
        /// </summary>
        private void CloneRecords(XPathNavigator recordProgram)
        {
            string name = recordProgram.SelectSingleNode("@name").Value;
            XPathNodeIterator programFields = recordProgram.Select(programFieldsXPath);
            string xpath = string.Format("/panel-template/record[@name='{0}']", name);
            XPathNodeIterator templateRecords = templateNavigator.Select(xpath);

            foreach (XPathNavigator templateRecord in templateRecords)
            {
                WriteStartRecord(name);
                CopyFields(programFields, null, templateRecord);
                WriteEndRecord();
            }
        }

        /// <summary>
        /// The source decides which records exist: records found only in the template are dropped.
        /// The template record with the same keys is used only to fill fields missing from the
        /// source, and it may be null.
        /// </summary>
        private void CopyRecords(XPathNavigator recordProgram)
        {
            string name = recordProgram.SelectSingleNode("@name").Value;
            XPathNodeIterator programFields = recordProgram.Select(programFieldsXPath);
            XPathNodeIterator programKeys = recordProgram.Select(programKeysXPath);
            string xpath = string.Format("/panel-template/record[@name='{0}']", name);
            XPathNodeIterator sourceRecords = sourceNavigator.Select(xpath);

            foreach (XPathNavigator sourceRecord in sourceRecords)
            {
                WriteStartRecord(name);
                string xpath2 = PrepareKeyXPath(name, programKeys, sourceRecord);
                XPathNavigator templateRecord = templateNavigator.SelectSingleNode(xpath2);
                CopyFields(programFields, sourceRecord, templateRecord);
                WriteEndRecord();
            }
        }

        /// <summary>
        /// The template decides which records exist: source records without a template match are
        /// dropped. Template records without a source match keep their template values.
        /// </summary>
        private void UpgradeRecords(XPathNavigator recordProgram)
        {
            string name = recordProgram.SelectSingleNode("@name").Value;
            XPathNodeIterator programFields = recordProgram.Select(programFieldsXPath);
            XPathNodeIterator programKeys = recordProgram.Select(programKeysXPath);
            string xpath = string.Format("/panel-template/record[@name='{0}']", name);
            XPathNodeIterator templateRecords = templateNavigator.Select(xpath);

            foreach (XPathNavigator templateRecord in templateRecords)
            {
                WriteStartRecord(name);
                string xpath2 = PrepareKeyXPath(name, programKeys, templateRecord);
                XPathNavigator sourceRecord = sourceNavigator.SelectSingleNode(xpath2);
                if (sourceRecord != null)
                    CopyFields(programFields, sourceRecord, templateRecord);
                else // New record initialized with the template values
                    CopyFields(programFields, null, templateRecord);
                WriteEndRecord();
            }
        }

        /// <summary>
        /// Rows of user group 1 come from the template and all other groups from the source. Both
        /// are passed as the reference record, so field values come only from the record being
        /// copied.
        /// </summary>
        private void MigrateAreasUserGroups(XPathNavigator recordProgram)
        {
            string name = recordProgram.SelectSingleNode("@name").Value;
            XPathNodeIterator programFields = recordProgram.Select(programFieldsXPath);
            const string templateXPath = "/panel-template/record[(@name='AreasUserGroups') and (field[@name='ID_USER_GROUP']='1')]";

            foreach (XPathNavigator templateRecord in templateNavigator.Select(templateXPath))
            {
                WriteStartRecord(name);
                CopyFields(programFields, null, templateRecord);
                WriteEndRecord();
            }

            const string sourceXPath = "/panel-template/record[(@name='AreasUserGroups') and (field[@name='ID_USER_GROUP']!='1')]";

            foreach (XPathNavigator sourceRecord in sourceNavigator.Select(sourceXPath))
            {
                WriteStartRecord(name);
                CopyFields(programFields, null, sourceRecord);
                WriteEndRecord();
            }
        }

        /// <summary>
        /// Works like UpgradeRecords, but also collects the ID_INDEX of each event that exists only
        /// in the template. Its template CS_SIA_EVENT links are written after the loop, so they
        /// never nest inside an open SIA_EVENTS record.
        /// </summary>
        private void MigrateSiaEvents(XPathNavigator recordProgram)
        {
            string name = recordProgram.SelectSingleNode("@name").Value;
            XPathNodeIterator programFields = recordProgram.Select(programFieldsXPath);
            XPathNodeIterator programKeys = recordProgram.Select(programKeysXPath);
            string xpath = string.Format("/panel-template/record[@name='{0}']", name);
            XPathNodeIterator templateRecords = templateNavigator.Select(xpath);

            List<string> sourceIndexes = new List<string>();

            foreach(XPathNavigator templateRecord in templateRecords)
            {
                WriteStartRecord(name);
                string xpath2 = PrepareKeyXPath(name, programKeys, templateRecord);
                XPathNavigator sourceRecord = sourceNavigator.SelectSingleNode(xpath2);
                if (sourceRecord != null)
                {
                    CopyFields(programFields, sourceRecord, templateRecord);
                }
                else
                {
                    CopyFields(programFields, null, templateRecord);
                    sourceIndexes.Add(templateRecord.SelectSingleNode("field[@name='ID_INDEX']").Value);
                }
                WriteEndRecord();
            }

            foreach (string sourceIndex in sourceIndexes)
            {
                string sourceXPath = string.Format("/panel-template/record[(@name='CS_SIA_EVENT') and (field[@name='ID_EV']='{0}')]/field[@name='ID_CS']", sourceIndex);
                // Iterates the ID_CS fields of the template's CS_SIA_EVENT records for this event;
                // each one becomes a separate link record.
                foreach (XPathNavigator sourceRecord in templateNavigator.Select(sourceXPath))
                {
                    WriteStartRecord("CS_SIA_EVENT");
                    WriteField("ID_EV", sourceIndex);
                    WriteField("ID_CS", sourceRecord.Value);
                    WriteEndRecord();
                }
            }
        }

        private void CopyFields(XPathNodeIterator programFields, XPathNavigator sourceRecord, XPathNavigator referenceRecord)
        {
            foreach (XPathNavigator programField in programFields)
                CopyField(programField, sourceRecord, referenceRecord);
        }

        private void CopyField(XPathNavigator programField, XPathNavigator sourceRecord, XPathNavigator referenceRecord)
        {
            XPathNavigator record = sourceRecord ?? referenceRecord;

            string id_field = programField.Value;
            XPathNavigator minimum = programField.SelectSingleNode("@min");
            if (minimum != null)
            {
                int minVersion = int.Parse(minimum.Value);
                // A field newer than the source database cannot hold source data, so only the
                // reference record is searched for it.
                if (minVersion > sourceVersion.GetValueOrDefault() && sourceVersion != null)
                    sourceRecord = null; // Will force reference record which in this case must be template
            }
            string xpath = string.Format("field[@name='{0}']", id_field);
            // The source field wins; the reference record is consulted only when the source lacks
            // the field or was ruled out.
            XPathNavigator field = (sourceRecord != null) ? sourceRecord.SelectSingleNode(xpath) : null;
            if (field == null && referenceRecord != null)
                field = referenceRecord.SelectSingleNode(xpath);

            XPathNavigator migrate = programField.SelectSingleNode("@migrate");
            string migrationName = (migrate != null) ? migrate.Value : null;
            MigrationFunction migration = null;
            // A missing @migrate, or one that is not a key below, falls back to MigrateDefault.
            if (migrationName == null || !migrationFixup.TryGetValue(migrationName, out migration))
                migration = new MigrationFunction(MigrateDefault);

            object value = migration(outputVersion, programField, record, field);
            
            // A null result means neither document nor any default supplied a value, so the field
            // is left out of the record.
            if (value == null)
                return;

            if (value == DBNull.Value)
            {
                WriteField(id_field, null);
                return;
            }

            if (value != null)
                WriteField(id_field, value.ToString());
        }

        /// <summary>
        /// Keys start with "?", which separates named migration rules from the literal defaults
        /// that MigrateDefault reads from the same attribute.
        /// </summary>
        private static readonly IDictionary<string, MigrationFunction> migrationFixup = new Dictionary<string, MigrationFunction>()
        {
            { "?SMS_FORWARD", MigrateSmsForwarding },
            { "?PCA_MPROT", MigrateModemProtocol },
            { "?DLM_DNSSERVER", MigrateDnsServer },
            { "?DLM_AUTODNS", MigrateAutoDns },
            { "?DLM_USEFIREWALL", MigrateUseFirewall },
            { "?DLM_REPLYPING", MigrateReplyPing },
            { "?ACTIVE_TIME", MigrateOutputActiveTime },
            { "?ZNO_PARTSET", MigrateZonePartSet },
            { "?AR_WARNING_TIME", MigrateAutoArmingWarningTime },
            { "?ZONE_WALK_TEST", MigrateZoneWalkTest },
            { "?CSNM_HBPERIOD", MigrateHBPeriod },
            { "?DLM_GSMPPPTIMEOUT", MigrateGSMPPPTimeout },
            { "?DLM_GSMLINEFAULT", MigrateGSMLineFault },
            { "?CALENDAR_ACTIVE", MigrateCalendarActivation },
            { "?USER_GROUPS_RASES", MigrateUserGroupsRases },
            { "?FUNCTIONS_AREAS", MigrateFunctonsAreas },
        };

        /// <summary>
        /// The second argument receives a single program field element, not a set of fields.
        /// </summary>
        private delegate object MigrationFunction(PanelVersion outputVersion, XPathNavigator programFields, XPathNavigator record, XPathNavigator field);
    }
}
