// Stands in for the control panel (a device): what the panel keeps, held in a file (XML) so
// that what is downloaded to it is uploaded back on the next run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DL500.Utilities.Configuration;

namespace PanelStandIn
{
    /// <summary>
    /// A record of the panel: its stamp and its properties as wire tokens (<c>name#index=t:value</c>).
    /// </summary>
    internal sealed class Record
    {
        internal int Stamp;
        internal List<string> Tokens = new List<string>();
    }

    /// <summary>
    /// A sub-device ("dgp:N", "ras:N"): its version reply and its records by name.
    /// </summary>
    internal sealed class SubDevice
    {
        internal string Version;
        internal int Unit;
        internal Dictionary<string, List<string>> Records = new Dictionary<string, List<string>>();
    }

    internal sealed class Dialer
    {
        internal int Type;
        internal int Address;
        internal string Version;
    }

    internal sealed class PanelState
    {
        private readonly string path;

        internal string Model = "ATS2000A";
        internal string Firmware;
        internal string Serial = "00000012AB34";
        internal string Name = "Panel";
        internal int Language = 1;
        internal int Norm;
        internal int EncryptionMode;
        internal string Mac = "0050C2000001";
        internal int UtcOffset;
        internal int Dst1Month = 3;
        internal int Dst1Mode = 5;
        internal int Dst2Month = 10;
        internal int Dst2Mode = 5;
        internal byte[] MasterKey;
        internal int StampCounter;
        internal int EventCounter;
        internal long ClockOffset;
        internal Dictionary<string, int> Sys0 = new Dictionary<string, int>
        {
            { "sysPanelLang", 1 }, { "sysPanelCountry", 0 }, { "sysAuthorization", 0 }, { "sysDuress", 0 }, { "sysPinLen", 4 }
        };
        internal string Pin = "1234";
        internal int UserId = 1;
        internal string UserName = "Installer";
        internal int UserLanguage = 1;
        internal HashSet<string> Rights = new HashSet<string> { "UPLOAD", "DOWNLOAD", "LOGREAD", "CTRL", "DIAG", "MONITOR" };
        internal HashSet<string> Privileges = new HashSet<string> { "UGP_ISOLATE", "UGP_INHIBIT", "UGP_LOGSACC" };
        internal Dictionary<int, SortedDictionary<int, Record>> Blocks = new Dictionary<int, SortedDictionary<int, Record>>();
        // "type:index" → the flags that are on.
        internal Dictionary<string, HashSet<string>> Status = new Dictionary<string, HashSet<string>>();
        internal Dictionary<string, SubDevice> Devices = new Dictionary<string, SubDevice>();
        internal Dictionary<int, Dialer> Dialers = new Dictionary<int, Dialer>();
        internal List<List<string>> Events = new List<List<string>>();

        private PanelState(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Reads the file; a missing file gives a new panel (the latest firmware of its model).
        /// </summary>
        internal static PanelState Load(string path)
        {
            var state = new PanelState(path);
            if (!File.Exists(path))
            {
                state.Firmware = PanelModelData.ValueOf(state.Model).LatestFirmware;
                return state;
            }
            // An attribute or element left out keeps its value of a new panel.
            XElement root = XDocument.Load(path).Root;
            state.Model = (string)root.Attribute("model") ?? state.Model;
            state.Firmware = (string)root.Attribute("firmware") ?? PanelModelData.ValueOf(state.Model).LatestFirmware;
            state.Serial = (string)root.Attribute("serial") ?? state.Serial;
            state.Name = (string)root.Attribute("name") ?? state.Name;
            state.Language = (int?)root.Attribute("language") ?? state.Language;
            state.Norm = (int?)root.Attribute("norm") ?? state.Norm;
            state.EncryptionMode = (int?)root.Attribute("encryption") ?? state.EncryptionMode;
            state.Mac = (string)root.Attribute("mac") ?? state.Mac;
            state.UtcOffset = (int?)root.Attribute("utcOffset") ?? state.UtcOffset;
            state.Dst1Month = (int?)root.Attribute("dst1Month") ?? state.Dst1Month;
            state.Dst1Mode = (int?)root.Attribute("dst1Mode") ?? state.Dst1Mode;
            state.Dst2Month = (int?)root.Attribute("dst2Month") ?? state.Dst2Month;
            state.Dst2Mode = (int?)root.Attribute("dst2Mode") ?? state.Dst2Mode;
            state.MasterKey = FromHex((string)root.Attribute("masterKey"));
            state.StampCounter = (int?)root.Attribute("stamps") ?? 0;
            state.EventCounter = (int?)root.Attribute("events") ?? 0;
            state.ClockOffset = (long?)root.Attribute("clock") ?? 0;
            foreach (XAttribute value in root.Elements("sys0").Attributes())
                state.Sys0[value.Name.LocalName] = (int)value;
            XElement installer = root.Element("installer") ?? new XElement("installer");
            state.Pin = (string)installer.Attribute("pin") ?? state.Pin;
            state.UserId = (int?)installer.Attribute("id") ?? state.UserId;
            state.UserName = (string)installer.Attribute("name") ?? state.UserName;
            state.UserLanguage = (int?)installer.Attribute("language") ?? state.UserLanguage;
            state.Rights = Words(installer.Attribute("rights")) ?? state.Rights;
            state.Privileges = Words(installer.Attribute("privileges")) ?? state.Privileges;
            foreach (XElement block in root.Elements("block"))
            {
                var records = state.Records((int)block.Attribute("kind"));
                foreach (XElement record in block.Elements("record"))
                    records[(int)record.Attribute("index")] = new Record { Stamp = (int)record.Attribute("stamp"), Tokens = Tokens(record) };
            }
            foreach (XElement status in root.Elements("status"))
                state.Status[(string)status.Attribute("type") + ":" + (string)status.Attribute("index")] = Words(status.Attribute("flags")) ?? new HashSet<string>();
            foreach (XElement device in root.Elements("device"))
            {
                var sub = new SubDevice { Version = (string)device.Attribute("version"), Unit = (int?)device.Attribute("unit") ?? 0 };
                foreach (XElement record in device.Elements("record"))
                    sub.Records[(string)record.Attribute("name")] = Tokens(record);
                state.Devices[(string)device.Attribute("target")] = sub;
            }
            foreach (XElement dialer in root.Elements("dialer"))
                state.Dialers[(int)dialer.Attribute("index")] = new Dialer { Type = (int)dialer.Attribute("type"), Address = (int)dialer.Attribute("address"), Version = (string)dialer.Attribute("version") };
            foreach (XElement logEvent in root.Elements("event"))
                state.Events.Add(Tokens(logEvent));
            return state;
        }

        internal SortedDictionary<int, Record> Records(int kind)
        {
            SortedDictionary<int, Record> records;
            if (!Blocks.TryGetValue(kind, out records))
                Blocks[kind] = records = new SortedDictionary<int, Record>();
            return records;
        }

        /// <summary>
        /// A new record stamp (never 0, which means no record).
        /// </summary>
        internal int NewStamp()
        {
            StampCounter = StampCounter == int.MaxValue ? 1 : StampCounter + 1;
            return StampCounter;
        }

        /// <summary>
        /// Writes the file (through a temporary file, so a stop leaves the old or the new one).
        /// </summary>
        internal void Save()
        {
            var root = new XElement("panel",
                new XAttribute("model", Model), new XAttribute("firmware", Firmware), new XAttribute("serial", Serial),
                new XAttribute("name", Name), new XAttribute("language", Language), new XAttribute("norm", Norm),
                new XAttribute("encryption", EncryptionMode), new XAttribute("mac", Mac), new XAttribute("utcOffset", UtcOffset),
                new XAttribute("dst1Month", Dst1Month), new XAttribute("dst1Mode", Dst1Mode),
                new XAttribute("dst2Month", Dst2Month), new XAttribute("dst2Mode", Dst2Mode),
                new XAttribute("masterKey", MasterKey == null ? string.Empty : BitConverter.ToString(MasterKey).Replace("-", string.Empty)),
                new XAttribute("stamps", StampCounter), new XAttribute("events", EventCounter), new XAttribute("clock", ClockOffset),
                new XElement("sys0", Sys0.Select(p => new XAttribute(p.Key, p.Value))),
                new XElement("installer", new XAttribute("pin", Pin), new XAttribute("id", UserId), new XAttribute("name", UserName),
                    new XAttribute("language", UserLanguage), new XAttribute("rights", string.Join(" ", Rights)),
                    new XAttribute("privileges", string.Join(" ", Privileges))));
            foreach (var block in Blocks.Where(b => b.Value.Count > 0))
                root.Add(new XElement("block", new XAttribute("kind", block.Key),
                    block.Value.Select(r => new XElement("record", new XAttribute("index", r.Key), new XAttribute("stamp", r.Value.Stamp), Elements(r.Value.Tokens)))));
            foreach (var status in Status)
            {
                string[] key = status.Key.Split(':');
                root.Add(new XElement("status", new XAttribute("type", key[0]), new XAttribute("index", key[1]), new XAttribute("flags", string.Join(" ", status.Value))));
            }
            foreach (var device in Devices)
                root.Add(new XElement("device", new XAttribute("target", device.Key), new XAttribute("version", device.Value.Version), new XAttribute("unit", device.Value.Unit),
                    device.Value.Records.Select(r => new XElement("record", new XAttribute("name", r.Key), Elements(r.Value)))));
            foreach (var dialer in Dialers)
                root.Add(new XElement("dialer", new XAttribute("index", dialer.Key), new XAttribute("type", dialer.Value.Type),
                    new XAttribute("address", dialer.Value.Address), new XAttribute("version", dialer.Value.Version)));
            foreach (var logEvent in Events)
                root.Add(new XElement("event", Elements(logEvent)));
            string temporary = path + ".tmp";
            new XDocument(root).Save(temporary);
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temporary, path);
        }

        private static List<string> Tokens(XElement element)
        {
            return element.Elements("p").Select(p => p.Value).ToList();
        }

        private static IEnumerable<XElement> Elements(IEnumerable<string> tokens)
        {
            return tokens.Select(t => new XElement("p", t));
        }

        private static HashSet<string> Words(XAttribute attribute)
        {
            return attribute == null ? null : new HashSet<string>(attribute.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        internal static byte[] FromHex(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(text.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return bytes;
        }
    }
}
