using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using DL500GUI.Reflection;
using DL500.Config;

namespace DL500GUI
{
    /// <summary>
    /// AreaDataItem
    /// </summary>
    struct AreaDataItem
    {
        public int AreaId;
        public int AreaIndex;
        public string AreaName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="AreaId"></param>
        /// <param name="AreaIndex"></param>
        /// <param name="AreaName"></param>
        public AreaDataItem(int AreaId, int AreaIndex, string AreaName)
        {
            this.AreaId = AreaId;
            this.AreaIndex = AreaIndex;
            this.AreaName = AreaName;
        }

        /// <summary>
        /// Get description to show
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The label comes from the current culture's resources, so the text follows the
            // interface language.
            return string.Format("{0} {1} ({2})",
                                    CultureResources.GetString("AREA_NAME"),
                                    AreaIndex,
                                    AreaName);
        }
    }

    /// <summary>
    /// Account code data
    /// </summary>
    struct AccountData
    {
        public int AreaId;
        public string AccountCode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="AreaId">Area Id</param>
        /// <param name="AccountCode">Account code</param>
        public AccountData(int AreaId, string AccountCode)
        {
            this.AreaId = AreaId; 
            this.AccountCode = AccountCode; 
        }
    }
}
