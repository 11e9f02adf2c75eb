/*
 * Builds and manages a tree of PropBag and PropertySpec objects that describes one device's
 * editable properties, built from a TreeNode tree that an XmlPropertyParser returns or that a
 * caller passes in. PropertyCreator must run first to fill mPropertyBag. Nearly every other public
 * method then walks that tree depth-first, descending into any spec whose SubProperty is set, to
 * read or write values, gather names and defaults for SQL, produce report rows, or change
 * read-only state. SetPropertyValues reads a flat value array in the same depth-first order in
 * which GetPropertyNames lists main-table names, so those two walks must stay aligned. Range
 * helpers read Min and Max from parser nodes and query the database to find free indexes.
 * ApplyAccessLimits and ApplyTypesModifiers then change read-only flags, values and types
 * according to the current values.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using DL500GUI.Reflection;

namespace DL500GUI
{
    /// <summary>
    /// Holds one root property bag at a time; every lookup and update method below works on that
    /// root unless it is given a bag explicitly.
    /// </summary>
    class PropertyBuilder : ICloneable
    {
        /// <summary>
        /// Passed to every PropBag this builder creates, so that types it defines can be resolved
        /// at any level of the tree.
        /// </summary>
        private TypeMaker mTypeBuilder;
        /// <summary>
        /// Root of the current tree. The constructor starts it as an empty bag, and each successful
        /// PropertyCreator call replaces it.
        /// </summary>
        private PropBag mPropertyBag;
        private XmlPropertyParser mDeviceParser;
        /// <summary>
        /// Set only by the device-name overload of PropertyCreator; the TreeNodeCollection overload
        /// leaves it unchanged.
        /// </summary>
        private string mMainTableName;
        /// <summary>
        /// Callback assigned to the root bag and to every bag built by GetProprety.
        /// </summary>
        private SystemExplorer.OnDeviceDataNeeds mOnDataNeedFun;
        /// <summary>
        /// Used for the queries in GetFirstFreePosition and ApplyGlobalRestrictions.
        /// </summary>
        DbCommand mDbCommand;

        /// <summary>
        /// Writes to the current root bag only. PropertyCreator replaces the root with a bag from
        /// GetProprety, which assigns only OnDataNeed, so call this after PropertyCreator.
        /// </summary>
        public void SetAdditionalData(TTableData data)
        {
            mPropertyBag.AdditionlData = data;
        }
        /// <summary>
        /// Also writes to the current root only, so it must likewise follow PropertyCreator.
        /// </summary>
        public void SetSEDlgPointer(SystemExplorer sysExplorer)
        {
            mPropertyBag.SystemExplorerDlg = sysExplorer;
        }
        /// <summary>
        /// The bag created here is empty until PropertyCreator builds the real tree.
        /// </summary>
        public PropertyBuilder(XmlPropertyParser propParser, TypeMaker typeMaker, DbCommand dbComm, SystemExplorer.OnDeviceDataNeeds OnDataNeed)
        {
            mOnDataNeedFun = OnDataNeed;
            mTypeBuilder = typeMaker;
            mDeviceParser = propParser;
            mPropertyBag = new PropBag(mTypeBuilder);
            mPropertyBag.OnDataNeed = OnDataNeed;
            mDbCommand = dbComm;
        }
        /// <summary>
        /// Builds one level of the tree, with one PropertySpec per node taken from the node's
        /// TDeviceNodeData tag. When subBag is given, every spec at this level gets that same bag
        /// and child nodes are not visited. Otherwise, each node with children recurses and becomes
        /// a group spec. Example: node A with children B and C yields spec A, whose SubProperty is
        /// a bag holding specs B and C.
        /// </summary>
        private PropBag GetProprety(TreeNodeCollection nodeList, PropBag subBag)
        {
            TDeviceNodeData deviceNodeData;
            PropBag separateBag = new PropBag(mTypeBuilder);
            // The new bag has to carry the callback because it may become the root.
            separateBag.OnDataNeed = mOnDataNeedFun;
            for (int i = 0; i < nodeList.Count; i++)
            {
                deviceNodeData = (TDeviceNodeData)(nodeList[i].Tag as TDeviceNodeData);
                PropertySpec spec = new PropertySpec(deviceNodeData);
                separateBag.PropertySpecList.Add(spec);
                if (subBag != null)
                {
                    // The same subBag instance is shared by every spec at this level, not copied
                    // per spec.
                    spec.Value = subBag;
                    spec.SubProperty = subBag;
                    Type t = typeof(PropBag);
                    // The assembly-qualified name lets Type.GetType resolve PropBag later in
                    // GetPropValues and ConvertToText.
                    spec.TypeName = t.AssemblyQualifiedName;
                    spec.ReadOnly = false;
                }
                else if (nodeList[i].Nodes.Count > 0)
                {    
                    // Passing null makes deeper levels come from their own child nodes. This spec
                    // keeps whatever TypeName its constructor gave it.
                    PropBag prop = GetProprety(nodeList[i].Nodes, null);
                    spec.Value = prop;
                    spec.SubProperty = prop;
                    spec.ReadOnly = false;
                }
            }
            return separateBag;
        }
        /// <summary>
        /// Returns false and leaves the current bag as it is when nodes is null. mMainTableName is
        /// not touched on either path.
        /// </summary>
        public bool PropertyCreator(TreeNodeCollection nodes, PropBag subBag)
        {
            if (nodes != null)
            {
                mPropertyBag = GetProprety(nodes, subBag);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only the children of the device's root node become specs, not the root itself. The
        /// record limit returned by the parser is not used here.
        /// </summary>
        public bool PropertyCreator(string deviceName)
        {
            int recLimitForTheDevice;
            string mainTableName;
            TreeNode nodes = mDeviceParser.GetDeviceData(deviceName, out mainTableName, out recLimitForTheDevice);
            if (nodes != null)
            {
                // When the parser returns null, the previous bag and main table name both stay in
                // place.
                mPropertyBag = GetProprety(nodes.Nodes, null);
                mMainTableName = mainTableName;
            }
            else
                return false;
            return true;
        }
        public List<ValidationRule> GetPropertyValidationRules(string deviceName)
        {
            return mDeviceParser.GetDeviceValidationRules(deviceName);
        }
        /// <summary>
        /// Returns null until the device-name overload of PropertyCreator has succeeded.
        /// </summary>
        public string GerPropertyMainTable()
        {
            return mMainTableName;
        }
        /// <summary>
        /// value stays null when no leaf matches the Id; the found or not-found result is
        /// discarded.
        /// </summary>
        public void GetPropertyValue(string Id, SpecType specType, out Object value)
        {
            GetPropValue(mPropertyBag, Id, specType, out value);
        }
        /// <summary>
        /// Depth-first search for the first leaf whose Id matches, ignoring case. Group specs are
        /// never matched by their own Id; they are only searched into. For a SpecType other than
        /// value or hide, a match returns true with value still null.
        /// </summary>
        private bool GetPropValue(PropBag propBag, string Id, SpecType specType, out Object value)
        {
            value = null;
            
            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
                if (spec.SubProperty == null)
                {
                    if (spec.Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase))
                    {
                        switch (specType)
                        {
                            case SpecType.value:
                                value = spec.Value;
                                return true;
                            case SpecType.hide:
                                value = spec.Hide;
                                return true;
                            default:
                                return true;
                        }
                    }
                    continue;
                }
                // Returning as soon as the nested search hits makes the first match in tree order
                // win, even if a later group holds the same Id.
                if(GetPropValue(spec.SubProperty, Id, specType, out value))
                    return true;
            }
            return false;
        }
        public void GetPropertySpec(string Id, out PropertySpec value)
        {
            GetPropSpec(mPropertyBag, Id, out value);
        }
        /// <summary>
        /// Same search as GetPropValue but yields the spec itself. It leaves value null on a miss,
        /// which ApplyAL checks before writing.
        /// </summary>
        private bool GetPropSpec(PropBag propBag, string Id, out PropertySpec value)
        {
            value = null;

            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
                if (spec.SubProperty == null)
                {
                    if (spec.Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase))
                    {
                        value = spec;
                        return true;
                    }
                    continue;
                }
                if (GetPropSpec(spec.SubProperty, Id, out value))
                    return true;
            }
            return false;
        }
        public void GetPropertyNames(ArrayList mainTblPropNameList, ArrayList ownSQLPropNames)
        {
            GetPropNames(mPropertyBag, mainTblPropNameList, ownSQLPropNames);
        }
        /// <summary>
        /// Splits the leaves into two lists. Leaves without ReadSQL add their Id string, because
        /// they are stored in the main table. Leaves with their own ReadSQL add the PropertySpec
        /// object itself. The two lists therefore hold different element types, and the first
        /// list's order is the order FillMainTblPropBag2 expects.
        /// </summary>
        private void GetPropNames(PropBag propBag, ArrayList mainTblPropNameList, ArrayList ownSQLPropNames)
        {
             
            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
                if (spec.SubProperty == null)
                {
                    if (spec.ReadSQL == null)
                        mainTblPropNameList.Add(spec.Id);
                    else
                        ownSQLPropNames.Add(spec);
                }
                else if (spec.SubProperty != null)
                {
                    GetPropNames(spec.SubProperty, mainTblPropNameList, ownSQLPropNames);
                }
            }
        }
        public void GetPropertyValues(List<ReportItem> values)
        {
            GetPropValues(mPropertyBag, values);
        }
        /// <summary>
        /// Flattens the tree into ReportItem rows, one per spec. A group spec's row is marked as a
        /// header and added before its children's rows, so the report keeps the tree order.
        /// </summary>
        private void GetPropValues(PropBag propBag, List<ReportItem> values)
        {
            ReportItem rp;
            
            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
                rp = new ReportItem();
                rp.description = spec.Caption;
                Type type;
                
                // This default text is replaced below when the type is one of the TypeMaker's own
                // or when a converter is set.
                string sValue = spec.Value.ToString();
                type = Type.GetType(spec.TypeName);
                // A TypeName that Type.GetType cannot resolve is treated as a type made by the
                // TypeMaker. Example: with such an enum type and Value 2, the text becomes the
                // name of the member whose value is 2. DBNull or an empty value gives "".
                if (type == null)
                {
                    // Looked up through the root bag's typeMaker, which every bag built here
                    // shares.
                    type = mPropertyBag.typeMaker.GetDefType(spec.TypeName);
                    if (type != null && !(spec.Value is System.DBNull) && !spec.Value.ToString().Equals(string.Empty) )                        
                    {
                        sValue = Enum.GetName(type, Convert.ToInt32(spec.Value));
                    }
                    else
                        sValue = "";
                }
                // A converter overrides both texts above. Its type name must resolve through
                // Type.GetType and the type needs a public parameterless constructor for
                // Activator.CreateInstance. A new instance is made for each spec.
                if (spec.DevTypeConverter != null)
                {
                    Type propConvertType = Type.GetType(spec.DevTypeConverter);
                    object obj = Activator.CreateInstance(propConvertType);
                    Type[] parameters = new Type[] { typeof(string) };

                    // The arguments match the four-parameter ConvertTo(context, culture, value,
                    // destinationType) shape, with context and culture null and typeof(string) as
                    // the target.
                    object valueToConvert = propConvertType.InvokeMember("ConvertTo",
                       BindingFlags.Default | BindingFlags.InvokeMethod,
                            null,
                            obj,
                            new object[] { null, null, spec.Value, parameters[0] });
                    sValue = valueToConvert.ToString();
                }
                rp.hide = spec.Hide;
                rp.value = sValue;
                rp.sortOrder = spec.SortOrder;
                if (spec.SubProperty != null)
                {
                    // Group rows are flagged so the report can show them as headings; their
                    // children follow immediately through the recursive call.
                    rp.propHeader = true;
                    values.Add(rp);
                    GetPropValues(spec.SubProperty, values);
                }
                else
                {                    
                    values.Add(rp);
                }
            }
        }

        public void GetForeignPropertyDefaults(List<string> foreignDefaultValues)
        {
            GetForeignPropertyDef (mPropertyBag, foreignDefaultValues);
        }
        private void GetForeignPropertyDef(PropBag propBag, List<string> foreignDefaultValues)
        {
            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
                if (spec.SubProperty == null)
                {
                    if ((spec.ReadSQL == null && (spec.DefaultValue == null || !spec.DefaultValue.ToString().StartsWith("@", StringComparison.Ordinal))))
                        continue;
                    if (spec.DefaultValue != null && spec.DefaultValue.ToString().Length > 0)
                        foreignDefaultValues.Add(spec.DefaultValue.ToString());
                    continue;
                }
                GetForeignPropertyDef(spec.SubProperty, foreignDefaultValues);
                
            }
        }
        public void GetPropertyDefaults(HybridDictionary defaultValues)
        {
            GetPropDefaults(mPropertyBag, defaultValues);
        }
        /// <summary>
        /// Maps each main-table leaf's lower-cased Id to its default value. A "#" prefix marks a
        /// resource key, a DevTypeConverter replaces that result, the raw default is the fallback,
        /// strings go through Utils.ModifyStringValueToDB, and null becomes the literal "NULL".
        /// HybridDictionary.Add throws on a duplicate key, so Ids must be unique ignoring case.
        /// </summary>
        private void GetPropDefaults(PropBag propBag, HybridDictionary defaultValues)
        {
            object Value;
            string sStr;
            
            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
                Value = null;
                if (spec.SubProperty == null )
                {
                    if (spec.ReadSQL == null)
                    {
                        if (spec.DefaultValue != null && spec.DefaultValue.ToString().Length > 0)
                        {
                            if (spec.DefaultValue.ToString()[0].Equals('#'))
                            {
                                sStr = spec.DefaultValue.ToString();
                                // Drops the leading '#', so a default of "#Label" looks up the
                                // resource key "Label".
                                sStr = sStr.Substring(1, sStr.Length - 1);
                                Value = DL500.Config.CultureResources.GetString(sStr);
                            }
                        }
                        if (spec.DevTypeConverter != null)
                        {
                            Type propConvertType = Type.GetType(spec.DevTypeConverter);
                            object obj = Activator.CreateInstance(propConvertType);
                            
                            // The arguments match the three-parameter ConvertFrom(context,
                            // culture, value) shape and are applied to the raw default. A null
                            // result falls through to the raw default below.
                            Value = propConvertType.InvokeMember("ConvertFrom",
                               BindingFlags.Default | BindingFlags.InvokeMethod,
                                    null,
                                    obj,
                                    new object[] { null, null, spec.DefaultValue });

                        }
                        
                        if (Value == null )
                            Value = spec.DefaultValue;
                        // The check compares the TypeName string only, so TypeMaker types and
                        // other types are never treated as strings here.
                        if (spec.TypeName.Equals("System.String", StringComparison.InvariantCultureIgnoreCase) && Value != null)
                            Value = Utils.ModifyStringValueToDB(Value.ToString());
                        if (Value == null)
                            Value = "NULL";
                        // Keys are lower-cased invariantly, so callers must look up defaults with
                        // lower-case Ids.
                        defaultValues.Add(spec.Id.ToLower(CultureInfo.InvariantCulture), Value);
                    }
                    continue;
                }
                GetPropDefaults(spec.SubProperty, defaultValues);
            }
        }
        /// <summary>
        /// For each group spec whose value is a PropBag, stores a summary of its direct children in
        /// that bag's ToStringMsg.
        /// </summary>
        public void SetPropBagPropertyText()
        {
            SetEmptyPropText(mPropertyBag, false);
        }
        /// <summary>
        /// Has two modes. With textReq false it only walks the tree: a group without ReadSQL whose
        /// Value is a PropBag gets its text from a textReq-true call on its SubProperty, and other
        /// groups are walked further; in this mode the return value is "". With textReq true it
        /// joins the values of this level's specs, without going deeper. Example: children 1 and
        /// "abc" give "( 1, abc )".
        /// </summary>
        private string SetEmptyPropText(PropBag propBag, bool textReq)
        {
            StringBuilder textBuilder = new StringBuilder();
            string valText;
            string tempValue;
            
            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
                if (!textReq)
                {
                    // Once such a group has its summary, its own children are not walked in this
                    // mode.
                    if (spec.ReadSQL == null && spec.Value is PropBag && spec.SubProperty != null)
                    {
                        valText = SetEmptyPropText(spec.SubProperty, true);
                        if (valText != null)
                            (spec.Value as PropBag).ToStringMsg = valText;
                        continue;
                    }
                    if (spec.SubProperty != null)
                    {
                        SetEmptyPropText(spec.SubProperty, false);
                    }
                    continue;
               }
                if (textBuilder.Length == 0)
                    textBuilder.Append("( ");
                if (spec.Value != null)
                {
                    tempValue = ConvertToText(spec.Value, spec.TypeName);
                    textBuilder.Append(tempValue);
                    // A value whose text is empty adds neither text nor a comma.
                    if (tempValue.Length > 0)
                        textBuilder.Append(", ");
                }
            }
            if (textBuilder.Length > 0)
            {
                // Removes the trailing ", " before the closing bracket.
                textBuilder.Remove(textBuilder.Length - 2, 2);
                textBuilder.Append(" )");
            }
            return textBuilder.ToString();
        }
        /// <summary>
        /// Uses ToString for types that Type.GetType resolves. Otherwise it takes the TypeMaker
        /// type and returns the enum member name, with "" for DBNull or for a value that matches no
        /// member.
        /// </summary>
        private string ConvertToText(object value, string typeName)
        {
            Type type;
            type = Type.GetType(typeName);
            if (type == null)
            {
                type = mPropertyBag.typeMaker.GetDefType(typeName);
                if (value is System.DBNull)
                    return "";
                return Enum.GetName(type, value) ?? "";
            }
            return value.ToString();
        }
        
        /// <summary>
        /// counter indexes valueList, goes up once per main-table leaf, and is handed back through
        /// ref so the caller knows how many values were used. valueList must follow the order of
        /// the main-table list from GetPropertyNames. Each row of multiSelectValues must have that
        /// same column layout.
        /// </summary>
        public void SetPropertyValues(Object[] valueList, ref int counter, List<object[]> multiSelectValues)
        {
            FillMainTblPropBag2(mPropertyBag, valueList, ref counter, multiSelectValues);
        }

        private void FillMainTblPropBag2(PropBag propBag, Object[] valueList, ref int counter, List<object[]> multiSelectValues)
        {
            int k;
            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
                if (spec.SubProperty == null)
                {
                    if (spec.ReadSQL == null)
                    {
                        // Leaves with their own ReadSQL take no slot, which keeps counter aligned
                        // with the main-table name list.
                        spec.Value = valueList[counter];
                        // Only specs with gray-out rules collect the distinct values of their
                        // column across all selected rows. Example: rows holding 3, 5, 3 in this
                        // column give MultiSelectValues {3, 5}. Boxed values are compared with
                        // Equals, so 3 and 3 count as one.
                        if (spec.GrayOutData != null)
                        {
                            if (multiSelectValues != null)
                            {
                                spec.MultiSelectValues = new List<object>();
                                for (k = 0; k < multiSelectValues.Count; k++)
                                {
                                    if (!spec.MultiSelectValues.Contains(multiSelectValues[k][counter]))
                                    {
                                        spec.MultiSelectValues.Add(multiSelectValues[k][counter]);
                                    }
                                }
                            }
                            else
                                spec.MultiSelectValues = null;
                        }
                        counter++;
                    }
                    continue;
                }
                FillMainTblPropBag2(spec.SubProperty, valueList, ref counter, multiSelectValues);
            }
        }
        /// <summary>
        /// Sets the first leaf whose Id matches, ignoring case. An Id that matches no leaf is
        /// ignored silently.
        /// </summary>
        public void SetPropValue(string psId, object strValue)
        {
            SetPropVal(psId, strValue, mPropertyBag);
        }
        private bool SetPropVal(string psId, object strValue, PropBag pBag)
        {
            foreach (PropertySpec spec in pBag.PropertySpecList)
            {
                if (spec.SubProperty == null)
                {
                    if(spec.Id.Equals(psId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        spec.Value = strValue;
                        return true;
                    }
                    continue;
                }
                if (SetPropVal(psId, strValue , spec.SubProperty))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Throws for an unknown device. Returns (-1, -1) when no node has the field's Id;
        /// otherwise returns the node's Min and Max converted with Convert.ToInt32. recLimit is the
        /// parser's record limit for the device.
        /// </summary>
        public TPair GetMinMaxValue(string devType, string fieldName, out int recLimit)
        {
            string mainTableName;
            TreeNode nodes = mDeviceParser.GetDeviceData(devType, out mainTableName, out recLimit);
            if (nodes == null)
                throw new Exception("Device: " + devType + " is not defined");
            
            // Only a holder for the ref parameter; GetDeviceData overwrites it with each node it
            // visits.
            TDeviceNodeData nodeData = new TDeviceNodeData();
            TPair range;
            range.first = -1;
            range.second = -1;
            if (GetDeviceData(nodes.Nodes, fieldName, ref nodeData))
            {
                range.first = Convert.ToInt32(nodeData.Min);
                range.second = Convert.ToInt32(nodeData.Max);
            }
            return range;
        }
        /// <summary>
        /// Returns the lowest index from 1 to maxIndex that no PANELS row of the system uses.
        /// Example: used {1, 2, 4} with maxIndex 5 gives 3. When every index is used, or maxIndex
        /// is below 1, the result is -1.
        /// </summary>
        public static int GetFirstFreePanelIndex(DbCommand dbComm, int systemId, int maxIndex)
        {
            string sql = string.Format("SELECT ID_INDEX FROM PANELS WHERE ID_SYS = {0}", systemId);
            ArrayList usedIndexes = DBMgr.GetSingleValuesArray(dbComm, sql);
            bool gotIndex = false;
            int freeIndex = -1;
            for (int i = 1; i <= maxIndex; i++)
            {
                gotIndex = false;
                // The foreach unboxes each value as int, so the query must return integer values.
                foreach (int index in usedIndexes)
                {
                    if (i == index)
                    {
                        gotIndex = true;
                        break;
                    }
                }
                if (!gotIndex)
                {
                    freeIndex = i;
                    break;
                }
            }
            if (!gotIndex)
                return freeIndex;
            return -1;
        }
        /// <summary>
        /// Finds a free sortField value among the rows whose filterField equals filterParam. The
        /// allowed range is the field's Min and Max, or 1 to the device's record limit when no Min
        /// or Max is defined. Returns rcNotDef for an unknown device or when the range is full.
        /// </summary>
        public ERangeChecking GetFirstFreePosition(TMenuNodeData nodeData, out int freePos)
        {
            int recLimit;
            string mainTable;
            // recLimit from this call is overwritten by GetMinMaxValue below; this call only
            // checks that the device exists, because GetMinMaxValue would throw otherwise.
            TreeNode nodes = mDeviceParser.GetDeviceData(nodeData.menuTemplate.devType, out mainTable,out recLimit);
            freePos = -1;
            if (nodes != null)
            {
                TPair range = GetMinMaxValue(nodeData.menuTemplate.devType, nodeData.menuTemplate.sortField, out recLimit);
                if (range.first == -1)
                {
                    range.first = 1;
                    range.second = recLimit;
                }
                ArrayList cols = new ArrayList();
                cols.Add(nodeData.menuTemplate.sortField);
                ArrayList conditions = new ArrayList();
                conditions.Add(nodeData.menuTemplate.filterField+"="+nodeData.filterParam.ToString());
                string strQuery = SqlCommandBuilder.BuildSelectSQLCommand(nodeData.menuTemplate.tableName, cols, conditions, nodeData.menuTemplate.sortField);

                // The scan below relies on rows arriving in ascending sortField order, and it
                // casts each first column to int.
                List<object[]> indexes = DBMgr.GetArray(mDbCommand, strQuery);

                // With no rows at all, the range start is free.
                if (indexes.Count == 0)
                {
                    freePos = range.first;
                    return ERangeChecking.rcOK;
                }
                int prevouseIndex = 0;
                bool freeIndexFound = false;
                // Looks for the first gap. Example with range 1 to 10: rows 1, 2, 4 give 3; rows
                // 2, 3 give 1; rows 1, 2, 3 have no gap and give 4 below; rows 1 to 10 leave no
                // room, so the result is rcNotDef.
                for (int i = 0; i < indexes.Count; i++)
                {
                    // Only the first row reaches the else-branch, so it tests only whether the
                    // range start itself is unused.
                    if (i > 0)
                    {
                        if (prevouseIndex + 1 != (int)indexes[i][0])
                        {
                            prevouseIndex++;
                            freeIndexFound = true;
                            break;
                        }
                    }
                    else if ((int)indexes[i][0] > range.first)
                    {
                        prevouseIndex = range.first;
                        freeIndexFound = true;
                        break;
                    }
                    prevouseIndex = (int)indexes[i][0];
                }
                if (freeIndexFound)
                {
                    freePos = prevouseIndex;
                    return ERangeChecking.rcOK;
                }
                else if (prevouseIndex < range.second)
                {
                    freePos = prevouseIndex + 1;
                    return ERangeChecking.rcOK;
                }
            }
            return ERangeChecking.rcNotDef;
        }
        /// <summary>
        /// Returns true for an unknown device or a field without Min and Max. Otherwise both bounds
        /// must lie inside the field's range. Example: with range 1 to 16, min 0 or max 17 gives
        /// false. Values go through Convert.ToInt16, which throws for numbers outside the short
        /// range.
        /// </summary>
        public bool IsRangeValid(string devType, string fieldName, Object minValue, Object maxValue)
        {
            int recLimit;
            string mainTable;
            // Checked first because GetMinMaxValue throws for an unknown device; here an unknown
            // device counts as valid instead.
            TreeNode nodes = mDeviceParser.GetDeviceData(devType, out mainTable,out recLimit);
            if (nodes != null)
            {
                TPair range = GetMinMaxValue(devType, fieldName, out recLimit);
                if (range.first > -1)
                {
                    if (Convert.ToInt16(minValue, CultureInfo.InvariantCulture) < range.first ||
                        Convert.ToInt16(maxValue, CultureInfo.InvariantCulture) > range.second)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Inclusive check with the same unknown-device and no-range fallbacks as IsRangeValid.
        /// Example: with range 1 to 16, 16 gives true and 17 gives false.
        /// </summary>
        public bool IsValueWithinTheRange(string devType, string fieldName, Object value)
        {
            int recLimit;
            string mainTable;
            TreeNode nodes = mDeviceParser.GetDeviceData(devType, out mainTable, out recLimit);
            if (nodes != null)
            {
                TPair range = GetMinMaxValue(devType, fieldName, out recLimit);
                if (range.first > -1)
                    if (Convert.ToInt16(value, CultureInfo.InvariantCulture) >= range.first &&
                        Convert.ToInt16(value, CultureInfo.InvariantCulture) <= range.second)
                        return true;
                    else
                        return false;
            }
            return true;
        }
        /// <summary>
        /// Depth-first search of the parser's nodes. Unlike the spec searches, it matches a node's
        /// Id at any level, group nodes included. On a miss, nodeData still holds the last node
        /// visited, so callers rely only on the bool.
        /// </summary>
        private bool GetDeviceData(TreeNodeCollection nodeCollection, string Id, ref TDeviceNodeData nodeData)
        {
            for (int i = 0; i < nodeCollection.Count; i++)
            {
                nodeData = (TDeviceNodeData)nodeCollection[i].Tag;
                if (nodeData.Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                if (nodeCollection[i].Nodes != null)
                {
                    if (GetDeviceData(nodeCollection[i].Nodes, Id, ref nodeData))
                        return true;
                }
            }
            return false;
        }
        public int GetDeviceMaxRecords(string deviceType)
        {
            return mDeviceParser.GetDeviceMaxRecords(deviceType);
        }

        /// <summary>
        /// Returns the builder's own root reference, so changes made through it affect this
        /// builder.
        /// </summary>
        public PropBag GetPropertyBag()
        {
            return mPropertyBag;
        }
        /// <summary>
        /// Only propType, which replaces TypeName, and propMin, which sets MinValue, have an
        /// effect. Other kinds leave the spec unchanged. value must be a string or null for the
        /// cast.
        /// </summary>
        public void SetProperty(PropertyType propType, string id, Object value)
        {
            SetProp(propType, id, value, mPropertyBag);
            
        }
        private bool SetProp(PropertyType propType, string id, Object value, PropBag pb)
        {
            foreach (PropertySpec spec in pb.PropertySpecList)
            {
                if (spec.SubProperty == null)
                {
                    if (spec.Id.Equals(id, StringComparison.InvariantCultureIgnoreCase))
                    {
                        switch (propType)
                        {
                            case PropertyType.propType:
                                spec.TypeName = (String)value;
                                return true;
                            case PropertyType.propMin:
                                spec.MinValue = (String)value;
                                return true;
                        }
                    }
                    continue;
                }
                if (SetProp(propType, id, value, spec.SubProperty))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// A match ends only the current level's loop. The recursive result is not checked, so
        /// later sibling groups are still searched and every group that holds the Id gets updated.
        /// </summary>
        private void SetReadOnly(PropBag propBag, string Id, bool readOnly)
        {
            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
               if (spec.SubProperty == null)
               {
                    if (spec.Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase))
                    {
                        spec.ReadOnly = readOnly;
                        return;
                    }
                    continue;
                }
                SetReadOnly(spec.SubProperty, Id, readOnly);
            }
        }
        /// <summary>
        /// Leaves marked PermanentReadOnly keep their flag; group specs themselves are not changed,
        /// only their leaves.
        /// </summary>
        private void SetAllReadOnly(PropBag propBag, bool readOnly)
        {
            foreach (PropertySpec spec in propBag.PropertySpecList)
            {
                if (spec.SubProperty == null)
                {
                    if(!spec.PermanentReadOnly)
                        spec.ReadOnly = readOnly;
                }
                else
                    SetAllReadOnly(spec.SubProperty, readOnly);
            }
        }
        /// <summary>
        /// Resets the tree to editable so that flags from earlier values do not remain when the
        /// limits are applied again.
        /// </summary>
        private void EnableAllProperties()
        {
            SetAllReadOnly(mPropertyBag, false);
        }
        /// <summary>
        /// Rules are keyed by device type. Each SqlValues holds a query template whose first result
        /// value selects a LimitItem; that item's field is made read-only, and its default is
        /// written when it is non-null with empty text. The spec to write is found from the root
        /// bag through GetPropertySpec, whatever propBag was passed.
        /// </summary>
        private void ApplyGlobalRestrictions(PropBag propBag, string deviceType, int currentPanelId)
        {
            if (GlobalData.mListOfGlobalLimitRules == null)
                return;

            if (GlobalData.mListOfGlobalLimitRules.ContainsKey(deviceType))
            {
                List<SqlValues> sqlValues = GlobalData.mListOfGlobalLimitRules[deviceType];
                string sql;
                ArrayList resultIndexes;
                int index;
                LimitItem limitItem;
                PropertySpec spec;
                foreach (SqlValues sValues in sqlValues)
                {
                    sql = sValues.Sql;
                    // {0} receives the panel id, so a template ending in "= {0}" with panel 7 ends
                    // in "= 7".
                    sql = string.Format(sValues.Sql, currentPanelId);
                    resultIndexes = DBMgr.GetSingleValuesArray(mDbCommand, sql);
                    if (resultIndexes.Count == 0)
                        continue;
                    // Only the first result is used, and it must be a boxed int.
                    index = (int)resultIndexes[0];
                    if (sValues.ValueItems.ContainsKey(index))
                    {
                        limitItem = sValues.ValueItems[index];
                        SetReadOnly(propBag, limitItem.Field, true);
                        if (limitItem.Default != null && limitItem.Default.ToString().Length == 0)
                        {
                            spec = null;
                            GetPropertySpec(limitItem.Field, out spec);
                            spec.Value = limitItem.Default;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The order matters: resetting to editable first lets value-driven gray-outs, and then the
        /// global rules for a positive panel id, add read-only flags without a later step clearing
        /// them.
        /// </summary>
        public void ApplyAccessLimits(string deviceType, int currentPanelId, bool multiSelect)
        {
            EnableAllProperties();
            ApplyAL(mPropertyBag, multiSelect);
            if (currentPanelId > 0)
            {
                ApplyGlobalRestrictions(mPropertyBag, deviceType, currentPanelId);
            }
        }
        /// <summary>
        /// For each leaf with GrayOutData, maps its current value to an index and makes the fields
        /// listed for that index read-only. It writes a field's DefValue when that value's text is
        /// empty. Example: GrayOutData {0: [X, Y]} with Value false gives index 0, so X and Y
        /// become read-only. In multi-select mode, every distinct non-DBNull selected value is
        /// applied, so a field is grayed out if any selected record calls for it.
        /// </summary>
        public void ApplyAL(PropBag propBag, bool multiSelect)
        {
            try
            {

                int index;
                DeviceDataCollection collection;
                List<NameDefValue> nameDefValues;
                PropertySpec spec;
                int index2;
                List<NameDefValue> nameDefValues2;
                PropertySpec spec2;

                foreach (PropertySpec propSpec in propBag.PropertySpecList)
                {
                    if (propSpec.SubProperty == null)
                    {
                        if (propSpec.GrayOutData != null)
                        {
                            if (!multiSelect)
                            {
                                index = 0;
                                // Collection editors use the first item's Index, or -1 when the
                                // collection is empty. Plain values must be int or bool, and
                                // Convert.ToInt32 turns false into 0 and true into 1; other value
                                // types are skipped.
                                if (propSpec.EditorTypeName != null)
                                {
                                    collection = propSpec.Value as DeviceDataCollection;
                                    if (collection == null)
                                        continue;
                                    if (collection.Count > 0)
                                        index = collection[0].Index;
                                    else
                                        index = -1;
                                }
                                else if (!(propSpec.Value is int) && !(propSpec.Value is bool))
                                    continue;
                                else
                                    index = Convert.ToInt32(propSpec.Value, CultureInfo.InvariantCulture);

                                if (propSpec.GrayOutData.ContainsKey(index))
                                {
                                    nameDefValues = propSpec.GrayOutData[index];
                                    foreach (NameDefValue nDefValue in nameDefValues)
                                    {
                                        // SetReadOnly searches the bag being walked, while
                                        // GetPropertySpec searches from the root.
                                        SetReadOnly(propBag, nDefValue.Name, true);
                                        if (nDefValue.DefValue != null && nDefValue.DefValue.ToString().Length == 0)
                                        {
                                            spec = null;
                                            GetPropertySpec(nDefValue.Name, out spec);
                                            if (spec != null)
                                                spec.Value = nDefValue.DefValue;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (propSpec.MultiSelectValues != null)
                                {
                                    foreach (object obj in propSpec.MultiSelectValues)
                                    {
                                        if (obj is System.DBNull)
                                            continue;
                                        index2 = Convert.ToInt32(obj, CultureInfo.InvariantCulture);
                                        if (propSpec.GrayOutData.ContainsKey(index2))
                                        {
                                            nameDefValues2 = propSpec.GrayOutData[index2];
                                            foreach (NameDefValue nDefValue2 in nameDefValues2)
                                            {
                                                SetReadOnly(propBag, nDefValue2.Name, true);
                                                if (nDefValue2.DefValue != null && nDefValue2.DefValue.ToString().Length == 0)
                                                {
                                                    spec2 = null;
                                                    GetPropertySpec(nDefValue2.Name, out spec2);
                                                    if (spec2 != null)
                                                        spec2.Value = nDefValue2.DefValue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        continue;
                    }
                    ApplyAL(propSpec.SubProperty, multiSelect);
                }

            }
            catch (System.Exception )
            {
                
            }
        }
        public void ApplyTypesModifiers()
        {
            ApplyTM(mPropertyBag);
        }
        /// <summary>
        /// For each leaf with TypeModifierData, takes an index from its value, either the first
        /// collection item's Index or an int or enum value. It then applies the matching NameType
        /// entries to other properties through SetProperty, which searches from the root bag.
        /// Example: {1: [Name "Z", TypeName "System.Int32"]} with value 1 makes Z's TypeName
        /// System.Int32.
        /// </summary>
        private void ApplyTM(PropBag probBag)
        {
            int index;
            DeviceDataCollection collection;
            List<NameType> nTypes;

            foreach (PropertySpec propSpec in probBag.PropertySpecList)
            {
                if (propSpec.SubProperty == null)
                {
                    if (propSpec.TypeModifierData != null)
                    {
                        index = -1;
                        if (propSpec.EditorTypeName != null)
                        {
                            collection = propSpec.Value as DeviceDataCollection;
                            // An empty collection gives no index, so no modifier applies.
                            if (collection == null || collection.Count <= 0)
                                continue;
                            index = collection[0].Index;
                        }
                        else
                        {
                            if (!(propSpec.Value is int) && !(propSpec.Value is Enum))
                                continue;
                            index = Convert.ToInt32(propSpec.Value, CultureInfo.InvariantCulture);
                        }
                        if (propSpec.TypeModifierData.ContainsKey(index))
                        {
                            nTypes = propSpec.TypeModifierData[index];
                            foreach (NameType nType in nTypes)
                            {
                                // An empty TypeName keeps the target's current type.
                                if(nType.TypeName.Length > 0)
                                    SetProperty(PropertyType.propType, nType.Name, nType.TypeName);
                                // The mask is stored through propMin, so it ends up in the target
                                // spec's MinValue.
                                if (nType.Mask != null && nType.Mask.Length > 0)
                                    SetProperty(PropertyType.propMin, nType.Name, nType.Mask);
                            }
                        }
                    }
                    continue;
                }
                ApplyTM(propSpec.SubProperty);
            }
        }
        /// <summary>
        /// The clone shares the parser, type maker, command and callback, but gets a new empty bag
        /// from the constructor. The tree, main table name, additional data and dialog pointer are
        /// not carried over, so PropertyCreator must run on the clone.
        /// </summary>
        public object Clone()
        {
            return new PropertyBuilder(mDeviceParser, mTypeBuilder, mDbCommand, mPropertyBag.OnDataNeed);
        }
    }
}
