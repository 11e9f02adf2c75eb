/*
 * Loads the device property definitions from an XML file into an in-memory device list, and
 * publishes the global restriction rules through GlobalData. The constructor does all the parsing:
 * ReadAllDevices walks each device element, ReadValidationSection reads its validation rules, and
 * BuildDeviceTree with GetPropDetails builds a TreeNode hierarchy whose Tag objects hold each
 * property's settings. One order counter is shared by reference through these calls, so properties
 * are numbered in document order across categories and nested sub properties. After construction
 * the public Get methods only read the list, scanning it for a case-insensitive device-name match.
 */
namespace DL500GUI
{
    using System;
    using System.Collections;
	using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Xml;
    using System.Globalization;
    using DL500;
    using DL500GUI.Reflection;
    using DL500.Utilities;

    /// <summary>
    ///  Class for reading the details of all devices from file.
    /// </summary>
	internal class XmlPropertyParser : XmlBaseParser
	{
        /// <summary>
        /// XML namespace
        /// </summary>
        private const string NAME_SPACE = "BridaFen\\ATS\\devices";

        #region Data members

        /// <summary>
        /// Device data.
        /// </summary>
        private ArrayList mDevicelist;
        #endregion

        /// <summary>
        /// Initializes a new instance of the XmlPropertyParser class.
        /// </summary>
        /// <param name="filePath">File path name.</param>
        public XmlPropertyParser(string filePath)
            : base(filePath, NAME_SPACE)
        {
            // The list must exist before ReadAllDevices appends to it. The global rules are read
            // afterwards, and GlobalData receives null when that read fails or finds no section.
            mDevicelist = new ArrayList();
            // Conversion errors in device attributes are not caught here, so a bad maxrecords
            // value makes the constructor throw.
            ReadAllDevices();
            // read global restriction definitons into structure
            GlobalData.mListOfGlobalLimitRules = ReadGlobalLimitationRules();
        }

        /// <summary>
        /// Get data validation rules for a device combination
        /// </summary>
        public List<ValidationRule> GetDeviceValidationRules(string deviceName)
        {
            // Linear scan; the first device whose name matches without regard to case wins, so a
            // duplicate device name later in the file is never returned.
            for (int ii = 0; ii < mDevicelist.Count; ii++)
            {
                TDeviceData tData = (TDeviceData)(mDevicelist[ii]);
                if(tData.DeviceName.Equals(deviceName, StringComparison.InvariantCultureIgnoreCase)){
                    // This is null when the device had no validation section as its first child,
                    // so callers cannot tell that case from an unknown device.
                    return tData.validRules;
                }
            }
            // An unknown device gives null, the same as a device with no rules.
            return null;
        }

        /// <summary>
        /// Get tree node form devlist with name.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="tableName">Name of device table.</param>
        /// <param name="recordsLimit">Maximum record count of the device.</param>
        /// <returns>TreeNode or null if no matching device is found.</returns>
        public TreeNode GetDeviceData(string deviceName, out string tableName, out int recordsLimit)
        {
            // Same case-insensitive first-match scan as the other lookups; both out values are set
            // on every path, as C# requires.
            for (int ii = 0; ii < mDevicelist.Count; ii++)
            {
                TDeviceData tData = (TDeviceData)(mDevicelist[ii]);
                if (tData.DeviceName.Equals(deviceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // MaxRecordsLimit is -1 when the device had no maxrecords attribute, so a
                    // found device can report the same limit as a missing one.
                    recordsLimit = tData.MaxRecordsLimit;
                    tableName = tData.TableName;
                    return tData.PropertyTree;
                }
            }
            // No match: callers see -1, an empty table name and a null tree.
            recordsLimit = -1;
            tableName = "";
            return null;
        }

        /// <summary>
        /// Get tree node form devlist with name.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <returns>TreeNode or null if no matching device is found.</returns>
        public TreeNode GetDeviceData(string deviceName)
        {
            // Same lookup as the overload above, but only the property tree is returned.
            for (int ii = 0; ii < mDevicelist.Count; ii++)
            {
                TDeviceData tData = (TDeviceData)(mDevicelist[ii]);
                if (tData.DeviceName.Equals(deviceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return tData.PropertyTree;
                }
            }

            return null;
        }

        /// <summary>
        /// Get maximum record count of a device.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <returns>Record limit or -1 if no matching device is found.</returns>
        public int GetDeviceMaxRecords(string deviceName)
        {
            // A null name returns -1 before the loop, so Equals is never called with a null
            // argument.
            if (deviceName == null)
                return -1;

            // Returns the stored limit of the first case-insensitive name match; the stored -1
            // default means no limit was given.
            for (int ii = 0; ii < mDevicelist.Count; ii++)
            {
                TDeviceData tData = (TDeviceData)(mDevicelist[ii]);
                if (tData.DeviceName.Equals(deviceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return tData.MaxRecordsLimit;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the key field name from the device's key attribute, or an empty string for a
        /// null or unknown name. A device without a key attribute returns whatever KeyFieldName
        /// held by default.
        /// </summary>
        public string GetKeyName(string deviceName)
        {
            // A null name is handled before the scan and gives the same empty result as a miss.
            if (deviceName == null)
                return "";

            for (int ii = 0; ii < mDevicelist.Count; ii++)
            {
                TDeviceData tData = (TDeviceData)(mDevicelist[ii]);
                if (tData.DeviceName.Equals(deviceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return tData.KeyFieldName;
                }
            }

            // An empty string here means either no match or no name given.
            return "";
        }

        /// <summary>
        /// Read global limitation rules from xml
        /// </summary>
        private Dictionary<string, List<SqlValues>> ReadGlobalLimitationRules()
        {
            // Any exception in this section, such as a value that does not fit Int16, discards
            // everything read so far and the method returns null.
            try
            {
                // Maps a devtype attribute to a list of SqlValues entries, each pairing one sql
                // text with one value-to-LimitItem mapping.
                Dictionary<string, List<SqlValues>> limitationRules = new Dictionary<string, List<SqlValues>>();
                // Only the first global_restrictions element is used; others are ignored.
                XmlNodeList devNodes = mXmlRoot.SelectNodes("/ats:devices/ats:global_restrictions", mNsmgr);
                // A missing section yields null, not an empty dictionary.
                if (devNodes.Count == 0)
                    return null;

                // handle devices one by one
                foreach (XmlNode devItem in devNodes[0].ChildNodes)
                {
                    // Whitespace, comments and other non-element children carry no attributes and
                    // are skipped.
                    if (devItem.NodeType != XmlNodeType.Element)
                        continue;
                    XmlAttributeCollection atrCollection = devItem.Attributes;
                    // Stays null when the restriction element has no sql attribute; entries then
                    // carry a null Sql.
                    string sql = null;

                    foreach (XmlNode atrItem in atrCollection)
                    {
                        // check attributies
                        if (atrItem.Name.Equals("sql", StringComparison.InvariantCultureIgnoreCase))
                            sql = atrItem.Value;
                    }

                    // Only children named value are read; the value number comes from their value
                    // attribute.
                    foreach (XmlNode node1 in devItem.ChildNodes)
                    {
                        if (node1.LocalName.Equals("value", StringComparison.InvariantCultureIgnoreCase))
                        {
                            atrCollection = node1.Attributes;
                            // Without a value attribute the key stays 0. With one, Convert.ToInt16
                            // throws above 32767 or below -32768, which ends the whole read
                            // through the catch below.
                            short value = 0;
                            foreach (XmlNode atrItem1 in atrCollection)
                            {
                                // check attributies
                                if (atrItem1.Name.Equals("value", StringComparison.InvariantCultureIgnoreCase))
                                    value = Convert.ToInt16(atrItem1.Value);
                            }
                            foreach (XmlNode node2 in node1.ChildNodes)
                            {
                                // Only element children of a value node define a field, so text
                                // and comments between them are ignored.
                                if (node2.NodeType != XmlNodeType.Element)
                                    continue;
                                atrCollection = node2.Attributes;
                                string devType= null;
                                // A fresh LimitItem per field element; Default stays unset unless
                                // a default attribute is present.
                                LimitItem limarg = new LimitItem();
                                foreach (XmlNode atrItem2 in atrCollection)
                                {
                                    if (atrItem2.Name.Equals("devtype", StringComparison.InvariantCultureIgnoreCase))
                                        devType = atrItem2.Value;
                                    else if (atrItem2.Name.Equals("default", StringComparison.InvariantCultureIgnoreCase))
                                        limarg.Default = atrItem2.Value;
                                }
                                // The field name is the element's inner text, including any nested
                                // text.
                                limarg.Field = node2.InnerText;
                                // Each devtype collects a list of entries, each with one value and
                                // one field. An entry without a devtype attribute is skipped.
                                if (devType == null)
                                    continue;
                                // Every entry gets its own single-key dictionary. For example,
                                // sql="S" with value="2" whose child is <f devtype="A">X</f> adds
                                // {Sql=S, ValueItems={2: Field X}} to the list under "A", creating
                                // the list if A is new.
                                if (limitationRules.ContainsKey(devType))
                                {
                                    List<SqlValues> lSqlVal = limitationRules[devType];
                                    SqlValues sqlVal = new SqlValues();
                                    sqlVal.ValueItems = new Dictionary<int, LimitItem>();
                                    sqlVal.ValueItems.Add(value, limarg);
                                    sqlVal.Sql = sql;
                                    lSqlVal.Add(sqlVal);
                                }
                                else
                                {
                                    List<SqlValues> lSqlVal = new List<SqlValues>();
                                    SqlValues sqlVal = new SqlValues();
                                    sqlVal.ValueItems = new Dictionary<int, LimitItem>();
                                    sqlVal.ValueItems.Add(value, limarg);
                                    sqlVal.Sql = sql;

                                    lSqlVal.Add(sqlVal);
                                    limitationRules.Add(devType, lSqlVal);
                                }

                            }
                        }
                    }
                }
                // Devtypes that never appeared have no key, so readers must handle a missing
                // entry.
                return limitationRules;
            }
            catch (Exception)
            {
                // The exception detail is dropped; the caller only sees null.
                return null;
            }
        }

        /// <summary>
        /// Read all devices from XML file.
        /// </summary>
        private void ReadAllDevices()
        {
            // handle devices one by one
            XmlNodeList devNodes = mXmlRoot.SelectNodes("/ats:devices/ats:device", mNsmgr);
            // Device elements are processed in file order, which sets the order of the list and so
            // which duplicate name the lookups find.
            foreach (XmlNode devItem in devNodes)
            {
                XmlAttributeCollection atrCollection = devItem.Attributes;
                TDeviceData devData = new TDeviceData();
                // -1 is kept when maxrecords is absent and means no record limit.
                devData.MaxRecordsLimit = -1; // default no limit

                // Attribute names are compared case-sensitively here, unlike the case-insensitive
                // checks elsewhere in this parser. maxrecords must parse as Int16 or the
                // conversion throws.
                foreach (XmlNode atrItem in atrCollection)
                {
                    // check attributies
                    if (atrItem.Name == "name")
                        devData.DeviceName = atrItem.Value;
                    else if (atrItem.Name == "maxrecords")
                        devData.MaxRecordsLimit = Convert.ToInt16(atrItem.Value, CultureInfo.InvariantCulture);
                    else if (atrItem.Name == "tablename")
                        devData.TableName = atrItem.Value;
                    else if (atrItem.Name == "key")
                        devData.KeyFieldName = atrItem.Value;
                }

                // read devices validation rules
                ReadValidationSection(devData, devItem);
                // node for all device data
                devData.PropertyTree = new TreeNode();

                // The order counter restarts at zero for each device, so the first property of
                // every device gets order number 1.
                int currentOrdNo = 0;
                // The counter is shared by reference through all nested BuildDeviceTree and
                // GetPropDetails calls, so sub properties continue the parent's numbering.
                BuildDeviceTree(devData.PropertyTree, devItem, ref currentOrdNo);

                // add data to devlist
                mDevicelist.Add(devData);

            }

        }

        /// <summary>
        /// Turns a type name from the XML into a name Type.GetType can resolve. The name gets the
        /// DL500GUI.Reflection prefix only if that prefixed type is found. Type.GetType with a name
        /// that is not assembly-qualified searches only the calling assembly and the core library,
        /// and returns null instead of throwing when the type is not found.
        /// </summary>
        private static string GetFullEditorTypeString(string typeName)
        {
            string baseTypeInReflectionAssembly = "DL500GUI.Reflection." + typeName;
            // For example, "FooEditor" becomes "DL500GUI.Reflection.FooEditor" when that class
            // exists; otherwise "FooEditor", or an assembly-qualified name, is kept unchanged.
            string result = (Type.GetType(baseTypeInReflectionAssembly) != null) ? baseTypeInReflectionAssembly : typeName;

            return result;
        }




        /// <summary>
        /// Get single property details from XML file node list.
        /// </summary>
        /// <param name="node">Node to use.</param>
        /// <param name="devItem">Device XML file node. The parent node into which
        /// the node is inserted.</param>
        /// <param name="category">Parameter category.</param>
        /// <param name="itemOrderNo">Order number of device node, i.e. property.</param>
        private void GetPropDetails(TreeNode node, XmlNode devItem, ref string category,
            ref int itemOrderNo)
        {
            // The tree node exists only once an id child has been read, so id must come before
            // subprop and before the last child, which both use treeNode.
            TreeNode treeNode = null;
            TDeviceNodeData devNodeData = new TDeviceNodeData();

            // preset empty values to min - max.
            // There might not be min - max values for all values.
            devNodeData.Max = "";
            devNodeData.Min = "";

            // Each child element of the property node sets one field; children with unknown names
            // are ignored.
            XmlNodeList detNodeList = devItem.ChildNodes;

            // An index loop is used because the last index triggers the final Tag store below.
            for (int detNdx = 0; detNdx < detNodeList.Count; detNdx++)
            {
                if (detNodeList.Item(detNdx).LocalName == "id")
                {
                    // The node text is the raw id, while the displayed caption comes from desc;
                    // the node is added under the parent passed in, which is the device root or
                    // the owning property for sub properties.
                    treeNode = new TreeNode(detNodeList.Item(detNdx).InnerText);
                    node.Nodes.Add(treeNode);
                    devNodeData.Id = detNodeList.Item(detNdx).InnerText;
                    // itemOrderNo was already incremented by BuildDeviceTree before this call, so
                    // this is the property's one-based position within the device.
                    devNodeData.Ord = itemOrderNo;
                    devNodeData.Category = category; // set category
                    treeNode.Tag = devNodeData;
                }
                else if (detNodeList.Item(detNdx).LocalName == "desc")
                {
                    // desc is a resource key resolved through CultureResources, so captions follow
                    // the configured culture.
                    devNodeData.Caption = DL500.Config.CultureResources.GetString(
                        detNodeList.Item(detNdx).InnerText);
                }
                else if (detNodeList.Item(detNdx).LocalName == "readonly")
                {
                    // Convert.ToBoolean accepts only "true" or "false" in any case, with
                    // surrounding spaces allowed, and throws otherwise. PermanentReadOnly keeps
                    // the value from the file, so ReadOnly can be changed later without losing it.
                    devNodeData.ReadOnly = Convert.ToBoolean(detNodeList.Item(detNdx).InnerText,
                        CultureInfo.InvariantCulture);
                    devNodeData.PermanentReadOnly = devNodeData.ReadOnly;
                }
                else if (detNodeList.Item(detNdx).LocalName == "type")
                {
                    // Type names go through GetFullEditorTypeString so that short names of
                    // reflection helper classes resolve.
                    devNodeData.Type = GetFullEditorTypeString(detNodeList.Item(detNdx).InnerText);
                }
                else if (detNodeList.Item(detNdx).LocalName == "converter")
                {
                    devNodeData.DataTypeConv = GetFullEditorTypeString(detNodeList.Item(detNdx).InnerText);
                }
                else if (detNodeList.Item(detNdx).LocalName == "hint")
                {
                    devNodeData.Hint = DL500.Config.CultureResources.GetString(
                        detNodeList.Item(detNdx).InnerText);
                }
                else if (detNodeList.Item(detNdx).LocalName == "min")
                {
                    devNodeData.Min = detNodeList.Item(detNdx).InnerText;
                }
                else if (detNodeList.Item(detNdx).LocalName == "max")
                {
                    devNodeData.Max = detNodeList.Item(detNdx).InnerText;
                }
                else if (detNodeList.Item(detNdx).LocalName == "editor")
                {
                    // The editor element holds its own children: name, maxselected, readsql and
                    // writesql.
                    XmlNodeList editorPropList = detNodeList.Item(detNdx).ChildNodes;
                    if (editorPropList != null)
                    {
                        foreach (XmlNode propItem in editorPropList)
                        {
                            if (propItem.LocalName == "name")
                            {
                                devNodeData.Editor = GetFullEditorTypeString(propItem.InnerText);
                            }
                            else if (propItem.LocalName == "maxselected")
                            {
                                // maxselected must fit Int16, or the conversion throws out of the
                                // parser.
                                devNodeData.extEditorData.SelectCount = Convert.ToInt16(propItem.InnerText,
                            CultureInfo.InvariantCulture);
                            }
                            else if (propItem.LocalName == "readsql")
                            {
                                // readsql holds a select command and a result list describing the
                                // selected columns.
                                foreach (XmlNode sqlItem in propItem.ChildNodes)
                                {
                                    if (sqlItem.LocalName.Equals("select_sql_cmd", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // read, and keep, SQL Select command
                                        devNodeData.extEditorData.EditDispSQL.selectSQL = sqlItem.InnerText;
                                    }
                                    else if (sqlItem.LocalName.Equals("result", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Each result element starts a new list, so a later result
                                        // element replaces the fields read from an earlier one.
                                        devNodeData.extEditorData.EditDispSQL.fieldsList = new List<TFieldData>();
                                        // One TFieldData variable is reused and filled for every
                                        // result child before it is added.
                                        TFieldData tData = new TFieldData();
                                        // Read SELECT result fields
                                        foreach (XmlNode resultNode in sqlItem.ChildNodes)
                                        {
                                            XmlAttributeCollection resultAtrCollection = resultNode.Attributes;

                                            // Each result child names one column; disp defaults to
                                            // false unless its attribute says otherwise.
                                            tData.name = resultNode.InnerText;
                                            tData.disp = false;
                                            foreach (XmlNode atrItem in resultAtrCollection)
                                            {
                                                // check attributies
                                                if (atrItem.Name == "disp")
                                                {
                                                    tData.disp = Convert.ToBoolean(atrItem.InnerText, CultureInfo.InvariantCulture);
                                                }
                                            }
                                            devNodeData.extEditorData.EditDispSQL.fieldsList.Add(tData);
                                        }
                                    }
                                }
                            }
                            else if (propItem.LocalName.Equals("writesql", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Each writesql element starts a new list, so only the last
                                // writesql in an editor is kept.
                                devNodeData.extEditorData.EditWriteSQL = new List<TWriteSQLData>();
                                TWriteSQLData tData = new TWriteSQLData();

                                foreach (XmlNode sqlItem in propItem.ChildNodes)
                                {
                                    if (sqlItem.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Each item child is one write command; foreach defaults
                                        // to false, and when set to true it marks the command
                                        // forEachSelected.
                                        tData.editWriteSQL = sqlItem.InnerText;
                                        tData.forEachSelected = false;

                                        XmlAttributeCollection resultAtrCollection = sqlItem.Attributes;

                                        foreach (XmlNode atrItem in resultAtrCollection)
                                        {
                                            // check attributies
                                            if (atrItem.Name == "foreach")
                                            {
                                                tData.forEachSelected = Convert.ToBoolean(atrItem.InnerText, CultureInfo.InvariantCulture);
                                            }
                                        }
                                        devNodeData.extEditorData.EditWriteSQL.Add(tData);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (detNodeList.Item(detNdx).LocalName == "dropdowneditor")
                {
                    // Drop-down editors are resolved the same way as other type names.
                    devNodeData.DropDownEditor = GetFullEditorTypeString(detNodeList.Item(detNdx).InnerText);
                }
                else if (detNodeList.Item(detNdx).LocalName == "subprop")
                {
                    // for sub properties defined under one property, create a
                    // property bag type which gets the sub properties as properties
                    devNodeData.Type = typeof(PropBag).AssemblyQualifiedName;
                    // The sub property elements are added as child nodes of this property's tree
                    // node and take the next order numbers from the shared counter. The nested
                    // call starts with its own empty category.
                    BuildDeviceTree(treeNode, detNodeList.Item(detNdx), ref itemOrderNo);
                }
                else if (detNodeList.Item(detNdx).LocalName == "default")
                {
                    // Default is kept as raw text; it is not converted here.
                    devNodeData.Default = detNodeList.Item(detNdx).InnerText;
                }
                else if (detNodeList.Item(detNdx).LocalName == "access_limit")
                {
                    // access_limit maps a numeric value to a list of names, each with a default
                    // value, stored as grayOutData.
                    XmlNodeList accLimit = detNodeList.Item(detNdx).ChildNodes;
                    if (accLimit != null)
                    {

                        // Dictionary.Add throws on a repeated key, so two children with the same
                        // value attribute, or two children both lacking it before any value is
                        // seen, end the parse with an exception.
                        Dictionary<int,List<NameDefValue>> mlist = new Dictionary<int,List<NameDefValue>>();
                        // key carries over between children, so a child without a value attribute
                        // reuses the previous child's key, or -1 for the first one.
                        int key = -1;
                        foreach (XmlNode limItem in accLimit)
                        {
                            List<NameDefValue> mNames = new List<NameDefValue>();
                            XmlAttributeCollection resultAtrCollection = limItem.Attributes;

                            // value is read from the attribute's InnerXml and must parse as Int32.
                            foreach (XmlNode atrItem in resultAtrCollection)
                            {
                                // check attributies
                                if (atrItem.Name == "value")
                                    key = Convert.ToInt32(atrItem.InnerXml, CultureInfo.InvariantCulture);
                            }

                            foreach (XmlNode names in limItem.ChildNodes)
                            {
                                NameDefValue nameDefValue = new NameDefValue();
                                resultAtrCollection = names.Attributes;

                                // default maps "true" to 1, "false" to 0, an empty string to that
                                // empty string, and anything else through Convert.ToInt16. For
                                // example, <n default="7">Speed</n> gives Name Speed with DefValue
                                // 7.
                                foreach (XmlNode atr in resultAtrCollection)
                                {
                                    if (atr.Name == "default")
                                    {
                                        if (atr.InnerText.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                                            nameDefValue.DefValue = 1;
                                        else if (atr.InnerText.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                                            nameDefValue.DefValue = 0;
                                        else if (atr.InnerText.Length == 0)
                                            nameDefValue.DefValue = atr.InnerText;
                                        else
                                            nameDefValue.DefValue = Convert.ToInt16(atr.InnerText);
                                    }
                                }
                                // The name is the child's inner text, independent of its
                                // attributes.
                                nameDefValue.Name = names.InnerText;
                                mNames.Add(nameDefValue);
                            }
                            // assign list into key
                            mlist.Add(key, mNames);
                        }
                        // assign list into device data
                        devNodeData.grayOutData = mlist;
                    }
                }
                else if (detNodeList.Item(detNdx).LocalName == "type_modifier")
                {
                    // type_modifier has the same layout as access_limit: numeric keys mapping to
                    // lists of NameType entries, stored as typeModifierData.
                    XmlNodeList typeMod = detNodeList.Item(detNdx).ChildNodes;
                    if (typeMod != null)
                    {
                        Dictionary<int, List<NameType>> mlist = new Dictionary<int, List<NameType>>();
                        // As with access_limit, the key carries over from the previous child and
                        // repeated keys make Dictionary.Add throw.
                        int key = -1;

                        foreach (XmlNode typeMod_i in typeMod)
                        {
                            List<NameType> mNames = new List<NameType>();
                            XmlAttributeCollection resultAtrCollection = typeMod_i.Attributes;

                            // value must parse as Int32 from the attribute's InnerXml.
                            foreach (XmlNode atrItem in resultAtrCollection)
                            {
                                // check attributies
                                if (atrItem.Name == "value")
                                    key = Convert.ToInt32(atrItem.InnerXml, CultureInfo.InvariantCulture);
                            }

                            foreach (XmlNode names in typeMod_i.ChildNodes)
                            {
                                NameType nameDefValue = new NameType();
                                resultAtrCollection = names.Attributes;

                                // The name, value and mask attributes are kept as text; none is
                                // converted here.
                                foreach (XmlNode atr in resultAtrCollection)
                                {
                                    if (atr.Name == "name")
                                    {
                                        nameDefValue.Name = atr.InnerText;
                                    }
                                    else if (atr.Name == "value")
                                    {
                                        nameDefValue.DefValue = atr.InnerText;
                                    }
                                    else if (atr.Name == "mask")
                                    {
                                        nameDefValue.Mask = atr.InnerText;
                                    }
                                }
                                // The entry's type name is the child's inner text.
                                nameDefValue.TypeName = names.InnerText;
                                mNames.Add(nameDefValue);
                            }
                            // append list into key
                            mlist.Add(key, mNames);
                        }
                        // assign list into device data
                        devNodeData.typeModifierData = mlist;
                    }
                }
                else if (detNodeList.Item(detNdx).LocalName == "sql_cmd")
                {
                    // sql_cmd is stored as given for reading the property's value.
                    devNodeData.ReadSQL = detNodeList.Item(detNdx).InnerText;
                }
                else if (detNodeList.Item(detNdx).LocalName == "hide")
                {
                    // hide uses the same strict true or false parsing as readonly.
                    devNodeData.Hide = Convert.ToBoolean(detNodeList.Item(detNdx).InnerText,
                        CultureInfo.InvariantCulture);
                }

                // The Tag is stored again after the last child so that it holds every field read
                // after id; a property whose last child is its id just stores the same data twice.
                if (detNdx == (detNodeList.Count - 1))
                {
                    // Save data attached to the brunch
                    treeNode.Tag = devNodeData;
                }
            }
        }

        /// <summary>
        /// Reads the device's validation rules into devData.validRules. Only the very first child
        /// node of the device element is checked, so a validation section anywhere else is not seen
        /// and validRules stays unset.
        /// </summary>
        private void ReadValidationSection(TDeviceData devData, XmlNode selNode)
        {
            XmlNodeList devNode = selNode.ChildNodes;
            if (devNode != null)
            {
                // The LocalName of a whitespace or comment node never matches, so validation must
                // be the first node the loaded document kept.
                if (devNode.Item(0).LocalName.Equals("validation", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The list is created only when the section exists, which is why
                    // GetDeviceValidationRules can return null.
                    devData.validRules = new List<ValidationRule>();
                    foreach (XmlNode valItem in devNode.Item(0).ChildNodes)
                    {
                        if (valItem.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Each item gives one rule; sql, result and msg may come in any order,
                            // and a missing one leaves its field at the default.
                            ValidationRule vData = new ValidationRule();
                            foreach (XmlNode valarg in valItem.ChildNodes)
                            {
                                if (valarg.LocalName.Equals("sql", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    vData.sql = valarg.InnerText;
                                } else if (valarg.LocalName.Equals("result", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    XmlAttributeCollection atrCollection = valarg.Attributes;
                                    foreach (XmlNode atrItem in atrCollection)
                                    {
                                        if (atrItem.LocalName.Equals("sign", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // Unknown sign text leaves relation at its default.
                                            // ">" maps to grater, "=" to equal, "<" to smaller and
                                            // "==" to compare.
                                            switch (atrItem.InnerText)
                                            {
                                                case ">":
                                                    vData.relation = CompSign.grater;
                                                    break;
                                                case "=":
                                                    vData.relation = CompSign.equal;
                                                    break;
                                                case "<":
                                                    vData.relation = CompSign.smaller;
                                                    break;
                                                case "==":
                                                    vData.relation = CompSign.compare;
                                                    break;
                                            }
                                        }
                                    }

                                    // The literal "null" in any case gives a null expected result;
                                    // any other text must parse as Int32 or the conversion throws,
                                    // for example "5" gives 5.
                                    if (valarg.InnerText.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                                        vData.result = null;
                                    else
                                        vData.result = Convert.ToInt32(valarg.InnerText);
                                }
                                else if (valarg.LocalName.Equals("msg", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    vData.text = valarg.InnerText;
                                }
                            }
                            // Rules keep file order.
                            devData.validRules.Add(vData);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Build device node collection. Each published node (property) is
        /// added to device tree.
        /// </summary>
        /// <param name="node">Device node.</param>
        /// <param name="selNode">Device XML file node with the device detail
        /// data</param>
        private void BuildDeviceTree(TreeNode node, XmlNode selNode, ref int currentOrdNo)
        {
            // Adds one tree node per property under node, reading both bare property elements and
            // the children of category elements. currentOrdNo is shared by reference with
            // GetPropDetails and nested calls.
            XmlNodeList propNodeList;
            XmlAttributeCollection atrCollection;
            // Category starts empty, so properties before any category element get an empty
            // category.
            string category = "";
            propNodeList = selNode.ChildNodes;

            if (propNodeList != null)
            {
                // Children are walked in document order, which fixes the order numbers. For
                // example, property A with sub property A1, then a category holding B, numbers A
                // 1, A1 2 and B 3.
                for (int propIndex = 0; propIndex < propNodeList.Count; propIndex++)
                {
                    // check if node is under category
                    if (propNodeList.Item(propIndex).LocalName.Equals("category",
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A category with no attributes ends this whole call, so any later
                        // siblings in the same parent are never read.
                        atrCollection = propNodeList.Item(propIndex).Attributes;
                        // check that atrCollection contains data
                        if (atrCollection.Count == 0)
                            return;

                        // if found get category name first from reference, if no reference found
                        // use value
                        if (atrCollection[0].Name.Equals("name",
                            StringComparison.InvariantCultureIgnoreCase))
                            category = DL500.Config.CultureResources.GetString(atrCollection[0].Value);

                        // The name comes from the first attribute only if it is called name,
                        // resolved through CultureResources; otherwise the category from the
                        // previous category element is kept.
                        XmlNodeList subNodeList = propNodeList.Item(propIndex).ChildNodes;
                        for (int subPropIndex = 0; subPropIndex < subNodeList.Count; subPropIndex++)
                        {
                            // Every child node of a category, not only property elements, advances
                            // the counter and is passed to GetPropDetails; children with no id
                            // child add no tree node.
                            currentOrdNo++;
                            GetPropDetails(node, subNodeList.Item(subPropIndex), ref category, ref currentOrdNo);
                        }
                    }
                    else if (propNodeList.Item(propIndex).LocalName.Equals("property",
                        StringComparison.InvariantCultureIgnoreCase) &&
                    propNodeList.Item(propIndex).NodeType != XmlNodeType.Comment)
                    {
                        // A bare property outside any category gets whatever category the last
                        // category element set.
                        currentOrdNo++;
                        GetPropDetails(node, propNodeList.Item(propIndex), ref category, ref currentOrdNo);
                    }

                }
            }
        }
    }
}
