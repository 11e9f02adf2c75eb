using System.Collections;

namespace DL500GUI.Reflection
{
    /// <summary>
    /// Template for a menu tree node, built from the menu definition. It holds the table, key and
    /// filter SQL details used to fill the node.
    /// </summary>
    class TNodeData
    {
        public string caption;      //Menu item caption
        public string devType;
        public string sortField;
        public string tableName;
        public string keyField;
        public string descrField;
        public string filterSQL;
        public string filterField;

        public bool readOnly;
        public int itemUniqueId;
        public bool keepFilterValue;    //Used only for User devices. Means if we want to keep or not filter value, defiend in assigned UserGroup
        public string readKeySQL;       // SQL command to get xxxx_ID value for specific filter (!!!! For User Data device - user index number !!!)

        public string extFieldNames;    //External fields names. Only descrField moved to Utilities.CommandControl for update.
        public string extKeyName;
        public string descrEnum;            //used to map decription string to description enum
        
        public string text;
        public ArrayList contextMenuItems;
        public ArrayList gridDataList;

 
        /// <summary>
        /// When this is empty, no dataset is reached for cached reading.
        /// </summary>
        public string readCashSQL;  //SQL command used for cash record reading only (description should not matter), if empty dataset is not reached

        public string readSQL;
    }
}
