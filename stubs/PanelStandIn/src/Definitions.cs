// Stands in for the control panel (a device): the panel's record kinds and status flags, read
// from the project's own data files (the synchronisation program and the control definition of
// the panel's model and firmware), so that the panel and the program agree.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ace.Ats;
using DL500.Config;
using DL500.Utilities;
using DL500.Utilities.Configuration;

namespace PanelStandIn
{
    /// <summary>
    /// A block of the synchronisation program: a record kind with its index range and messages.
    /// </summary>
    internal sealed class SyncBlock
    {
        internal int Kind;
        internal int Minimum;
        internal int Maximum;
        internal string Test;
        internal string Available;
        internal string MultiDelete;
        // The property that carries the record index (the let whose value is <index/>).
        internal string Key = "index";
        internal List<string> Reads = new List<string>();
        internal List<string> Updates = new List<string>();
        internal List<string> Deletes = new List<string>();
        // The fault for a read of a missing record.
        internal AtsFaultCode Missing = AtsFaultCode.NoObject;
    }

    internal sealed class Definitions
    {
        private static readonly XNamespace device = "BridaFen\\ATS\\device";

        internal string Global;
        internal List<SyncBlock> Blocks = new List<SyncBlock>();
        // Status type (ATSDevices) → the ids of its flags.
        internal Dictionary<int, List<string>> Flags = new Dictionary<int, List<string>>();

        internal static Definitions Load(string model, string firmware)
        {
            var result = new Definitions();
            PanelModelData data = PanelModelData.ValueOf(model);
            XElement program = Read(data.GetSynchronizationDefinition(firmware));
            result.Global = (string)program.Attribute("global");
            foreach (XElement element in program.Elements("block"))
            {
                var block = new SyncBlock
                {
                    Kind = (int)element.Attribute("type"),
                    Minimum = (int)element.Attribute("min"),
                    Maximum = (int)element.Attribute("max"),
                    Test = (string)element.Attribute("test"),
                    Available = (string)element.Attribute("available"),
                    MultiDelete = (string)element.Attribute("multidelete")
                };
                XElement key = element.Descendants("let").FirstOrDefault(let => let.Element("index") != null);
                if (key != null)
                    block.Key = (string)key.Attribute("name");
                foreach (XElement upload in element.Elements("upload"))
                    block.Reads.AddRange(upload.Elements("message").Select(m => (string)m.Attribute("name")));
                foreach (XElement download in element.Elements("download"))
                {
                    block.Updates.AddRange(download.Elements("update").Select(m => (string)m.Attribute("name")));
                    block.Deletes.AddRange(download.Elements("delete").Select(m => (string)m.Attribute("name")));
                }
                result.Blocks.Add(block);
            }
            string control = data.GetControlDefinition(firmware);
            if (control != null)
            {
                foreach (XElement element in Read(control).Elements(device + "device"))
                {
                    ATSDevices type;
                    if (System.Enum.TryParse((string)element.Attribute("id"), out type))
                        result.Flags[(int)type] = element.Descendants(device + "flag").Select(f => (string)f.Attribute("id")).ToList();
                }
            }
            return result;
        }

        private static XElement Read(string name)
        {
            using (var stream = new LoaderStream(name))
                return XDocument.Load(stream).Root;
        }
    }
}
