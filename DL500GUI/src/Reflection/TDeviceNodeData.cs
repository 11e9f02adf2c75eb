using System;
using System.Collections.Generic;

namespace DL500GUI.Reflection
{
    //Store TreeNode attrbutes
    //GrayOutData Key from Collection - properties value
    //GrayOutData Key from List - property index
    struct NameDefValue
    {
        /// <summary>
        /// Used in grayOutData lists: a property name and the value it takes when grayed out.
        /// </summary>
        private string name;
        private object defValue;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public object DefValue
        {
            get { return defValue; }
            set { defValue = value; }
        }
    }

    //Store TreeNode attrbutes
    //TypeModifierData Key from Collection - properties value
    //TypeModifierData Key from List - property index
    struct NameType
    {
        /// <summary>
        /// Used in typeModifierData lists: a property name, its type name, default value and edit
        /// mask.
        /// </summary>
        private string name;
        private string typeName;
        private object defValue;
        private string mask;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }
        public object DefValue
        {
            get { return defValue; }
            set { defValue = value; }
        }
        public string Mask
        {
            get { return mask; }
            set { mask = value; }
        }
    }


    //Tree node for device properties
    class TDeviceNodeData
    {
        /// <summary>
        /// One device property as read from the XML definition, including its display, limits,
        /// editor and access settings.
        /// </summary>
        private string id;                    //xml : Id
        private string caption;               //xml : Caption
        private string type;                  //xml : Type
        private string hint;                  //xml : Hint
        /// <summary>
        /// Min and Max stay strings here; any numeric meaning belongs to the code that reads them.
        /// </summary>
        private string min, max;
        private string editor;
        private string category;
        private int ord;

        private object _default;              //xml : Default;   !!! Defined in Attribute...

        private bool readOnly;
        private bool permanentReadOnly;
        private string readSQL;               //xml : ReadSQL
        private bool hide;
        private string typeConverter;         //Used to join with SQLTypeConversion document
        private bool upperCase;

        private string dropDownEditor;


        public TUIEditorData extEditorData;
        /// <summary>
        /// The key is the position order; each value is a list of property name and default value
        /// pairs.
        /// </summary>
        public Dictionary<int, List<NameDefValue>> grayOutData;     //a TImplementTabMenuItem item can have multiple GrayOut filedet (from  one after the other) see TDfRestrictFM.UserGrayOut
        public Dictionary<int, List<NameType>> typeModifierData;    //the key is the position order in the filed after
                                                                        //while the value is a list of pairs containing name and type and default value.

        #region Attributes
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        public string Hint
        {
            get { return hint; }
            set { hint = value; }
        }
        public string Min
        {
            get { return min; }
            set { min = value; }
        }
        public string Max
        {
            get { return max; }
            set { max = value; }
        }
        public string Editor
        {
            get { return editor; }
            set { editor = value; }
        }
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        public int Ord
        {
            get { return ord; }
            set { ord = value; }
        }
        /// <summary>
        /// Backing field is _default, since default is a C# keyword.
        /// </summary>
        public object Default
        {
            get { return _default; }
            set { _default = value; }
        }

        /// <summary>
        /// Kept apart from ReadOnly, so ReadOnly can change at run time while this flag stays
        /// fixed.
        /// </summary>
        public bool PermanentReadOnly   //if True is set, set is used, if False it cannot be changed
        {
            get { return permanentReadOnly; }
            set { permanentReadOnly = value; }
        }
        public bool ReadOnly            //if true the set can be used, if false is gray out
        {
            get { return readOnly; }
            set { readOnly = value; }
        }
        public string ReadSQL
        {
            get { return readSQL; }
            set { readSQL = value; }
        }
        public bool Hide
        {
            get { return hide; }
            set { hide = value; }
        }
        /// <summary>
        /// The property is named DataTypeConv, but its backing field is typeConverter.
        /// </summary>
        public string DataTypeConv
        {
            get { return typeConverter; }
            set { typeConverter = value; }
        }
        public string DropDownEditor
        {
            get { return dropDownEditor; }
            set { dropDownEditor = value; }
        }
        public bool UpperCase
        {
            get { return upperCase; }
            set { upperCase = value; }
        }
        #endregion

    }
}
