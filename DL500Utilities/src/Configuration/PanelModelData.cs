/*
 * Builds a lookup from each panel model to the firmware variants it supports, read once from
 * "models.xml" through LoaderStream. The static Models property loads the whole table the first
 * time any static method touches it, and caches it for all threads. Each PanelModelData holds an
 * upgrade list and the variants, in file order. The per-instance Get…Definition methods parse a
 * firmware string, pick the first variant that MatchVersion accepts, and return one of that
 * variant's four metadata names.
 */
#region File Imports

using System;
using System.Diagnostics;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using System.IO;

using DL500.Config;
using DL500.Api;

#endregion

namespace DL500.Utilities.Configuration
{
	#region Class Documentation

	/// <summary>
	/// Represents the feature set supported by a specific panel model and generation.
	/// Allows retrieving certain panel properties based on the current version.
	/// </summary>

	#endregion

	public sealed class PanelModelData
	{
		#region Privates

		private readonly ICollection<PanelModel> upgradeList;
		private readonly ICollection<Variant> variants;
		/// <summary>
		/// Null until the first read of Models, then shared by every caller and never replaced.
		/// </summary>
		private static IDictionary<PanelModel, PanelModelData> models;

		#endregion

		#region Constructors

		private PanelModelData(PanelModel model, ICollection<PanelModel> upgradeList, ICollection<Variant> variants)
		{
			Model = model;
			this.upgradeList = upgradeList;
			this.variants = variants;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the model.
		/// </summary>
		public PanelModel Model
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the list of all supported firmware versions.
		/// </summary>
		public string[] FirmwareList
		{
			get
			{
				// Sorted with the default string comparer, so the order is textual, not numeric.
				string[] list = new string[variants.Count];
				int i = 0;

				foreach (Variant variant in variants)
					list[i++] = variant.FirmwareVersion.ToString();

				Array.Sort(list);
				return list;
			}
		}

		/// <summary>
		/// Gets the latest firmware.
		/// </summary>
		public string LatestFirmware
		{
			get
			{
				// Returns null when there are no variants; otherwise it compares Database, then
				// Protocol, then Variant. On a full tie the earlier variant is kept. For example,
				// Database 5/Protocol 2 loses to Database 5/Protocol 3. If a part is null, both
				// lifted comparisons are false, so the next part decides.
				IEnumerator<Variant> e = variants.GetEnumerator();

				if (!e.MoveNext())
					return null;

				PanelVersion firmware = e.Current.FirmwareVersion;

				while (e.MoveNext())
				{
					PanelVersion f = e.Current.FirmwareVersion;

					if (f.Database < firmware.Database)
						continue;

					if (f.Database > firmware.Database)
						firmware = f;
					else if (f.Protocol < firmware.Protocol)
						continue;
					else if (f.Protocol > firmware.Protocol)
						firmware = f;
					else if (f.Variant < firmware.Variant)
						continue;
					else if (f.Variant > firmware.Variant)
						firmware = f;
				}

				return firmware.ToString();
			}
		}

		/// <summary>
		/// Gets a list of which model this one can be upgraded to in addition to itself.
		/// </summary>
		public ICollection<PanelModel> UpgradeList
		{
			get { return upgradeList; }
		}

		private static IDictionary<PanelModel, PanelModelData> Models
		{
			get
			{
				// Lock-free lazy load: racing threads may each call LoadModels, but
				// CompareExchange publishes only the first result, and the others drop their copy
				// and use the stored one.
				IDictionary<PanelModel, PanelModelData> m = models;

				if (m == null)
				{
					m = LoadModels();
					IDictionary<PanelModel, PanelModelData> o = Interlocked.CompareExchange(ref models, m, null);

					if (o != null)
						m = models;
				}

				return m;
			}
		}

		#endregion

		#region Factory

		/// <summary>
		/// Gets the model based on the model ID.
		/// </summary>
		public static PanelModelData ValueOf(PanelModel model)
		{
			// The dictionary indexer throws KeyNotFoundException for a model that has no entry in
			// the file.
			return Models[model];
		}

		/// <summary>
		/// Gets the model based on the model ID.
		/// </summary>
		public static PanelModelData ValueOf(string model)
		{
			// Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
			// PanelModel member.
			return Models[(PanelModel) Enum.Parse(typeof (PanelModel), model)];
		}

		/// <summary>
		/// Returns the highest supported database version.
		/// </summary>
		public static int GetHighestDatabaseVersion()
		{
			// Stays Int32.MinValue if no variant exists; a null Database makes the comparison
			// false, so it is skipped.
			int maxDbVer = Int32.MinValue;

			foreach (KeyValuePair<PanelModel, PanelModelData> entry in Models)
				foreach (Variant variant in entry.Value.variants)
					if (maxDbVer < variant.FirmwareVersion.Database)
						maxDbVer = variant.FirmwareVersion.Database.Value;

			return maxDbVer;
		}

		/// <summary>
		/// Returns if a given database is supported.
		/// </summary>
		public static bool IsDatabaseSupported(int databaseVersion)
		{
			foreach (KeyValuePair<PanelModel, PanelModelData> entry in Models)
				foreach (Variant variant in entry.Value.variants)
					if (variant.FirmwareVersion.Database == databaseVersion)
						return true;

			return false;
		}

		#endregion

		#region Features

		/// <summary>
		/// Retrieves the entities metadata file for this model/generation.
		/// </summary>
		public string GetEntitiesDefinition(string firmwareVersion)
		{
			// Throws NotSupportedException when no variant matches; if several match, the first in
			// file order wins.
			return FindVariant(firmwareVersion).Entities;
		}

		/// <summary>
		/// Retrieves the enums metadata file for this model/generation.
		/// </summary>
		public string GetEnumsDefinition(string firmwareVersion)
		{
			return FindVariant(firmwareVersion).Enums;
		}

		/// <summary>
		/// Retrieves the sync metadata file for this model/generation.
		/// </summary>
		public string GetSynchronizationDefinition(string firmwareVersion)
		{
			return FindVariant(firmwareVersion).Synchronization;
		}

		/// <summary>
		/// Retrieves the control metadata file for this model.
		/// </summary>
		public string GetControlDefinition(string firmwareVersion)
		{
			return FindVariant(firmwareVersion).Control;
		}

		private static bool MatchVersion(PanelVersion supported, PanelVersion current)
		{
			// Purposes must match exactly, except that a supported "MR" entry also accepts a
			// current "PR". For non-MR entries, all three parts must be equal, and null matches
			// only null. For MR entries a null part acts as a wildcard: MR with Database 7 and
			// null Protocol and Variant matches any MR or PR version with Database 7.
			bool maintenanceRelease = "MR".Equals(supported.Purpose);

			if (!StringComparer.InvariantCulture.Equals(supported.Purpose, current.Purpose))
			{
				if (!maintenanceRelease) return false;
				if (!"PR".Equals(current.Purpose)) return false;
			}

			if (!maintenanceRelease)
			{
				return supported.Database == current.Database
					&& supported.Protocol == current.Protocol
					&& supported.Variant == current.Variant;
			}

			if (supported.Database != null && supported.Database != current.Database)
				return false;

			if (supported.Protocol != null && supported.Protocol != current.Protocol)
				return false;

			if (supported.Variant != null && supported.Variant != current.Variant)
				return false;

			return true;
		}

		#endregion

		#region List

		/// <summary>
		/// The expected layout is models &gt; model[type] &gt; convert elements first, then variant
		/// elements. A repeated model type makes Dictionary.Add throw ArgumentException.
		/// </summary>
		private static IDictionary<PanelModel, PanelModelData> LoadModels()
		{
			IDictionary<PanelModel, PanelModelData> list = new Dictionary<PanelModel, PanelModelData>();

			using (LoaderStream s = new LoaderStream("models.xml"))
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreWhitespace = true;
				settings.IgnoreComments = true;
				settings.IgnoreProcessingInstructions = true;

				using (XmlReader rdr = XmlReader.Create(s, settings))
				{
					rdr.MoveToContent();
					rdr.ReadStartElement("models");

					// Each loop relies on the previous ReadEndElement leaving the reader on the
					// next sibling, so its LocalName decides whether another model follows.
					while ("model".Equals(rdr.LocalName))
					{
						// The type attribute must be read while still positioned on the start tag,
						// before ReadStartElement moves past it.
						PanelModel rootModel = (PanelModel) Enum.Parse(typeof (PanelModel), rdr.GetAttribute("type"));
						rdr.ReadStartElement();
						rdr.MoveToContent();

						ICollection<PanelModel> upgradeModels = ReadConvertions(rootModel, rdr);
						ICollection<Variant> variants = ReadVariants(rdr);

						list.Add(rootModel, new PanelModelData(rootModel, upgradeModels, variants));

						rdr.ReadEndElement();
					}
				
					rdr.ReadEndElement();
				}
			}

			return list;
		}

		private static ICollection<PanelModel> ReadConvertions(PanelModel rootModel, XmlReader reader)
		{
			List<PanelModel> list = new List<PanelModel>();
			// The model itself goes first, so every upgrade list contains at least its own model.
			list.Add(rootModel);
			
			while ("convert".Equals(reader.LocalName))
			{
				reader.ReadStartElement();
				reader.MoveToContent();

				list.Add((PanelModel) Enum.Parse(typeof (PanelModel), reader.ReadContentAsString()));

				reader.ReadEndElement();
			}

			return list.AsReadOnly();
		}

		private static ICollection<Variant> ReadVariants(XmlReader reader)
		{
			List<Variant> list = new List<Variant>();

			while ("variant".Equals(reader.LocalName))
			{
				PanelVersion version = new PanelVersion(reader.GetAttribute("version"));
				reader.ReadStartElement();
				reader.MoveToContent();

				// These must appear in exactly this order: entities, enums, sync. A different
				// element name makes ReadElementContentAsString throw XmlException.
				string entities = reader.ReadElementContentAsString("entities", string.Empty);
				string enums = reader.ReadElementContentAsString("enums", string.Empty);
				string sync = reader.ReadElementContentAsString("sync", string.Empty);
				string control = null;

				// Control is optional. If the variant's end tag follows sync, the node is
				// EndElement and control stays null.
				if (reader.NodeType == XmlNodeType.Element)
					control = reader.ReadElementContentAsString("control", string.Empty);

				list.Add(new Variant(version, entities, enums, sync, control));

				reader.ReadEndElement();
			}

			return list.AsReadOnly();
		}

		private Variant FindVariant(string firmwareVersion)
		{
			PanelVersion currentVersion = new PanelVersion(firmwareVersion);

			foreach (Variant variant in variants)
			{
				if (MatchVersion(variant.FirmwareVersion, currentVersion))
					return variant;
			}

			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// Holds one firmware version and its metadata names, set once in the constructor; Control
		/// may be null.
		/// </summary>
		[DebuggerDisplay("{FirmwareVersion}")]
		private class Variant
		{
			#region Constructors

			internal Variant(PanelVersion firmwareVersion, string entities, string enums, string synchronization, string control)
			{
				FirmwareVersion = firmwareVersion;
				Entities = entities;
				Enums = enums;
				Synchronization = synchronization;
				Control = control;

				CheckResources(firmwareVersion, entities);
				CheckResources(firmwareVersion, enums);
				CheckResources(firmwareVersion, synchronization);
				CheckResources(firmwareVersion, control);
			}

			#endregion

			#region Properties

			internal PanelVersion FirmwareVersion
			{
				get;
				private set;
			}

			internal string Entities
			{
				get;
				private set;
			}

			internal string Enums
			{
				get;
				private set;
			}

			internal string Synchronization
			{
				get;
				private set;
			}

			internal string Control
			{
				get;
				private set;
			}

			#endregion

			#region Debug

			[Conditional("DEBUG")]
			private static void CheckResources(PanelVersion version, string resources)
			{
			}

			#endregion
		}
	}
}
