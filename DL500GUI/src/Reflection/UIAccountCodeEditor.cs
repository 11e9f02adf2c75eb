/*
 * Modal property-grid editor for editing account codes per area on the selected records. EditValue
 * loads the areas of the selected panel and the existing accounts of the first record key, shows a
 * CSAccountEditor dialog, and on OK rewrites the ACCOUNTS rows for every key in the bag's key
 * list. It returns 1 to signal a change. A FormatException raised during the sequence is shown in
 * a message box, and the value stays as it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing.Design;
using System.Windows.Forms;

using DL500.Config;

namespace DL500GUI.Reflection
{
	class UIAccountCodeEditor : UITypeEditor
	{
		#region
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal makes the grid show an ellipsis button; with no context the grid offers no
			// editor.
			if (context != null){ return UITypeEditorEditStyle.Modal; }
			return UITypeEditorEditStyle.None;
		}

		[RefreshProperties(RefreshProperties.All)]
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			try
			{
				// Without a context, provider or instance there is no PropBag to read, so the base
				// editor returns the value unchanged.
				if (context == null || provider == null || context.Instance == null) { return base.EditValue(provider, value); }
				PropBag pb = (PropBag)context.Instance;

				PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;

				List<AreaDataItem> areasList = new List<AreaDataItem>();
				List<AccountData> accounsList = new List<AccountData>();

				int protocol = GetProtocolType(pb);

				// Only the first key is used to read the current accounts, but every key is
				// written on OK.
				GetAreaCSAccountData(areasList, accounsList, ((TTableData)pb.AdditionlData).keyValuesList, pb.SystemExplorerDlg.mDbCommand, value, pb.SystemExplorerDlg.GetSelectedCBPanelId());
				CSAccountEditor dlg = new CSAccountEditor(areasList, accounsList, protocol);
				dlg.StartPosition = FormStartPosition.CenterParent;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    UpdateAccountCodes(dlg.AccountList, ((TTableData)pb.AdditionlData).keyValuesList, pb.SystemExplorerDlg.mDbCommand);
                    // Any accepted dialog returns 1, whatever the previous value's type.
                    value = 1;
                }
				return value;
			}
			catch(FormatException)
			{
                MessageBox.Show(CultureResources.GetString("CANNOT_EDIT_ACCOUNT_NAME"), CultureResources.GetString("s_info"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
				return value;
			}
		}

		/// <summary>
		/// Areas are always loaded; accounts are loaded only when the value's text is non-empty.
		/// For example, with value "" the dialog gets the panel's areas and an empty account list.
		/// </summary>
		private void GetAreaCSAccountData(List<AreaDataItem> areasList, List<AccountData> accounsList, ArrayList csIds, DbCommand dbComm, object value, int currentPanelId)
		{
			string sqlComm = String.Format("SELECT ID_AREA, ID_INDEX, ARA_NAME FROM AREAS WHERE ID_PANEL = {0}", currentPanelId);
            List<object[]> dati = DBMgr.GetArray(dbComm, sqlComm);
			AreaDataItem item;
            foreach (object[] datiItem in dati)
			{
				// The casts unbox directly, so the ID columns must come back as Int32 and the name
				// as a string.
				item = new AreaDataItem((int)datiItem[0], (int)datiItem[1], (string)datiItem[2]);
				areasList.Add(item);
			}
			if (value.ToString().Length == 0) { return; }

			sqlComm = String.Format("SELECT ID_AREA, ACCOUNT FROM ACCOUNTS WHERE ID_CS = {0}", csIds[0]);
            dati = DBMgr.GetArray(dbComm, sqlComm);
			AccountData accountItem;
            foreach (object[] datiItem in dati)
			{
				accountItem = new AccountData((int)datiItem[0], (string)datiItem[1]);
				accounsList.Add(accountItem);
			}
		}

		/// <summary>
		/// For each key, all of that key's rows are deleted and then every account from the dialog
		/// is inserted, so all keys end up with the same set. Example: two keys and three accounts
		/// issue 2 deletes and 6 inserts.
		/// </summary>
		private void UpdateAccountCodes(List<AccountData> accounsList, ArrayList csIds, DbCommand dbComm)
		{
			string sqlComm;
			foreach(int csId in csIds)
			{
				sqlComm = String.Format("DELETE FROM ACCOUNTS WHERE ID_CS = {0}", csId);
				DBMgr.ModifyData(dbComm, sqlComm);

				foreach(AccountData item in accounsList)
				{
					sqlComm = String.Format("INSERT INTO ACCOUNTS (ID_CS, ID_AREA, ACCOUNT) VALUES ({0},{1},{2})", csId, item.AreaId, Utils.ModifyStringValueToDB(item.AccountCode));
					DBMgr.ModifyData(dbComm, sqlComm);
				}
			}
		}

		/// <summary>
		/// The first spec whose Id matches CSA_PROT, ignoring case, supplies the protocol; 1 is
		/// used when no such spec exists.
		/// </summary>
		private int GetProtocolType(PropBag pb)
		{
			foreach (PropertySpec child in pb.PropertySpecList)
			{
				if (child.Id.Equals("CSA_PROT", StringComparison.InvariantCultureIgnoreCase))
				{
					return Convert.ToInt32(child.Value);
				}
			}
			return 1;
		}

		#endregion
	}
}
