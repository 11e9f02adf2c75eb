using System.Collections.Generic;
using System.Windows.Forms;
using DL500GUI.Reflection;
using System.Data.Common;
using System.Diagnostics;
using DL500.Api;

namespace DL500GUI.Reflection
{
    //Excepted item from context menu
    struct MenuItemExcption
    {
        public string deviceType;
        public string meniItem;
        public int[] indexList;           //Set of devices for that this menu item is defined, if empty apply to all

        /// <summary>
        /// An empty indexList applies the exception to all devices of deviceType.
        /// </summary>
        public MenuItemExcption(string deviceType, string item, int[] device)
        {
            this.deviceType = deviceType;
            this.meniItem = item;
            indexList = device;
        }
    }


    //NOTE. Do not make GlobalData inherited from GlobalObject class. Otherwise
    //TDevicProp and TDBGrid classes will not see it ! The reason is defferent Assembly ! Test NOT to do
    class GlobalData
    {
        #region Declarations
        //Device which do not support multi edit (will be 0 after change the device version)
        public static string[] NoMultiEditDevices = new string[] { "FilterDev", "DGPDev", "CalendarDev", "ActionDev", "RasDev", "ExceptionDev", "FobDev" };
        public const string XMLMenuDef = "GUI\\MenuTree.xml";

        public const string rptStyleFileName = "ATS1000A_ReportStyle.css";

        

        public static ImageList imageList;
        public static char[] charList = new char[] { '$', '\"', '\'' };
        /// <summary>
        /// Delete is excepted for UserGrpDev items 1 and 2 and for UserDev item 1. The values are
        /// literals because the static initializer should not depend on other global constants.
        /// </summary>
        public static MenuItemExcption[] menuItemsExc = new MenuItemExcption[]  {new MenuItemExcption("UserGrpDev", "cmiDelete", new int[]{1,2}),
                                                                            new MenuItemExcption("UserDev", "cmiDelete", new int[]{1})}; //try not to use global constant in inicialization

        /// <summary>
        /// Zone numbering: panel zones 1 to 8, expander zones 9 to 16, and the module at device 7
        /// holds 17 to 32. Each start equals the previous start plus its count.
        /// </summary>
        public static DeviceLocation[] zoneLocation = new DeviceLocation[]  { new DeviceLocation(ELocation.liPanel, 0, 8, 1),
                                                                              new DeviceLocation(ELocation.liExpander, 0, 8, 9),
                                                                              new DeviceLocation(ELocation.liDGP, 7, 16, 17)};

        /// <summary>
        /// Output numbering: panel 1 to 8, expander 9 to 24, the module at device 7 starts at 25,
        /// and the one at device 8 starts at 137 with 8 outputs (137 to 144). There is a gap after
        /// 40, so the ranges are not simply contiguous.
        /// </summary>
        public static DeviceLocation[] outputLocation = new DeviceLocation[]{ new DeviceLocation(ELocation.liPanel, 0, 8, 1),
                                                                              new DeviceLocation(ELocation.liExpander, 0, 16, 9),
                                                                              new DeviceLocation(ELocation.liDGP, 7, 16, 25),
                                                                              new DeviceLocation(ELocation.liRAS, 8, 8, 137)};
        public static DeviceLocation[] fobLocation = new DeviceLocation[]{ new DeviceLocation(ELocation.liDGP, 7, 16, 1)
                                                                                };

        public static string[] tablesToClear = new string[] {   "COMMUNICATION_PATHS",
                                                                "AREAS",
                                                                "USER_GROUPS",
                                                                "CONDITION_FILTERS",
                                                                "CENTRAL_STATIONS",
                                                                "EXCEPTIONS",
                                                                "ACTIONS",
                                                                "ACTION_LISTS"};



        //For Grid Edit
        public static EContextMenuItems[] EditContexMenuItems = new EContextMenuItems[]
            {EContextMenuItems.cmiCut, EContextMenuItems.cmiDelete, EContextMenuItems.cmiReport};

        public static string rptExt = "html";
        public static string templateExt = "dtl";
        public static string filterDevice = "filterDev";
        public static string outputDevice = "outputDev";
        public static string userDevice = "userDev";
        public static string panelDevice = "panelDev";
        public static string logDevice = "logDev";
        public static string addNewRecBtnName = "addNewRecBtn";        
        public static string helpFilePath = "\\help\\titan.chm";
        #endregion

        /// <summary>
        /// Static initializers run in textual order, so the parser must stay above mSecurityRights,
        /// which reads it.
        /// </summary>
        public static XmlDeviceTreeParser mXmlMenuTreeParser = new XmlDeviceTreeParser(XMLMenuDef);
        
        //safety
        public static SecurityRights mSecurityRights = new SecurityRights(mXmlMenuTreeParser);   //initialized after the file parsing

        public static Dictionary<string, List<SqlValues>> mListOfGlobalLimitRules; //Key like zones, outputs, fobs values like "jjg:senzor,value,command1#command2#command"

        /// <summary>
        /// Starts at 1 so the application always has a panel entry, even with no real panel.
        /// </summary>
        public static int maxPanelNumber = 1;   //it is one becasue the application will always be on without a panel

        /// <summary>
        /// Null while no log process has been started.
        /// </summary>
        public static Process currentLogProcess = null;

        public static IEncryptionKeyChanged encryptionKey;
    }
}
