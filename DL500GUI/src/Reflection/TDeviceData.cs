using System.Collections.Generic;
using System.Windows.Forms;

namespace DL500GUI.Reflection
{
    /// <summary>
    /// Per-device table description, with its property tree and validation rules.
    /// </summary>
    class TDeviceData
    {
        public string DeviceName;
        public string TableName;
        public string KeyFieldName;
        public int MaxRecordsLimit; //should be checked before any write command is given

        public TreeNode PropertyTree;
        public List<ValidationRule> validRules;
    }
}
