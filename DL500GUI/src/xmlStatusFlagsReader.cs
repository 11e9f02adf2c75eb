/*
 * Reads status flag definitions for each device element under commandcontrol and keeps them as a
 * list of StatusDeviceData. The constructor selects the device nodes and parses them at once;
 * afterwards GetSatusList only returns the stored list. For each device, the attributes give its
 * enum id, translated name and database field names, and the flags children become StatusData
 * entries with numbered, translated captions and default visibility.
 */
namespace DL500GUI
{
    using System;
	using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Xml;
    using DL500.Utilities;

	/// <summary>
	/// Reads the status flag definitions of all devices from file.
	/// </summary>
	internal class XmlStatusFlagsReader : XmlBaseParser
    {
        /// <summary>
        /// XML namespace
        /// </summary>
        private const string NAME_SPACE = "BridaFen\\ATS\\device";

        #region Data members

        /// <summary>
        /// Device list
        /// </summary>
        private XmlNodeList deviceList;

        /// <summary>
        /// Device data.
        /// </summary>
        private List<StatusDeviceData> deviceDataList;
        #endregion

        /// <summary>
        /// Parsing happens during construction, so a malformed id or other conversion failure makes
        /// the constructor throw.
        /// </summary>
        public XmlStatusFlagsReader(string FilePath)
            : base(FilePath, NAME_SPACE)
        {
            // The device nodes must be selected before Read runs, since Read iterates over this
            // field.
            deviceList = mXmlRoot.SelectNodes("/ats:commandcontrol/ats:device", mNsmgr);
            // Read fills the field itself and returns the same list, so the assignment stores the
            // same list.
            deviceDataList = Read();
        }

        /// <summary>
        /// Returns the stored list, not a copy, so callers' changes are seen by every other holder
        /// of it.
        /// </summary>
        public List<StatusDeviceData> GetSatusList
        {
            get {
                return deviceDataList; 
            }
        }
     

        private List<StatusDeviceData> Read(){
            // A new list is created on every call, replacing any earlier result.
            deviceDataList = new List<StatusDeviceData>();

            foreach (XmlNode node in deviceList)
            {
                // Devices are added in file order, one StatusDeviceData each.
                StatusDeviceData data = new StatusDeviceData();
                XmlAttributeCollection atrCollection = node.Attributes;
                foreach (XmlNode atrItem in atrCollection)
                {
                    // check attributies
                    if (atrItem.Name.Equals("id", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Enum.Parse ignores case but throws when the text names no ATSDevices
                        // member.
                        data.Id = (int)Enum.Parse(typeof(ATSDevices), atrItem.InnerText, true);
                    } else if (atrItem.Name.Equals("text", StringComparison.InvariantCultureIgnoreCase))
                    {
                        data.Name = DL500.Config.CultureResources.GetString(atrItem.InnerText);
                    }
                    else if (atrItem.Name.Equals("table", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Empty table, index_field and name_field values are skipped, leaving
                        // those properties at their default instead of an empty string.
                        if(!atrItem.InnerText.Equals(string.Empty, StringComparison.InvariantCultureIgnoreCase))
                            data.TableName = atrItem.InnerText;
                    }
                    else if (atrItem.Name.Equals("index_field", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!atrItem.InnerText.Equals(string.Empty, StringComparison.InvariantCultureIgnoreCase))
                            data.IndexField = atrItem.InnerText;
                    }
                    else if (atrItem.Name.Equals("name_field", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!atrItem.InnerText.Equals(string.Empty, StringComparison.InvariantCultureIgnoreCase))
                            data.NameField = atrItem.InnerText;
                    }
                }
                // The flag counter resets for each device and counts only flags that have a text
                // attribute.
                int statusFlagCount = 0;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.LocalName.Equals("flags", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Each flags child starts a new list, so with several flags elements only
                        // the last one's entries are kept, though numbering continues across them.
                        data.DeviceStatusList = new List<StatusData>();
                        foreach (XmlNode flags in child.ChildNodes)
                        {
                            // Whitespace and comments inside flags are skipped.
                            if (flags.NodeType != XmlNodeType.Element)
                                continue;
                            StatusData statusData = new StatusData();
                            foreach (XmlNode atr in flags.Attributes)
                            {
                                if (atr.Name.Equals("id", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    statusData.Id = atr.InnerText;
                                } else if (atr.Name.Equals("text", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Captions are numbered in order; for example, flags with
                                    // texts Power and Fault become "1. Power" and "2. Fault", and
                                    // a flag without text takes no number.
                                    statusFlagCount++;
                                    statusData.Name = string.Format("{0}. {1}", statusFlagCount,DL500.Config.CultureResources.GetString(atr.InnerText));
                                } else if (atr.Name.Equals("default", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Only "true" in any case turns Default and Show on; any other
                                    // value turns both off, and without the attribute both keep
                                    // their defaults.
                                    if (atr.InnerText.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        statusData.Default = true;
                                        statusData.Show = true;
                                    }
                                    else
                                    {
                                        statusData.Default = false;
                                        statusData.Show = false;
                                    }
                                }
                            }
                            data.DeviceStatusList.Add(statusData);
                        }
                    }
                }
                // A device without any flags element is still added, with DeviceStatusList unset.
                deviceDataList.Add(data);
            }
            return deviceDataList;
        }
	}
}
