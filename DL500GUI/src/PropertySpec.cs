/*
 * Wraps each TDeviceNodeData entry in a PropertySpec, and PropBag shows a list of these specs to
 * component-model type description as dynamic properties through ICustomTypeDescriptor.
 * GetProperties builds one PropertySpecDescriptor per spec. The descriptor supplies caption,
 * category, hint, converter, editor and type from the spec's data, resolving type names at run
 * time by reflection or through the bag's TypeMaker. Values the grid sets go through SetValue
 * before they are stored on the spec. SetValue checks ints against a range, and strings against
 * length patterns, a regex mask or a converter's Validate method. The spec keeps the current value
 * itself, while its other settings read, and some write, the shared node data object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DL500.Config;
using DL500GUI.Reflection;

namespace DL500GUI
    {
    /// <summary>
    /// One editable entry: the node data that describes it, plus the value currently being edited,
    /// both read by PropertySpecDescriptor.
    /// </summary>
    internal class PropertySpec
        {
        #region local vars
        /// <summary>
        /// Fixed once in the constructor, and SetValue runs its checks only when this is true.
        /// </summary>
        private bool validate;
        private PropBag subProperty;

        # region current value var
        /// <summary>
        /// The edited value lives here rather than in deviceData, so editing never changes the
        /// node's Default.
        /// </summary>
        private object currentValue;
        #endregion

        #region possible value list for multi select in combo box
        private List<object> multiSelectValues = null;

        public  List<object> MultiSelectValues
            {
            get    { return multiSelectValues; }
            set    { multiSelectValues = value; }
            }
        #endregion

        /// <summary>
        /// Shared reference: the setters below write straight into this object, so anyone else
        /// holding the same node data sees those changes.
        /// </summary>
        private  TDeviceNodeData deviceData;
        #endregion

        #region PropertySpec constructor
        public PropertySpec(TDeviceNodeData deviceData)
            {
            this.deviceData = deviceData;

            // Min and Max are compared as strings by value. For example, Min "0" and Max "100"
            // turn validation on, while Min and Max both "" with no converter turn it off, and
            // SetValue then stores values unchecked.
            if (deviceData.Max != deviceData.Min || deviceData.DataTypeConv != null)
                {
                validate = true;
                }
            else
                {
                validate = false;
                }
            }
        #endregion

        #region public properties
        public string ReadSQL
            {
            get { return deviceData.ReadSQL; }
            }
        public string Id
            {
            get { return deviceData.Id; }
            }
        public string Category
            {
            get { return deviceData.Category; }
            }
        public object DefaultValue
            {
            get { return deviceData.Default; }
            set { deviceData.Default = value; }
            }
        public string Hint
            {
            get
                {
                if (deviceData.Type.Equals("System.String", StringComparison.InvariantCultureIgnoreCase))
                    {
                    // Min and Max are read by Length, so for a string type they must be non-null.
                    // For example, Min "" and Max "20" give the max-length text, then "20", a
                    // newline and the hint.
                    if (deviceData.Max.Length > 0 && deviceData.Min.Length > 0)
                        {
                        return CultureResources.GetString("s_validRange") + " " + deviceData.Min.ToString() + " - " + deviceData.Max.ToString() + "\n" + deviceData.Hint;
                        }
                    else if (deviceData.Max.Length > 0 && deviceData.Min.Length == 0)
                        {
                        return CultureResources.GetString("s_maxLength") + " " + deviceData.Max.ToString() + "\n" + deviceData.Hint;
                        }
                    else if (deviceData.Max.Length == 0 && deviceData.Min.Length > 0)
                        {
                        // With only Min set, Min is a regex mask for SetValue rather than a
                        // length, so it is not shown.
                        return deviceData.Hint;
                        }
                    }
                else if (deviceData.Type.Equals("System.Int32", StringComparison.InvariantCultureIgnoreCase))
                    {
                    // An Int32 always gets the range prefix, even when Min or Max is empty.
                    return CultureResources.GetString("s_validRange") + " " + deviceData.Min.ToString() + " - " + deviceData.Max.ToString() + "\n" + deviceData.Hint;
                    }

                // Reached by every other type, and by a string whose Min and Max are both empty.
                return deviceData.Hint;
                }
            }
        public bool UpperCase
            {
            get { return deviceData.UpperCase; }
            }
        public string EditorTypeName
            {
            get { return deviceData.Editor; }
            }
        public string DropDownEditor
            {
            get { return deviceData.DropDownEditor; }
            }

        public string Caption
            {
            get { return deviceData.Caption; }
            }
        public string TypeName
            {
            get { return deviceData.Type; }
            set { deviceData.Type = value; }
            }
        public bool PermanentReadOnly
            {
            get { return deviceData.PermanentReadOnly; }
            set { deviceData.PermanentReadOnly = value; }
            }
        public bool ReadOnly
            {
            get { return deviceData.ReadOnly; }
            set { deviceData.ReadOnly = value; }
            }
        public string MinValue
            {
            get { return deviceData.Min; }
            set { deviceData.Min = value; }
            }
        public string MaxValue
            {
            get { return deviceData.Max; }
            }
        public bool Validate
            {
            get { return validate; }
            }
        public PropBag SubProperty
            {
            get { return subProperty; }
            set { subProperty = value; }
            }
        /// <summary>
        /// Read and written by the descriptor's GetValue and SetValue; an enum whose type comes
        /// from TypeMaker is stored here as its int.
        /// </summary>
        public object Value
            {
            get { return currentValue; }
            set { currentValue = value; }
            }
        #endregion
        public int SortOrder
            {
            get { return deviceData.Ord; }
            }

        #region Extended UI Editor
        public TUIEditorData ExtEditorData
            {
            get { return deviceData.extEditorData; }
            }
        /// <summary>
        /// Goes through deviceData.extEditorData, so that object must exist before this or
        /// AllValues is used.
        /// </summary>
        public List<int> ExtEditorData_SelectedValues
            {
            get { return deviceData.extEditorData.selectedValues; }
            set { deviceData.extEditorData.selectedValues = value; }
            }
        
        public Dictionary<int, List<NameDefValue>> GrayOutData
            {
            get { return deviceData.grayOutData; }
            }

        public Dictionary<int, List<NameType>> TypeModifierData
            {
            get { return deviceData.typeModifierData; }
            }

        #endregion
        public bool Hide
            {
            get { return deviceData.Hide; }
            }
        public string DevTypeConverter
            {
            get { return deviceData.DataTypeConv; }
            }
        public List<UIDeviceData> AllValues
            {
            get { return deviceData.extEditorData.AllValues; }
            set { deviceData.extEditorData.AllValues = value; }
            }
        }
               
    /// <summary>
    /// Dynamic property source for the grid: it answers type description itself instead of exposing
    /// its own members.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    internal class PropBag : System.ComponentModel.ICustomTypeDescriptor
        {
        #region CallBackHandler declarations
        public  delegate void ServiceFunction();
        /// <summary>
        /// Public callback field of type ServiceFunction, a delegate with no parameters and no
        /// result.
        /// </summary>
        public  ServiceFunction mOnServiceFun;
        private SystemExplorer.OnDeviceDataNeeds mOnDataNeedFun;

        private TTableData mMainTableData;

        public SystemExplorer.OnDeviceDataNeeds OnDataNeed
            {
            get { return mOnDataNeedFun; }
            set { mOnDataNeedFun = value; }
            }
        /// <summary>
        /// The setter casts, so only a TTableData or null may be assigned; any other type throws
        /// InvalidCastException.
        /// </summary>
        public object AdditionlData
            {
            get { return mMainTableData; }
            set { mMainTableData = (TTableData)value; }
            }
        #endregion
        #region class specific properties
        public string ToStringMsg
            {
            set { mToStringMsg = value; }
            }
        /// <summary>
        /// Gives "" until ToStringMsg is set.
        /// </summary>
        public override string ToString()
            {
            return mToStringMsg;
            }
        #endregion
        #region class specific vars
        private string mToStringMsg = "";

        /// <summary>
        /// Descriptors are built in this list's order, and every item must be a PropertySpec or
        /// GetProperties throws on the cast.
        /// </summary>
        public ArrayList PropertySpecList = new ArrayList();

        public TypeMaker typeMaker;
        private SystemExplorer m_FormPtr;
        #endregion

        #region PropBag constructor
        /// <summary>
        /// The TypeMaker is kept for PropertyDescriptor.PropertyType, which asks it for types that
        /// Type.GetType cannot find.
        /// </summary>
        public PropBag(TypeMaker dynType)
            {
            typeMaker = dynType;
            }
        #endregion



        public SystemExplorer SystemExplorerDlg
            {
            get { return m_FormPtr; }
            set { m_FormPtr = value; }
            }

        #region class specific functions

        public String GetClassName()
            {
            // Passing true makes TypeDescriptor use reflection instead of calling back into this
            // ICustomTypeDescriptor, which would recurse.
            return TypeDescriptor.GetClassName(this, true);
            }
        public AttributeCollection GetAttributes()
            {
            return TypeDescriptor.GetAttributes(this, true);
            }
        public String GetComponentName()
            {
            return TypeDescriptor.GetComponentName(this, true);
            }
        public TypeConverter GetConverter()
            {
            return TypeDescriptor.GetConverter(this, true);
            }
        public EventDescriptor GetDefaultEvent()
            {
            return TypeDescriptor.GetDefaultEvent(this, true);
            }
        public PropertyDescriptor GetDefaultProperty()
            {
            // No property is marked as the default.
            return null;
            }
        public object GetEditor(Type editorBaseType)
            {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
            }
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
            {
            return TypeDescriptor.GetEvents(this, attributes, true);
            }
        public EventDescriptorCollection GetEvents()
            {
            return TypeDescriptor.GetEvents(this, true);
            }
        public object GetPropertyOwner(PropertyDescriptor pd)
            {
            // Each descriptor's component is this bag itself, not the PropertySpec it reads.
            return this;
            }



        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
            // The attributes filter is ignored, so every spec in PropertySpecList is returned,
            // hidden ones included.
            ArrayList properties = new ArrayList();
            PropertyDescriptorCollection propList = new PropertyDescriptorCollection(null);
            Attribute[] attrs;
            PropertySpecDescriptor pd;

            foreach (PropertySpec ps in PropertySpecList)
                {
                // Set dynamic attributes
                properties.Add(new PropertyOrderAttribute(ps.SortOrder));

                // Apply the hide property
                if (ps.Hide)
                    {
                    properties.Add(new PasswordPropertyTextAttribute(true));
                    }
                // Each spec gets its own attribute array: the list is cleared after each spec, so
                // a password attribute never carries over to the next spec.
                attrs = (Attribute[])properties.ToArray(typeof(Attribute));
                pd = new PropertySpecDescriptor(ps, this, attrs);
                propList.Add(pd);
                properties.Clear();
                }
            return propList;
            }
      
        public PropertyDescriptorCollection GetProperties()
            {
            // Same result as the filtered overload.
            return GetProperties(null);
            }
        #endregion
        #region custom PropertyDescriptor

        /// <summary>
        /// Maps one PropertySpec to the PropertyDescriptor members the grid calls. It creates
        /// converters, editors and types by name, and it guards writes with validation.
        /// </summary>
        internal class PropertySpecDescriptor : PropertyDescriptor
            {
            #region local vars
            public PropertySpec pSpec;
            public PropBag propertyBag;
            #endregion
            #region PropertySpecDescriptor constructor
            /// <summary>
            /// The descriptor's Name is the spec's Id, and the attributes come from GetProperties.
            /// </summary>
            public PropertySpecDescriptor(PropertySpec ps, PropBag pb, Attribute[] attrs)
                : base(ps.Id, attrs)
                {
                pSpec = ps;
                propertyBag = pb;
                }
            #endregion
            #region custom members
            public string GetPropId
                {
                get { return pSpec.Id; }
                }

            #endregion
            #region PropertyDescriptor-derived members

            public override Type ComponentType
                {
                get { return pSpec.GetType(); }
                }

            public override string Category
                {
                get { return pSpec.Category; }
                }

            public override string DisplayName
                {
                get { return pSpec.Caption; }
                }

            public override string Description
                {
                get { return pSpec.Hint; }
                }

            public override TypeConverter Converter
                {
                get
                    {
                    // A new converter is made on every call from the type name. If Type.GetType
                    // cannot resolve the name, CreateInstance gets null and throws.
                    if (pSpec.DevTypeConverter != null)
                        {
                        Type converterType = Type.GetType(pSpec.DevTypeConverter);
                        object obj = Activator.CreateInstance(converterType);;
                        return (TypeConverter)obj;
                        }
                    else
                        {
                        return base.Converter;
                        }
                    }
                }

            public override object GetEditor(Type editorBaseType)
                {
                // A read-only property gets no editor. Otherwise EditorTypeName wins over
                // DropDownEditor, and a new editor instance is made on each call.
                if ((pSpec.EditorTypeName != null) && !pSpec.ReadOnly)
                    {
                    Type uiEditorType = Type.GetType(pSpec.EditorTypeName);
                    return Activator.CreateInstance(uiEditorType);
                    }
                else if ((pSpec.DropDownEditor != null) && !pSpec.ReadOnly)
                    {
                    Type uiEditorType = Type.GetType(pSpec.DropDownEditor);
                    return Activator.CreateInstance(uiEditorType);
                    }
                else
                    {
                    return null;
                    }
                }

            public override object GetValue(object component)
                {
                if (pSpec.Value is int && PropertyType.IsEnum)
                    {
                    // Enum values are kept as their int value and shown to the grid as the enum,
                    // because mono's grid reads the value back after setting it and raises the
                    // change only when it equals the enum it set.
                    return Enum.ToObject(PropertyType, pSpec.Value);
                    }
                else
                    {
                    return pSpec.Value;
                    }
                }

            public override bool IsReadOnly
                {
                get { return pSpec.ReadOnly; }
                }
            public override bool IsBrowsable
                {
                // Always false, whatever the spec says.
                get { return false; }
                }

            public override Type PropertyType
                {
                get 
	                {
                    // Names that Type.GetType resolves, such as "System.Int32", are used directly.
                    // Other names, such as types built at run time, come from the bag's TypeMaker.
                    Type type = Type.GetType(pSpec.TypeName);
                    if (type != null)
                        {
                        return type;
                        }
                    else
                        {
                        return propertyBag.typeMaker.GetDefType(pSpec.TypeName);
                        }
	                }
                }

            /// <summary>
            /// With no default, reset is not offered. Otherwise reset is offered only when the
            /// current value differs from the default. The value is still null when mono's grid
            /// asks on getting its object, before the values are read.
            /// </summary>
            public override bool CanResetValue(object component)
                {
                if (pSpec.DefaultValue == null)
                    {
                    return false;
                    }
                else
                    {
                    // object.Equals uses the value's own Equals, so a default stored as a string
                    // never equals a value stored as an int.
                    return !Equals(GetValue(component), pSpec.DefaultValue);
                    }
                }

            /// <summary>
            /// A default starting with '#' names a localized text, looked up as for a new record,
            /// and an Int32 default is handed on as the int that the grid itself sets.
            /// </summary>
            public override void ResetValue(object component)
                {
                object value = pSpec.DefaultValue;
                // Relies on CanResetValue having ruled out a null default, since ToString is
                // called on it. For example, a default "#abc" becomes the localized text for
                // "abc".
                if (value.ToString().StartsWith("#", StringComparison.Ordinal))
                    {
                    value = CultureResources.GetString(value.ToString().Substring(1));
                    }
                else if (PropertyType == typeof(int))
                    {
                    // For example, a default "10" on an Int32 property becomes the int 10, parsed
                    // with invariant culture.
                    value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    }
                // Reset goes through SetValue, so the default is validated and stored like a typed
                // value.
                SetValue(component, value);
                }

            public override bool ShouldSerializeValue(object component)
                {
                // Only a "BoolDefined" property whose value is true counts as changed. For
                // example, "True" gives true, while null or "" gives false. A non-empty string
                // that is not a boolean makes Convert.ToBoolean throw FormatException.
                if (pSpec.TypeName == "BoolDefined")
                    {
                    if (pSpec.Value == null)
                        {
                        return false;
                        }
                    else if ((pSpec.Value.ToString().Length > 0) && Convert.ToBoolean(pSpec.Value, CultureInfo.InvariantCulture))
                        {
                        return true;
                        }
                    }
                return false;
                }
            public override void SetValue(object component, object value)
                {
                // Checks run only when the spec was built with a range or a converter. Values that
                // are neither int, short nor string are stored without checks.
                if (pSpec.Validate)
                    {
                    if ((value is int) || (value is short))
                        {
                        // Convert widens a boxed short to int as well as reading a boxed int.
                        int val = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                        // The converter type must have public ConvertTo, Validate and ConvertFrom
                        // methods, called by name through reflection. The value is first turned
                        // into a string, which Validate must accept.
                        if(pSpec.DevTypeConverter != null)
                            {
                            Type converterType =  Type.GetType(pSpec.DevTypeConverter);
                            object obj = Activator.CreateInstance(converterType);;
                            Type stringType = typeof(string);
                            object val1 = converterType.InvokeMember("ConvertTo", BindingFlags.InvokeMethod, null, obj, new Object[] { null, null, value,stringType }, CultureInfo.InvariantCulture);
                            bool validVal = (bool)converterType.InvokeMember("Validate", BindingFlags.InvokeMethod, null, obj, new Object[] { val1.ToString() }, CultureInfo.InvariantCulture);
                            if (!validVal)
                                {
                                String strValError = CultureResources.GetString("s_wrongFormat");
                                throw new ArgumentOutOfRangeException(pSpec.Caption, strValError);
                                }
                                
                            // When Min equals Max, only the format check above applies.
                            if (pSpec.MinValue != pSpec.MaxValue)                                                                                    
                                {

                                object min = converterType.InvokeMember("ConvertFrom", BindingFlags.InvokeMethod, null, obj, new Object[] { null, null, pSpec.MinValue }, CultureInfo.InvariantCulture);
                                object max = converterType.InvokeMember("ConvertFrom", BindingFlags.InvokeMethod, null, obj, new Object[] { null, null, pSpec.MaxValue }, CultureInfo.InvariantCulture);
                                // ConvertFrom must return a boxed int for these unboxing casts.
                                // The bounds are inclusive.
                                if (MinMaxValidate(val, (int)min, (int)max) == false)
                                    {
                                        String strValError = CultureResources.GetString("s_outOfRange");
                                        throw new ArgumentOutOfRangeException(pSpec.Caption, strValError);
                                    }   
                                }
                            }
                        else if (val < Convert.ToInt32(pSpec.MinValue) || val > Convert.ToInt32(pSpec.MaxValue)) 
                            {
                            // Without a converter, Min and Max are parsed by Convert.ToInt32 in
                            // the current culture. For example, Min "1", Max "10" and value 12
                            // throw with the text "1 - 10".
                            throw new ArgumentOutOfRangeException(pSpec.Caption, value, CultureResources.GetString("s_validRange") + " " + pSpec.MinValue.ToString() + " - " + pSpec.MaxValue.ToString());
                            }
                        }
                    else if (value is string)
                        {
                        // Trimming happens before any check, and the trimmed text is what gets
                        // stored.
                        value = value.ToString().Trim();

                        // With a converter, only its Validate decides; UpperCase and the length
                        // rules are not applied.
                        if (pSpec.DevTypeConverter != null)
                            {
                            Type converterType = Type.GetType(pSpec.DevTypeConverter);
                            object obj = Activator.CreateInstance(converterType); ;
                            Type stringType = typeof(string);
                            object val1 = converterType.InvokeMember("ConvertTo", BindingFlags.InvokeMethod, null, obj, new Object[] { null, null, value, stringType }, CultureInfo.InvariantCulture);
                            bool validVal = (bool)converterType.InvokeMember("Validate", BindingFlags.InvokeMethod, null, obj, new Object[] { val1.ToString() }, CultureInfo.InvariantCulture);
                            if (!validVal)
                                {
                                String strValError = CultureResources.GetString("s_wrongFormat");
                                throw new ArgumentOutOfRangeException(pSpec.Caption, strValError);
                                }
                            }
                        else
                            {
                            // Upper-casing comes before the length check, and the upper-cased text
                            // is stored.
                            if (pSpec.UpperCase)
                                {
                                value = value.ToString().ToUpper(CultureInfo.InvariantCulture);
                                }
                            if ((pSpec.MinValue.Length == 0) && (pSpec.MaxValue.Length != 0))
                                {
                                // Only Max set means between 1 and Max characters, none of them in
                                // GlobalData.charList.
                                String patternMaxLen = BuildRegExPattern(GlobalData.charList, 1, Convert.ToInt32(pSpec.MaxValue));
                                if (!Regex.IsMatch(value.ToString().Trim(), patternMaxLen))
                                    {
                                    String strValError = CultureResources.GetString("s_textWrong");
                                    throw new ArgumentOutOfRangeException(pSpec.Caption, strValError);
                                    }
                                }
                            else if ((pSpec.MinValue.Length != 0) && (pSpec.MaxValue.Length != 0))
                                {
                                // Both set means between Min and Max characters, none of them in
                                // GlobalData.charList.
                                String patternMinMaxLen = BuildRegExPattern(GlobalData.charList, Convert.ToInt32(pSpec.MinValue), Convert.ToInt32(pSpec.MaxValue));
                                if (!Regex.IsMatch(value.ToString().Trim(), patternMinMaxLen))
                                    {
                                    String strValError = CultureResources.GetString("s_textWrong");
                                    throw new ArgumentOutOfRangeException(pSpec.Caption, strValError);
                                    }
                                }
                            else if ((pSpec.MinValue.Length != 0) && (pSpec.MaxValue.Length == 0))
                                {
                                // Only Min set means Min is a regex the text must match; with
                                // neither set, any text passes.
                                if (!RegExpValidate(value.ToString(), pSpec.MinValue))
                                    {
                                    String strValError = CultureResources.GetString("s_wrongFormat");
                                    throw new ArgumentOutOfRangeException(pSpec.Caption, strValError);
                                    }
                                }
                            }
                        }
                    }
                // A type name that Type.GetType cannot resolve comes from TypeMaker. There the
                // value is unboxed to int, which the runtime allows for a boxed enum with an int
                // underlying type, so such enums are kept as ints, as GetValue expects.
                Type type = Type.GetType(pSpec.TypeName);
                if (type == null)
                    {
                    pSpec.Value = (int)value;
                    }
                else
                    {
                    pSpec.Value = value;
                    }
                }
            #endregion
            /// <summary>
            /// Builds an anchored pattern for a text of min to max characters, none of which may be
            /// in chars. The chars go into the class unescaped, and the built text is then run
            /// through string.Format. For example, chars 'a','b' with 1 and 8 give "^[^ab]{1,8}$".
            /// </summary>
            public static string BuildRegExPattern(char[] chars, int min, int max)
                {
                StringBuilder sb = new StringBuilder("^[^");
                for (int i = 0; i < chars.Length; i++)
                    {
                    sb.Append(chars[i]);
                    }

                // Min,Max allowed characters, "$" means search at end of string
                sb.Append("]{0}$");
                // The "{0}" placeholder is replaced by the quantifier, built separately so its
                // braces are not read as a format item.
                return string.Format(CultureInfo.InvariantCulture, sb.ToString(), "{" + min.ToString() + "," + max.ToString() + "}");
                }
            /// <summary>
            /// Regex.IsMatch finds a match anywhere in the value unless the mask itself anchors
            /// with ^ and $.
            /// </summary>
            private static bool RegExpValidate(string value, string mask)
                {
                if (Regex.IsMatch(value, mask))
                    {
                    return true;
                    }
                return false;
                }
            /// <summary>
            /// Both bounds are inclusive: for 1 to 10, both 1 and 10 pass.
            /// </summary>
            private static bool MinMaxValidate(int value, int min, int max)
                {
                if (value >= min && value <= max)
                    {
                    return true;
                    }
                return false;

                
                }
            }
        #endregion
        }
    }
