/*
 * Loads panel templates from XML into database tables and reads facts back out of template XML.
 * Program parses the schema file Template\Program.xml once into Record objects, each holding typed
 * Field descriptors. Manager.Load opens a transaction and hands the template to Loader, which
 * inserts the panel record first, reads back its id, then uses a RecordLoader per following record
 * element to gather values and run one parameterized INSERT. Reference fields are turned into
 * parent identities by SQL lookups, and the transaction commits only if every step succeeds.
 * Manager also builds a cached report XSLT from the schema and extracts model, firmware and
 * language from a template.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

using DL500.Config;
using DL500.Utilities;
using DL500.Utilities.Configuration;

namespace DL500.Panel.Template
{
	/// <summary>
	/// Base for fields whose values are read directly from template content, as opposed to
	/// identity, index and reference fields.
	/// </summary>
	abstract class DataField : Field
	{
		internal DataField(string name)
			: base(name)
		{ }
	}

	class BinDataField : DataField
	{
		internal BinDataField(string name)
			: base(name)
		{ }

		/// <summary>
		/// Pulls the column in 8-byte chunks, advancing the offset by the bytes actually returned
		/// until GetBytes yields 0; a 20-byte value is read as 8, 8 and 4 bytes.
		/// </summary>
		internal override void Write(DbDataReader reader, XmlWriter writer, int index)
		{
			var buffer = new byte[8];
			long count;
			long offset = 0;

			while ((count = reader.GetBytes(index, offset, buffer, 0, buffer.Length)) > 0)
			{
				writer.WriteBase64(buffer, 0, (int)count);
				offset += count;
			}
		}

		/// <summary>
		/// Decodes base64 content 8 bytes at a time into a memory stream until no more bytes come
		/// back; empty content gives an empty array.
		/// </summary>
		internal override object Read(XmlReader reader)
		{
			using (var stream = new MemoryStream())
			{
				var buffer = new byte[8];
				int count;

				while ((count = reader.ReadContentAsBase64(buffer, 0, buffer.Length)) > 0)
					stream.Write(buffer, 0, count);

				return stream.ToArray();
			}
		}
	}

	class BitDataField : DataField
	{
		internal BitDataField(string name)
			: base(name)
		{ }

		internal override void Write(DbDataReader reader, XmlWriter writer, int index)
		{
			writer.WriteValue(reader.GetBoolean(index));
		}

		internal override object Read(XmlReader reader)
		{
			return reader.ReadContentAsBoolean();
		}
	}

	abstract class ReferenceField : Field
	{
		public ReferenceField(string name)
			: base(name)
		{ }
	}

	/// <summary>
	/// A reference to the panel or system that owns the row; RecordLoader fills its value from the
	/// Loader's ids, so template content for it is never read or written.
	/// </summary>
	class BuildInReferenceField : ReferenceField
	{
		private readonly BuildInReferenceType type;

		internal BuildInReferenceField(string name, BuildInReferenceType type)
			: base(name)
		{
			this.type = type;
		}

		internal BuildInReferenceType Type
		{
			get { return type; }
		}

		internal override void Write(DbDataReader reader, XmlWriter writer, int index)
		{
			throw new System.NotSupportedException();
		}

		internal override object Read(XmlReader reader)
		{
			throw new System.NotSupportedException();
		}
	}

	class Record
	{
		/// <summary>
		/// Picks the index field type by record name, case-insensitively: the "panels" record gets
		/// a PanelIndexField and every other record a plain IndexField.
		/// </summary>
		private class IndexFieldCreator
		{
			private delegate IndexField Creator(string fieldName);

			private readonly Dictionary<string, Creator> creators = new Dictionary<string, Creator>(System.StringComparer.OrdinalIgnoreCase);

			private IndexFieldCreator()
			{
				creators.Add("panels", name => new PanelIndexField(name));
			}

			private static readonly IndexFieldCreator theInstance = new IndexFieldCreator();

			internal static IndexField Create(string recordName, string fieldName)
			{
				return theInstance.creators.ContainsKey(recordName)
					? theInstance.creators[recordName](fieldName)
					: new IndexField(fieldName);
			}
		}

		/// <summary>
		/// A ref element pointing at "panels" or "systems" becomes a built-in reference; any other
		/// record name yields null, so CreateRefField falls back to an OtherReferenceField.
		/// </summary>
		private class BuildInReferenceFieldCreator
		{
			private delegate BuildInReferenceField Creator(string fieldName);

			private readonly Dictionary<string, Creator> creators = new Dictionary<string, Creator>(System.StringComparer.OrdinalIgnoreCase);

			private BuildInReferenceFieldCreator()
			{
				creators.Add("panels", name => new BuildInReferenceField(name, BuildInReferenceType.Panel));
				creators.Add("systems", name => new BuildInReferenceField(name, BuildInReferenceType.System));
			}

			private static readonly BuildInReferenceFieldCreator theInstance = new BuildInReferenceFieldCreator();

			internal static BuildInReferenceField Create(string recordName, string fieldName)
			{
				return theInstance.creators.ContainsKey(recordName) ? theInstance.creators[recordName](fieldName) : null;
			}
		}

		private delegate void FieldReader(XmlReader reader, IEnumerable<Record> records);

		private string name;
		private IdentityField id;
		private IndexField index;
		private BuildInReferenceField buildInReference;
		private List<Field> fields = new List<Field>();

		/// <summary>
		/// Expects the reader on the record's first child element. The identity must be read before
		/// the other fields because the "id" element and the element after it come first. The
		/// reader is left on the record's end element.
		/// </summary>
		internal Record(string name, XmlReader reader, IEnumerable<Record> records)
		{
			this.name = name;

			ReadIdentity(reader);
			ReadFields(reader, records);
		}

		internal string Name { get { return name; } }
		internal IdentityField Identity { get { return id; } }
		internal IndexField Index { get { return index; } }
		internal BuildInReferenceField BuildInReference { get { return buildInReference; } }
		internal IEnumerable<Field> Fields { get { return fields; } }

		/// <summary>
		/// Needs Identity, BuildInReference and Index to be set. With identity ID, record ZONES,
		/// reference ID_PANEL, index IDX, panelId 7 and index 3 it gives "SELECT ID FROM ZONES
		/// WHERE ID_PANEL=7 AND IDX=3".
		/// </summary>
		internal string SelectReferenceIdentifier(int panelId, int index)
		{
			return Utilities.GetSqlSelectReference(Identity.Name, Name, BuildInReference.Name, panelId, Index.Name, index);
		}

		/// <summary>
		/// Matches case-insensitively, checking identity, index and built-in reference before the
		/// other fields, and returns the first hit. Returns null when no field matches.
		/// </summary>
		internal Field GetField(string name)
		{
			if (TestField(name, id))
				return id;

			if (TestField(name, index))
				return index;

			if (TestField(name, buildInReference))
				return buildInReference;

			foreach (var field in fields)
				if (TestField(name, field))
					return field;

			return null;
		}

		/// <summary>
		/// Dispatches on the element name. Each handler consumes its whole element, and anything
		/// unknown is skipped, so the caller's loop always advances.
		/// </summary>
		private static void ReadField(Dictionary<string, FieldReader> fieldReaders, XmlReader reader, IEnumerable<Record> records)
		{
			if (reader.IsStartElement() && fieldReaders.ContainsKey(reader.Name))
				fieldReaders[reader.Name](reader, records);
			else
				reader.Skip();
		}

		private static bool TestField(string name, Field field)
		{
			if (field == null) return false;

			return name.Equals(field.Name, System.StringComparison.OrdinalIgnoreCase);
		}

		private void ReadFields(XmlReader reader, IEnumerable<Record> records)
		{
			var fieldReaders = GetFieldReaders();

			while (reader.NodeType != XmlNodeType.EndElement)
				ReadField(fieldReaders, reader, records);
		}

		/// <summary>
		/// Element names here are matched case-sensitively, unlike record names.
		/// </summary>
		private Dictionary<string, FieldReader> GetFieldReaders()
		{
			return new Dictionary<string, FieldReader>
			{
				{ "ref", (reader, records) => ReadRef(reader, records) },
				{ "int", (reader, records) => ReadInt(reader) },
				{ "text", (reader, records) => ReadText(reader) },
				{ "bit", (reader, records) => ReadBit(reader) },
				{ "bin", (reader, records) => ReadBinary(reader) },
			};
		}

		private void ReadBinary(XmlReader reader)
		{
			fields.Add(new BinDataField(reader.ReadElementContentAsString()));
		}

		private void ReadBit(XmlReader reader)
		{
			fields.Add(new BitDataField(reader.ReadElementContentAsString()));
		}

		private void ReadText(XmlReader reader)
		{
			fields.Add(new TextDataField(reader.ReadElementContentAsString()));
		}

		private void ReadInt(XmlReader reader)
		{
			fields.Add(new IntDataField(reader.ReadElementContentAsString()));
		}

		private void ReadRef(XmlReader reader, IEnumerable<Record> records)
		{
			// The attribute must be read before ReadElementContentAsString moves the reader past
			// the element.
			string recordName = reader.GetAttribute("record");
			string fieldName = reader.ReadElementContentAsString();
			CreateRefField(recordName, fieldName, records);
		}

		/// <summary>
		/// A second built-in reference replaces the first. Other references are resolved only among
		/// records already added to records, so a parent defined later in the schema, or not at
		/// all, is stored as null.
		/// </summary>
		private void CreateRefField(string record, string fieldName, IEnumerable<Record> records)
		{
			var buildIn = BuildInReferenceFieldCreator.Create(record, fieldName);
			if (buildIn != null)
			{
				buildInReference = buildIn;
			}
			else
			{
				var parent = Program.GetRecord(record, records);
				fields.Add(new OtherReferenceField(fieldName, parent));
			}
		}

		/// <summary>
		/// Without a leading "id" element the record has no identity and no index. Otherwise the
		/// next element, whatever its name, names the index. A panel index stays out of fields
		/// because its value comes from Loader.PanelIndex rather than from the template.
		/// </summary>
		private void ReadIdentity(XmlReader reader)
		{
			if (!reader.IsStartElement("id")) return;

			id = new IdentityField(reader.ReadElementContentAsString());

			string fieldName = reader.ReadElementContentAsString();
			index = IndexFieldCreator.Create(name, fieldName);
			if (!(index is PanelIndexField))
				fields.Add(index);
		}
	}

	/// <summary>
	/// Holds the identity column name, which serves as the selected column in reference lookups.
	/// Its value is never read from or written to a template.
	/// </summary>
	class IdentityField : Field
	{
		internal IdentityField(string name)
			: base(name)
		{ }

		internal override void Write(DbDataReader reader, XmlWriter writer, int index)
		{
			throw new System.NotSupportedException();
		}

		internal override object Read(XmlReader reader)
		{
			throw new System.NotSupportedException();
		}
	}

	class IndexField : Field
	{
		internal IndexField(string name)
			: base(name)
		{ }

		internal override void Write(DbDataReader reader, XmlWriter writer, int index)
		{
			writer.WriteValue(reader.GetInt32(index));
		}

		internal override object Read(XmlReader reader)
		{
			return reader.ReadContentAsInt();
		}
	}

	class IntDataField : DataField
	{
		internal IntDataField(string name)
			: base(name)
		{ }

		internal override void Write(DbDataReader reader, XmlWriter writer, int index)
		{
			writer.WriteValue(reader.GetInt32(index));
		}

		/// <summary>
		/// Tries an integer first, then falls back to bool.Parse: "12" gives 12 and "True" gives
		/// true. Text that is neither, such as "abc", throws FormatException from bool.Parse. An
		/// out-of-range number throws OverflowException, which is not caught.
		/// </summary>
		internal override object Read(XmlReader reader)
		{
			string text = reader.ReadContentAsString();

			if (text == null)
				return null;

			try
			{
				return int.Parse(text);
			}
			catch (System.FormatException)
			{
				return bool.Parse(text);
			}
		}
	}

	/// <summary>
	/// The template stores the parent's index; NeedJoin hands RecordLoader the parent record so
	/// that index can be swapped for the parent's identity.
	/// </summary>
	class OtherReferenceField : ReferenceField
	{
		private readonly Record parent;

		internal OtherReferenceField(string name, Record parent)
			: base(name)
		{
			this.parent = parent;
		}

		internal override Record NeedJoin()
		{
			return parent;
		}

		internal override void Write(DbDataReader reader, XmlWriter writer, int index)
		{
			writer.WriteValue(reader.GetInt32(index));
		}

		internal override object Read(XmlReader reader)
		{
			return reader.ReadContentAsInt();
		}
	}

	/// <summary>
	/// Index of the panels record; its value is supplied from Loader.PanelIndex, so template
	/// content for it is never read or written.
	/// </summary>
	class PanelIndexField : IndexField
	{
		internal PanelIndexField(string name)
			: base(name)
		{ }

		internal override void Write(DbDataReader reader, XmlWriter writer, int index)
		{
			throw new System.NotSupportedException();
		}

		internal override object Read(XmlReader reader)
		{
			throw new System.NotSupportedException();
		}
	}

	public class TemplateInfo
	{
		private string name;
		private string source;
		private string model;

		public TemplateInfo(string name, string source, string model)
		{
			this.name = name;
			this.source = source;
			this.model = model;
		}

		public string Name
		{
			get { return name; }
		}

		public string Source
		{
			get { return source; }
		}

		public string Model
		{
			get { return model; }
		}

		public static TemplateInfo[] Available()
		{
			using (var reader = GetConfigReader())
				return Parse(reader);
		}

		public override string ToString()
		{
			return name;
		}

		private static XmlReader GetConfigReader()
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			settings.IgnoreProcessingInstructions = true;

			return XmlReader.Create(new LoaderStream("Template\\List.xml"), settings);
		}

		/// <summary>
		/// After moving to the root, every following node that is not an end element becomes one
		/// entry. Missing attributes give null, and the display name is localized through
		/// CultureResources.
		/// </summary>
		private static TemplateInfo[] Parse(XmlReader reader)
		{
			List<TemplateInfo> buffer = new List<TemplateInfo>();

			reader.MoveToContent();
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.EndElement)
				{
					string name = reader.GetAttribute("Name");
					string src = reader.GetAttribute("Source");
					string model = reader.GetAttribute("Model");

					buffer.Add(new TemplateInfo(CultureResources.GetString(name), src, model));
				}
			}

			return buffer.ToArray();
		}
	}

	class TextDataField : DataField
	{
		internal TextDataField(string name)
			: base(name)
		{ }

		internal override void Write(DbDataReader reader, XmlWriter writer, int index)
		{
			writer.WriteValue(reader.GetString(index));
		}

		internal override object Read(XmlReader reader)
		{
			return reader.ReadContentAsString();
		}
	}

	/// <summary>
	/// SQL text is built by plain formatting with the invariant culture, so numbers carry no group
	/// separators; identifiers are inserted exactly as given.
	/// </summary>
	static class Utilities
	{
		private const string SqlPanelId = "SELECT P.id_panel FROM panels P WHERE P.id_sys={0} AND P.id_index={1}";
		private const string SqlSelectReference = "SELECT {0} FROM {1} WHERE {2}={3} AND {4}={5}";
		private const string SqlInsertRecord = "INSERT INTO {0} ({1}) VALUES ({2})";

		/// <summary>
		/// GetSqlSelectPanelId(2, 5) gives "SELECT P.id_panel FROM panels P WHERE P.id_sys=2 AND
		/// P.id_index=5".
		/// </summary>
		internal static string GetSqlSelectPanelId(int systemId, int panelIndex)
		{
			return string.Format(CultureInfo.InvariantCulture, SqlPanelId, systemId, panelIndex);
		}

		internal static string GetSqlInsertRecord(string table, string fields, string values)
		{
			return string.Format(CultureInfo.InvariantCulture, SqlInsertRecord, table, fields, values);
		}

		internal static string GetSqlSelectReference(string identityField, string table, string referenceField, int referenceValue, string indexField, int indexValue)
		{
			return string.Format(CultureInfo.InvariantCulture, SqlSelectReference,
				identityField, table, referenceField, referenceValue, indexField, indexValue);
		}
	}

	/// <summary>
	/// Owns the template reader and a shared lookup command bound to the caller's transaction,
	/// which it does not commit or dispose. Disposing releases only that command; the reader is
	/// closed at the end of Load.
	/// </summary>
	sealed class Loader : System.IDisposable
	{
		private readonly DbTransaction transaction;
		private readonly int systemId;
		private readonly int panelIndex;
		private readonly XmlReader reader;
		private readonly DbCommand command;

		/// <summary>
		/// Null until LoadPanel runs, so reading PanelId earlier throws InvalidOperationException.
		/// </summary>
		private int? panelId;

		internal Loader(DbTransaction transaction, int system, int panelIndex, TextReader inputStream)
		{
			this.transaction = transaction;
			this.systemId = system;
			this.panelIndex = panelIndex;

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			settings.IgnoreProcessingInstructions = true;

			this.reader = XmlReader.Create(inputStream, settings);
			this.command = this.transaction.Connection.CreateCommand();
			this.command.Transaction = transaction;
		}

		internal int SystemId { get { return systemId; } }
		internal int PanelId { get { return panelId.Value; } }
		internal int PanelIndex { get { return panelIndex; } }
		internal XmlReader Reader { get { return reader; } }

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Each insert gets a fresh command so its parameters don't pile up on the shared lookup
		/// command; the caller disposes it.
		/// </summary>
		internal DbCommand CreateCommand()
		{
			var command = transaction.Connection.CreateCommand();
			command.Transaction = transaction;
			return command;
		}

		/// <summary>
		/// The version callback runs before any insert, so throwing there aborts the load. After
		/// each RecordLoader the reader sits on that record's end element, and ReadRecord steps to
		/// the next record or to the root's end.
		/// </summary>
		internal void Load(System.Action<string> checkVersion)
		{
			reader.MoveToContent();
			checkVersion(reader.GetAttribute("dbversion"));

			LoadPanel();
			while (ReadRecord())
			{
				new RecordLoader(this).Load();
			}
			reader.Close();
		}

		/// <summary>
		/// Reuses the shared command. A null scalar converts to 0, and a DBNull result makes
		/// Convert throw InvalidCastException.
		/// </summary>
		internal int ReadSingleInt(string sqlQuery)
		{
			command.CommandText = sqlQuery;
			return System.Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The panel row must be inserted first, and its id read back by system and panel index,
		/// because later records use PanelId for built-in panel references and reference lookups.
		/// </summary>
		private void LoadPanel()
		{
			ReadRecord();
			new RecordLoader(this).Load();

			panelId = ReadSingleInt(Utilities.GetSqlSelectPanelId(systemId, PanelIndex));
		}

		private bool ReadRecord()
		{
			// False at the root's end element or when no nodes remain.
			return (reader.Read() && reader.NodeType != XmlNodeType.EndElement);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				command.Dispose();
			}
		}
	}

	/// <summary>
	/// The schema is parsed once, during type initialization, into a shared list of records in file
	/// order.
	/// </summary>
	class Program : List<Record>
	{
		private static readonly Program theInstance = new Program(new LoaderStream("Template\\Program.xml"));

		private Program(Stream input)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			settings.IgnoreProcessingInstructions = true;

			XmlReader reader = XmlReader.Create(input, settings);

			ParseProgram(reader);

			reader.Close();
		}

		internal static IEnumerable<Record> GetRecords()
		{
			return theInstance;
		}

		internal static Record GetRecord(string name, IEnumerable<Record> records)
		{
			foreach (Record record in records)
				if (record.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase))
					return record;

			return null;
		}

		private void ParseProgram(XmlReader reader)
		{
			reader.MoveToContent();

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement) return;

				ParseRecord(reader);
			}
		}

		private void ParseRecord(XmlReader reader)
		{
			// The name must be read before Read moves onto the first child. The Record constructor
			// then consumes the children, and it resolves references against the records already
			// added to this list.
			string name = reader.GetAttribute("name");
			reader.Read();

			this.Add(new Record(name, reader, this));
		}
	}


	public class Manager
	{
		private readonly DbConnection connection;
		private readonly int systemId;
		private readonly int panel;

		/// <summary>
		/// Built on first use. The value is checked once without a lock and again inside the lock,
		/// so concurrent first callers don't each build their own transform.
		/// </summary>
		static readonly Atomic<XslCompiledTransform> reportTransformCache = new Atomic<XslCompiledTransform>();

		public Manager(DbConnection connection, int systemId, int panel)
		{
			this.connection = connection;
			this.systemId = systemId;
			this.panel = panel;
		}

		public static void ConvertToReport(XmlReader reader, XmlWriter writer, int? databaseVersion)
		{
			var xslTransform = reportTransformCache.Value;
			if (xslTransform == null)
			{
				lock (reportTransformCache)
				{
					xslTransform = reportTransformCache.Value;
					if (xslTransform == null)
						reportTransformCache.Value = xslTransform = LoadProgramXslt();
				}
			}

			var arguments = new XsltArgumentList();
			// The version is passed padded to three digits, so 7 becomes "007"; with no version
			// the parameter is an empty string.
			arguments.AddParam("dbversion", string.Empty,
				databaseVersion.HasValue ? string.Format("{0:D3}", databaseVersion) : string.Empty);

			xslTransform.Transform(reader, arguments, writer);
		}

		/// <summary>
		/// Unless the template is built in, its version is checked first and a FileLoadException
		/// stops the read. Missing model or firmware nodes stay null, and a missing or empty
		/// language becomes -1. A non-numeric language throws FormatException.
		/// </summary>
		public DeviceDiscoveryData GetPanelModel(TextReader reader, bool buildIn)
		{
			string deviceModel = null;
			string devSoftwareRELId = null;
			int? language = null;

			XmlDocument xml = new XmlDocument();
			xml.Load(reader);
			XmlElement root = xml.DocumentElement;
			XmlNode node;

			if (!buildIn)
			{
				node = root.SelectSingleNode("/panel-template/@dbversion");
				CheckTemplateVersion(node != null ? node.InnerText : null);
			}

			node = root.SelectSingleNode(@"/panel-template/record[@name='PANELS']/field[@name='ID_MODEL']");
			if (node != null)
				deviceModel = node.InnerText;
			node = root.SelectSingleNode(@"/panel-template/record[@name='PANELS']/field[@name='ID_FIRMWARE']");
			if (node != null)
				devSoftwareRELId = node.InnerText;
			node = root.SelectSingleNode(@"/panel-template/record[@name='PANELS']/field[@name='SYO_LANG']");
			if (node != null && node.InnerText.Length > 0)
				language = System.Convert.ToInt32(node.InnerText, CultureInfo.InvariantCulture);

			return
				new DeviceDiscoveryData(deviceModel, new PanelVersion(devSoftwareRELId), null,
										language ?? -1, null, null, 0,
										System.Net.NetworkInformation.PhysicalAddress.None);
		}

		public int Load(TextReader input, bool buildIn)
		{
			using (var transaction = connection.BeginTransaction())
			{
				using (Loader loader = new Loader(transaction, systemId, panel, input))
				{
					// The flag is set only after the whole load and the PanelId read succeed. The
					// finally block commits before the value is returned, and any exception, from
					// the version check or from SQL, rolls back instead.
					bool success = false;
					try
					{
						loader.Load((string version) =>
						{
							if (!buildIn)
								CheckTemplateVersion(version);
						});

						success = true;
						return loader.PanelId;
					}
					finally
					{
						if (success)
							transaction.Commit();
						else
							transaction.Rollback();
					}
				}
			}
		}

		public void Save(TextWriter output)
		{
			// The panel's id is looked up by system and index before being passed on with the
			// highest database version.
			using (Saver saver = new Saver(connection, GetPanelId(), output))
			{
				saver.Save(PanelModelData.GetHighestDatabaseVersion());
			}
		}

		/// <summary>
		/// Two stages: Program.xslt transformed over Program.xml yields a stylesheet in memory,
		/// which is then compiled as the report transform.
		/// </summary>
		static XslCompiledTransform LoadProgramXslt()
		{
			var xslt = new XslCompiledTransform();
			using (var xsltStream = new LoaderStream("Template\\Program.xslt"))
			using (var xsltReader = XmlReader.Create(xsltStream))
			{
				xslt.Load(xsltReader);
			}

			using (var programStream = new MemoryStream())
			{
				using (var programWriter = XmlWriter.Create(programStream))
				using (var templateStream = new LoaderStream("Template\\Program.xml"))
				using (var templateReader = XmlReader.Create(templateStream))
				{
					xslt.Transform(templateReader, (XsltArgumentList)null, programWriter);
				}

				// The writer is disposed, and so flushed, when its using block ends, and the
				// stream is rewound here; without both, the compiled stylesheet would read from
				// the end of the stream.
				programStream.Seek(0, SeekOrigin.Begin);
				var reportXslt = new XslCompiledTransform();

				using (var programReader = XmlReader.Create(programStream))
					reportXslt.Load(programReader);

				return reportXslt;
			}
		}

		private void CheckTemplateVersion(string version)
		{
			if (version == null)
				throw new FileLoadException(CultureResources.GetString("PANEL_TEMPLATE_INVALID_VERSION"));

			int number;
			// NumberStyles.None accepts digits only: "012" gives 12, while " 12" or "-1" is
			// reported as an invalid version.
			if (!int.TryParse(version, NumberStyles.None, CultureInfo.InvariantCulture, out number))
				throw new FileLoadException(CultureResources.GetString("PANEL_TEMPLATE_INVALID_VERSION"));

			if (!PanelModelData.IsDatabaseSupported(number))
				throw new FileLoadException(CultureResources.GetString("PANEL_TEMPLATE_UNSUPPORTED_VERSION"));
		}

		private int GetPanelId()
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = Utilities.GetSqlSelectPanelId(systemId, panel);
				// If no panel matches, the null scalar makes the unboxing cast throw.
				return (int)command.ExecuteScalar();
			}
		}
	}

	/// <summary>
	/// Maps each field of one record element to its value, then inserts them as one row. The record
	/// is looked up while the reader is still on the record's start element.
	/// </summary>
	class RecordLoader : Dictionary<Field, object>
	{
		private readonly Loader loader;
		private readonly Record record;

		internal RecordLoader(Loader loader)
		{
			this.loader = loader;
			this.record = Program.GetRecord(loader.Reader.GetAttribute("name"), Program.GetRecords());
		}

		internal void Load()
		{
			// The loader-supplied values are added before the template fields. Adding the same
			// field twice, for example a template field named like the built-in reference, makes
			// Dictionary.Add throw ArgumentException.
			LoadPanelIndex();
			LoadBuildInReference();
			LoadDataFields();
			InsertData();
		}

		private static void AppendField(StringBuilder fields, StringBuilder values, string name)
		{
			// Appending "B" after "A" gives fields "A,B" and values "@A,@B".
			if (fields.Length > 0)
			{
				fields.Append(',');
				values.Append(',');
			}

			fields.Append(name);

			values.Append('@');
			values.Append(name);
		}

		private void LoadPanelIndex()
		{
			if (record.Index != null && record.Index is PanelIndexField)
				Add(record.Index, loader.PanelIndex);
		}

		private void LoadBuildInReference()
		{
			if (record.BuildInReference == null) return;

			switch (record.BuildInReference.Type)
			{
				case BuildInReferenceType.System:
					Add(record.BuildInReference, loader.SystemId);
					break;

				case BuildInReferenceType.Panel:
					Add(record.BuildInReference, loader.PanelId);
					break;
			}
		}

		private void LoadDataFields()
		{
			// Stops at the record's end element and leaves the reader there for Loader.ReadRecord.
			while (loader.Reader.Read())
			{
				if (loader.Reader.NodeType == XmlNodeType.EndElement) return;

				LoadField(loader.Reader.IsEmptyElement);
			}
		}

		private void LoadField(bool empty)
		{
			// An unknown field name gives a null key, which Add rejects with
			// ArgumentNullException. An empty element is stored as DBNull.
			Field field = record.GetField(loader.Reader.GetAttribute("name"));
			Add(field, empty ? System.DBNull.Value : ReadField(field));
		}

		private object ReadField(Field field)
		{
			// Moves from the field's start element onto its content, which the field's Read
			// consumes.
			loader.Reader.Read();

			object data = field.Read(loader.Reader);
			Record parent = field.NeedJoin();

			if (parent == null) return data;

			// A reference value is the parent's index within the same panel. With PanelId 7 and
			// value 3, the parent's identity is fetched where its built-in reference is 7 and its
			// index is 3.
			return loader.ReadSingleInt(parent.SelectReferenceIdentifier(loader.PanelId, (int)data));
		}

		private void InsertData()
		{
			using (var command = loader.CreateCommand())
			{
				command.CommandText = PrepareSqlInsertStatement();

				// Parameter names are built as "@" plus each field name, matching the placeholders
				// that PrepareSqlInsertStatement creates from the same keys.
				foreach (Field field in Keys)
				{
					var parameter = command.CreateParameter();
					parameter.ParameterName = string.Format(CultureInfo.InvariantCulture, "@{0}", field.Name);
					parameter.Value = this[field];
					command.Parameters.Add(parameter);
				}

				command.ExecuteNonQuery();
			}
		}

		private string PrepareSqlInsertStatement()
		{
			StringBuilder fields = new StringBuilder();
			StringBuilder values = new StringBuilder();
			foreach (Field field in Keys)
				AppendField(fields, values, field.Name);

			return Utilities.GetSqlInsertRecord(record.Name, fields.ToString(), values.ToString());
		}
	}
}
