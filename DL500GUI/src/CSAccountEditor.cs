/*
 * Lets the user edit one account code per area in a property grid and writes the edited codes back
 * into the list the caller passed in. The constructor stores the areas, accounts and protocol
 * type, then builds a PropBag with one string entry per area, prefilled from the account with the
 * same AreaId. On OK the caller's list is cleared and refilled from the non-empty grid values, so
 * the caller reads the result through that same list object, also exposed as AccountList.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using DL500.Config;
using System;
using DL500GUI.Reflection;


namespace DL500GUI
{
    internal partial class CSAccountEditor : Form
    {
        List<AreaDataItem> mAreaList;
        List<AccountData> mAccountList;
        int mProtoType;

        public List<AccountData> AccountList
        {
            get { return mAccountList; }
        }

        public CSAccountEditor(List<AreaDataItem> AreaList,List<AccountData> AccountList,int protoType)
        {

            mProtoType = protoType;
            mAreaList = AreaList;
            mAccountList = AccountList;
           
            InitializeComponent();
            // Must run after InitializeComponent, because it assigns to propertyGrid1.
            InitDataGrid();
           
        }

        public void InitDataGrid()
        {
            PropBag propBag = new PropBag(null);
         
            for (int index = 0; index < mAreaList.Count; index++)
            {
                TDeviceNodeData nodedata = new TDeviceNodeData();
                int AreaCount = index + 1;
                nodedata.Caption = mAreaList[index].ToString();
                nodedata.Type = typeof(System.String).ToString();
                nodedata.Id = mAreaList[index].AreaId.ToString();
                nodedata.Ord = AreaCount;
                // Min holds a regular expression chosen by protocol type: CID types allow up to
                // four characters from 0-9 and B-F, VDS types need four to twelve digits, and any
                // other type allows up to six hex characters.
                if (System.Enum.IsDefined(typeof(ProtocolCIDTypes), mProtoType))
                {
                    nodedata.Min = @"^[0-9B-F]{0,4}$";
                }
                else if ( System.Enum.IsDefined(typeof(ProtocolVDSTypes), mProtoType) )
                {
                    nodedata.Min = @"^[0-9]{4,12}$";
                }
                else
                {
                    nodedata.Min = @"^[0-9A-F]{0,6}$";
                }

                nodedata.Max = "";
                nodedata.UpperCase = true;
                PropertySpec propertySpec = new PropertySpec(nodedata);

                // If several accounts share this AreaId, the last one in the list wins.
                foreach (AccountData item in mAccountList)
                {
                    if (mAreaList[index].AreaId == item.AreaId)
                    {
                        propertySpec.Value = item.AccountCode;
                    }
                }


                propBag.PropertySpecList.Add(propertySpec);
            }
            propertyGrid1.SelectedObject = propBag;
          
        }

       
        private void OKBtn_Click(object sender, EventArgs e)
        {
            // Clearing first drops accounts whose area value is now empty. Id holds the AreaId as
            // text, hence Convert.ToInt32.
            mAccountList.Clear();
           PropBag propBag =(PropBag)this.propertyGrid1.SelectedObject;
           foreach (PropertySpec item in propBag.PropertySpecList)
           {
               if (item.Value != null && item.Value.ToString().Length > 0)
               {
                   AccountData ad = new AccountData(Convert.ToInt32(item.Id), item.Value.ToString());
                   mAccountList.Add(ad);
               }
           }
        }      

        private void CSAccountEditor_Load(object sender, EventArgs e)
        {
            this.Text = CultureResources.GetString("ACCOUNT_CODE_NAME");
           
        }



    }
}
