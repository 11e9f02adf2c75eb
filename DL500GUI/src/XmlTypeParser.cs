/*
 * Reads enum definitions from an XML file and hands them out one at a time. Each enum comes back
 * as a type name, an array of display strings and a parallel array of ids. The base constructor
 * loads the file, and this constructor selects every ats:enum under the ats:types root.
 * GetNextEnumType then walks that list with a counter kept across calls, so callers loop until it
 * returns false. Texts are looked up through CultureResources; event-type enums get their id as a
 * prefix, and the two location-description enums turn id ranges into one entry per device,
 * numbered from the GlobalData location tables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Globalization;

using DL500.Panel.Template;
using DL500.Config;
using Template = DL500.Panel.Template;

using DL500GUI.Reflection;
using System.Windows.Forms;

namespace DL500GUI
{
    /// <summary>
    /// used to read enums from xml
    /// </summary>
    class XmlTypeParser: XmlBaseParser 
    {
        #region Consts definitions
        /// <summary>
        /// Namespace URI that the base class binds to the "ats" prefix; the XPath in the
        /// constructor matches only elements in this namespace.
        /// </summary>
        private const string NAME_SPACE = @"BridaFen\ATS\enums";
        #endregion

        #region Private data members
        /// <summary>
        /// enums list
        /// </summary>
        private XmlNodeList m_enumList;
        /// <summary>
        /// counter of read enums
        /// </summary>
        private int m_enumCounter;
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="FilePath">path of xml file</param>
        public XmlTypeParser(string FilePath) : base(FilePath, NAME_SPACE)
        {
            //get nodes of enums from xml file
            m_enumList = mXmlRoot.SelectNodes(@"/ats:types/ats:enum", mNsmgr);            
        }

        /// <summary>
        /// Read split events type from current enum
        /// if output parameter sTypeName have event type like type - "zone", string property use to
        /// create static list of string for combobox
        /// </summary>
        /// <returns>true - enum type was read success<br>false - otherwise</returns>
        public bool GetNextEnumType(out string sTypeName, out string[] sValueList, out int[] iIndexList)
        {
            // The outputs first get one-element placeholder arrays, so every false return still
            // leaves them assigned; a successful read replaces them.
            sTypeName = "";
            sValueList = new string[1];
            iIndexList = new int[1];
            XmlNode parentNode;

            List<StringData> list = new List<StringData>();           
                                          
            //get next texts 
            parentNode = m_enumList.Item(m_enumCounter);
            // Item returns null once the counter has passed the last enum, which is how the
            // caller's loop ends.
            if (parentNode == null)
            {
                return false;
            }

            //increase counter of parser
            m_enumCounter += 1;

            //---------------------------------------------------------
            // processing name attribute
            //---------------------------------------------------------
            XmlAttributeCollection xmlAttr = parentNode.Attributes;
            // The counter has already moved on, so when an enum is rejected here or below the call
            // returns false, but the next call reads the following enum.
            if (xmlAttr.Count == 0)
            {
                return false;
            }
            // Only the first attribute is checked, and its name must be exactly "name", case
            // included.
            if (xmlAttr[0].Name == @"name")
            {
                sTypeName = xmlAttr[0].Value;
            }
            else
            {
                return false;
            }
            //---------------------------------------------------------
            // processing event list
            //---------------------------------------------------------
            XmlNodeList eventsList = parentNode.ChildNodes;
            if (eventsList != null)
            {
                /// is this list in xml file zoneLocationDescription?
                if (sTypeName.Equals("zoneLocationDescription") ||
                    sTypeName.Equals("outputLocationDescription"))
                {
                    // Location enums: each child holds a format text and an id range; the ranges
                    // are collected here and expanded by GeneratEnumItems.
                    for (int i = 0; i < eventsList.Count; i++)
                    {                        
                        XmlNode eveNode = eventsList.Item(i);
                        //get atributes of events
                        xmlAttr = eveNode.Attributes;
                        StringData str = new StringData();
                        // startId defaults to 0 and endId to -1, so a child without id_end gives
                        // an empty range and adds no items.
                        str.endId = -1;
                        //processing
                        foreach (XmlNode attrNode in xmlAttr)
                        {
                            // Attribute names match in any case and in any order; values are
                            // parsed with the invariant culture, so a non-numeric value throws
                            // FormatException.
                            if (attrNode.Name.Equals("id_start", StringComparison.InvariantCultureIgnoreCase))
                            {
                                str.startId = Convert.ToInt32(attrNode.InnerText, CultureInfo.InvariantCulture);
                            }
                            else if (attrNode.Name.Equals("id_end", StringComparison.InvariantCultureIgnoreCase))
                            {
                                str.endId = Convert.ToInt32(attrNode.InnerText, CultureInfo.InvariantCulture);
                            }
                        }
                        // The localized text is kept as a composite format string that
                        // GeneratEnumItems fills with one or two numbers.
                        str.Str = CultureResources.GetString(eveNode.InnerText);
                        list.Add(str);
                    }

                    // Returns true even when no range yields any item, in which case both arrays
                    // are empty.
                    GeneratEnumItems(sTypeName, list, out sValueList, out iIndexList);  
                    return true;
                }
                else
                {                    
                    // Other enums: one entry per child, with each id and its text at the same
                    // position in the two arrays.
                    sValueList = new string[eventsList.Count];
                    iIndexList = new int[eventsList.Count];
                    for (int i = 0; i < eventsList.Count; i++)
                    {
                        XmlNode eveNode = eventsList.Item(i);
                        //get atributes of events                        
                        xmlAttr = eveNode.Attributes;
                        if (xmlAttr.Count == 0)
                        {
                            return false;
                        }
                        // If the first attribute is not id_start, the id at this position stays 0.
                        if (xmlAttr[0].Name == @"id_start")
                        {
                            iIndexList[i] = Convert.ToInt32(xmlAttr[0].Value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        // Event-type enums show the id before the text, e.g. id_start 12 gives
                        // "12. " followed by the localized text; all other enums show the text
                        // alone.
                        if (sTypeName.Equals("AreaEventType", StringComparison.CurrentCultureIgnoreCase) ||
                            sTypeName.Equals("PanelEventType", StringComparison.CurrentCultureIgnoreCase)||
                            sTypeName.Equals("SystemEventType", StringComparison.CurrentCultureIgnoreCase)||
                            sTypeName.Equals("ZoneEventType", StringComparison.CurrentCultureIgnoreCase)||
                            sTypeName.Equals("RASEventType", StringComparison.CurrentCultureIgnoreCase)||
                            sTypeName.Equals("CSEventType", StringComparison.CurrentCultureIgnoreCase)||
                            sTypeName.Equals("ExternalTriggerType", StringComparison.CurrentCultureIgnoreCase)||
                            sTypeName.Equals("UserEventType", StringComparison.CurrentCultureIgnoreCase)||
                            sTypeName.Equals("OutputEventType", StringComparison.CurrentCultureIgnoreCase)||
                            sTypeName.Equals("FilterEventType", StringComparison.CurrentCultureIgnoreCase)||
                            sTypeName.Equals("DGPEventType", StringComparison.CurrentCultureIgnoreCase))
                        {
                            sValueList[i] = string.Format("{0}. {1}", iIndexList[i], 
                                                             CultureResources.GetString(eveNode.InnerText));
                        }
                        else
                        {                            
                            sValueList[i] = CultureResources.GetString(eveNode.InnerText);                            
                        }

                    }
                    return true;
                }
            }
            return false;
        }

        #region private methods
        /// <summary>
        /// Turns each id range into consecutive entries: ranges 1..8 and 9..16 give 16 ids, 1 to
        /// 16, and each id's text comes from the format string of its own range. A range whose
        /// endId is below its startId counts for nothing. For any other type name both arrays stay
        /// null.
        /// </summary>
        private static void GeneratEnumItems(string sTypeName, List<StringData> list, out string[] sValueList, out int[] iIndexList)
        {
            sValueList = null;
            iIndexList = null;

            switch (sTypeName)
            {
                case "zoneLocationDescription":
                case "outputLocationDescription":
                    int dimension = 0;
                    foreach (StringData str in list)
                    {
                        if (str.endId >= str.startId)
                        {
                            dimension += str.endId - str.startId+1;
                        }
                    }

                    sValueList = new string[dimension];
                    iIndexList = new int[dimension];

                    // j indexes the output arrays across all ranges, so after the loops it equals
                    // dimension.
                    int j = 0;
                    foreach (StringData str in list)
                    {
                        for (int i = str.startId; i <= str.endId; i++)
                        {
                            iIndexList[j] = i;
                            
                            int dgpNo;
                            int inputNo;
                            if (sTypeName.Equals("zoneLocationDescription",
                                                StringComparison.InvariantCultureIgnoreCase))
                            {
                                DeviceCountingZones(i, out dgpNo, out inputNo);
                            }
                            else
                            {
                                DeviceCountingOutputs(i, out dgpNo, out inputNo);
                            }

                            // A dgpNo of 0 or less means no device number, so only inputNo is
                            // passed to the format string; DeviceCountingZones also gives 0 for
                            // DGP zones in the first itemsCount ids.
                            if (dgpNo <= 0)
                            {
                                sValueList[j] = string.Format(str.Str, inputNo);
                            }
                            else if (dgpNo > 0)
                            {
                                sValueList[j] = string.Format(str.Str, dgpNo, inputNo);
                            }
                            j++;
                        }
                    }
                    break;
                default:                    
                    break;
            }           
        }
        #endregion

        #region private methods - duplyce from EventManagerR
        private static void DeviceCountingZones(int index, out int dgpNo, out int inputNo)
        {
            DeviceLocation deviceInfo = new DeviceLocation();
            bool equal = false;            

            // Takes the entry just before the first one whose startGlobalNo is above index; if no
            // entry starts above index, the last entry is used.
            for (int index1 = 0; index1 < GlobalData.zoneLocation.Length; ++index1)
            {
                if (index < GlobalData.zoneLocation[index1].startGlobalNo)
                {
                    deviceInfo = GlobalData.zoneLocation[index1 - 1];
                    equal = true;
                    break;
                }
            }

            if (!equal)
            {
                deviceInfo = GlobalData.zoneLocation[GlobalData.zoneLocation.Length - 1];
            }
            // Panel zones keep the global number and expander zones are numbered from 1 within
            // their block; any other location, liRAS included, gives -1 for both.
            switch (deviceInfo.location)
            {
                case ELocation.liPanel:
                    dgpNo = -1;
                    inputNo = index;
                    return;
                case ELocation.liExpander:
                    dgpNo = -1;
                    inputNo = index - deviceInfo.startGlobalNo + 1;
                    return;
                case ELocation.liDGP:
                    int displacement = 0;
                    // Above 256 the index is moved down by 240 and 16 is added back to the input
                    // number. With itemsCount 8, index 20 gives dgpNo 19/8 = 2 and inputNo 20 - 16
                    // = 4; index 260 becomes 20, so dgpNo is 2 and inputNo is 4 + 16 = 20.
                    if (index > 256)
                    {
                        index = index - 256 + 16;
                        displacement = 16;
                    }

                    // dgpNo counts from 0 and comes from the global index, not from the entry's
                    // startGlobalNo.
                    dgpNo = (index - 1) / deviceInfo.itemsCount;
                    inputNo = index - dgpNo * deviceInfo.itemsCount + displacement;
                    return;
                default:
                    dgpNo = -1;
                    inputNo = -1;
                    return;                    
            }
        }
        private static void DeviceCountingOutputs(int index, out int dgpNo, out int inputNo)
        {
            DeviceLocation deviceInfo = new DeviceLocation();
            bool equal = false;            

            // Same lookup as for zones, but over GlobalData.outputLocation.
            for (int index1 = 0; index1 < GlobalData.outputLocation.Length; ++index1)
            {
                if (index < GlobalData.outputLocation[index1].startGlobalNo)
                {
                    deviceInfo = GlobalData.outputLocation[index1 - 1];
                    equal = true;
                    break;
                }
            }

            if (!equal)
                deviceInfo = GlobalData.outputLocation[GlobalData.outputLocation.Length - 1];
            // Panel and expander outputs are numbered as for zones; DGP and RAS outputs get a
            // device number starting at 1, and other locations get -1 for both.
            switch (deviceInfo.location)
            {
                case ELocation.liPanel:
                    dgpNo = -1;
                    inputNo = index;
                    return;                    
                case ELocation.liExpander:
                    dgpNo = -1;
                    inputNo = index - deviceInfo.startGlobalNo + 1;
                    return;
                case ELocation.liDGP:
                    // DGP outputs are numbered from the entry's start: with startGlobalNo 33 and
                    // itemsCount 8, index 42 gives dgpNo 9/8 + 1 = 2 and inputNo 42 - 33 + 1 - 8 =
                    // 2.
                    dgpNo = (index - deviceInfo.startGlobalNo) / deviceInfo.itemsCount + 1;
                    inputNo = index - deviceInfo.startGlobalNo + 1 - (dgpNo - 1) * deviceInfo.itemsCount;
                    return;
                case ELocation.liRAS:
                    // RAS outputs use the same arithmetic, but dgpNo is first computed from 0 and
                    // then incremented.
                    dgpNo = (index - deviceInfo.startGlobalNo) / deviceInfo.itemsCount;
                    inputNo = index - deviceInfo.startGlobalNo + 1 - dgpNo * deviceInfo.itemsCount;
                    dgpNo = dgpNo + 1;
                    return;
                default:
                    dgpNo = -1;
                    inputNo = -1;
                    return;
            }            
        }
        #endregion

        /// <summary>
        /// text with range of ids
        /// </summary>
        private struct StringData
        {
            /// <summary>
            /// First id of the range, read from id_start; it stays 0 when that attribute is absent.
            /// </summary>
            public int startId;
            /// <summary>
            /// Last id of the range, read from id_end and included in the range.
            /// </summary>
            public int endId;
            /// <summary>
            /// Localized composite format text that each id in the range is formatted with.
            /// </summary>
            public string Str;
        }
    }
}
