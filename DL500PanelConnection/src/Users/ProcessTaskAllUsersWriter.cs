/*
 * Writes all of a panel's user groups and users from the database to the panel. At construction,
 * one command reads the panel's groups and then its users, turning each row into an
 * "add.UserGroups" or "add.Users" message. Which properties are set depends on the panel's
 * protocol version. Property setters are closures built once per query around a column ordinal,
 * and each reads whatever row the reader is on when it is invoked. Run uploads top-level
 * synchronization data and, unless a synchronizing run finds nothing modified, starts the user
 * transfer. It then sends every message, storing each returned block id as a group or user stamp,
 * commits, and finally uploads per-user synchronization data for every user slot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using Ace;
using Ace.Ats;
using DL500.Config;
using DL500.Panel.Connection.Common;
using DL500.Utilities;

namespace DL500.Panel.Connection.Users
{
	class ProcessTaskAllUsersWriter : ProcessTask
	{
		readonly PanelConnection Panel;
		/// <summary>
		/// Groups come first, then users, in the order read from the database.
		/// </summary>
		readonly IList<IMessage> messages;
		readonly UserUtilities utilities;
		/// <summary>
		/// When true, Run may skip the transfer if utilities reports that no users were modified.
		/// </summary>
		readonly bool synchronize;

		/// <summary>
		/// COALESCE maps a missing filter to FILTER 0. Each AREAn column comes from a left join on
		/// the group's links to the area whose ID_INDEX is n, converted to a bit. For example, a
		/// group linked to the areas with index 2 and 5 gets AREA2 and AREA5 true and the other six
		/// false.
		/// </summary>
		private const string SqlSelectUserGroups =
			@"SELECT
	G.ID_INDEX,
	G.UGA_NAME,
	COALESCE(F.ID_INDEX, 0) AS FILTER,
	G.UGA_LSTAREAS,
	G.UGO_CARD_AND_PIN_MODE,
	G.UGO_CHGPIN,
	G.UGO_CLEANER,
	G.UGO_COMM,
	G.UGO_CUSER,
	G.UGO_DURESS,
	G.UGO_ENGRESET,
	G.UGO_FSET,
	G.UGO_FULLSET,
	G.UGO_INHIBIT,
	G.UGO_ISOLATE,
	G.UGO_MENU_ACCESS,
	G.UGOM_OPT_INSTACC,
	G.UGO_PARTSET,
	G.UGO_TESTREP,
	G.UGO_TIMEDATE,
	G.UGO_UNSET,
	G.UGO_WALK,
	G.UGA_TYPE,
	G.UGM_OPT_VSTOP,
	G.UGO_OPT_LOGS_ACCESS,
	G.UGM_OPT_SMSREP,
	G.UGM_OPT_SMSCTRL,
	G.UGM_OPT_OPCLREP,
	G.UGN_DOORACCESS,
	G.UGN_SCHEDULEACCESS,
	G.UGP_FOB,
	G.UGO_PARTSET2,
	CONVERT(BIT,COALESCE(A1.ID_INDEX, 0)) AS AREA1,
	CONVERT(BIT,COALESCE(A2.ID_INDEX, 0)) AS AREA2,
	CONVERT(BIT,COALESCE(A3.ID_INDEX, 0)) AS AREA3,
	CONVERT(BIT,COALESCE(A4.ID_INDEX, 0)) AS AREA4,
	CONVERT(BIT,COALESCE(A5.ID_INDEX, 0)) AS AREA5,
	CONVERT(BIT,COALESCE(A6.ID_INDEX, 0)) AS AREA6,
	CONVERT(BIT,COALESCE(A7.ID_INDEX, 0)) AS AREA7,
	CONVERT(BIT,COALESCE(A8.ID_INDEX, 0)) AS AREA8,
    G.RAS1,
    G.RAS2,
    G.RAS3,
    G.RAS4,
    G.RAS5,
    G.RAS6,
    G.RAS7,
    G.RAS8
FROM USER_GROUPS G
	LEFT JOIN FiltersUserGroups FU ON (FU.ID_USER_GROUP = G.ID_USER_GROUP)
	LEFT JOIN CONDITION_FILTERS F ON (F.ID_FLT = FU.ID_FLT)
	LEFT JOIN (AreasUserGroups A1U INNER JOIN AREAS A1 ON (A1U.ID_AREA = A1.ID_AREA AND A1.ID_INDEX=1)) ON (A1U.ID_USER_GROUP = G.ID_USER_GROUP)
	LEFT JOIN (AreasUserGroups A2U INNER JOIN AREAS A2 ON (A2U.ID_AREA = A2.ID_AREA AND A2.ID_INDEX=2)) ON (A2U.ID_USER_GROUP = G.ID_USER_GROUP)
	LEFT JOIN (AreasUserGroups A3U INNER JOIN AREAS A3 ON (A3U.ID_AREA = A3.ID_AREA AND A3.ID_INDEX=3)) ON (A3U.ID_USER_GROUP = G.ID_USER_GROUP)
	LEFT JOIN (AreasUserGroups A4U INNER JOIN AREAS A4 ON (A4U.ID_AREA = A4.ID_AREA AND A4.ID_INDEX=4)) ON (A4U.ID_USER_GROUP = G.ID_USER_GROUP)
	LEFT JOIN (AreasUserGroups A5U INNER JOIN AREAS A5 ON (A5U.ID_AREA = A5.ID_AREA AND A5.ID_INDEX=5)) ON (A5U.ID_USER_GROUP = G.ID_USER_GROUP)
	LEFT JOIN (AreasUserGroups A6U INNER JOIN AREAS A6 ON (A6U.ID_AREA = A6.ID_AREA AND A6.ID_INDEX=6)) ON (A6U.ID_USER_GROUP = G.ID_USER_GROUP)
	LEFT JOIN (AreasUserGroups A7U INNER JOIN AREAS A7 ON (A7U.ID_AREA = A7.ID_AREA AND A7.ID_INDEX=7)) ON (A7U.ID_USER_GROUP = G.ID_USER_GROUP)
	LEFT JOIN (AreasUserGroups A8U INNER JOIN AREAS A8 ON (A8U.ID_AREA = A8.ID_AREA AND A8.ID_INDEX=8)) ON (A8U.ID_USER_GROUP = G.ID_USER_GROUP)
WHERE G.ID_PANEL=@ID_PANEL
ORDER BY G.ID_INDEX ASC";

		/// <summary>
		/// A user with no language of their own gets the panel's SYO_LANG.
		/// </summary>
		private const string SqlSelectUsers =
			@"SELECT
	U.ID_INDEX,
	U.USER_NAME,
	U.USER_CARD,
	COALESCE(U.USER_LANGUAGE,P.SYO_LANG) AS USER_LANGUAGE,
	U.USER_MOBILE,
	U.USER_PIN
FROM PANELUSERS U
	INNER JOIN PANELS P ON (U.ID_PANEL = P.ID_PANEL)
WHERE U.ID_PANEL=@ID_PANEL";

		/// <summary>
		/// Returns the group indexes for one user, with no ORDER BY. PrepareUserGroups keeps the
		/// first eight rows it reads.
		/// </summary>
		private const string SqlSelectUserUserGroups =
			@"SELECT
	G.ID_INDEX
FROM UsersUsersGroups UG
	LEFT JOIN PANELUSERS U ON (U.ID_PANELUSER = UG.ID_PANELUSER)
	LEFT JOIN USER_GROUPS G ON (G.ID_USER_GROUP = UG.ID_USER_GROUP)
WHERE
	U.ID_PANEL=@ID_PANEL AND U.ID_INDEX=@ID_INDEX";

		/// <summary>
		/// The chained constructor runs PrepareUsersData first, so all database reading and message
		/// building happen at construction, before utilities is created.
		/// </summary>
		internal ProcessTaskAllUsersWriter(PanelConnection panel, DbConnection connection, bool synchronize) :
			this(panel, PrepareUsersData(connection, panel))
		{
			utilities = new UserUtilities(panel, connection);
			this.synchronize = synchronize;
		}

		/// <summary>
		/// Progress total is one step per message plus 50 user stamps plus 5 fixed steps:
		/// with 12 groups and 30 users, 42 + 50 + 5 = 97.
		/// </summary>
		ProcessTaskAllUsersWriter(PanelConnection panel, IList<IMessage> messages) :
            base(
                messages.Count + UserUtilities.MaximumUser + 5,
                CultureResources.GetString("TRANSFERING_USERS_FROM_DATABASE_TO_PANEL"))
		{
			Panel = panel;
			this.messages = messages;
		}

		internal override void Run()
		{
			// Top-level synchronization data is uploaded even on runs that go on to skip the
			// users.
			utilities.UploadTopSynchronizationData();
			if (synchronize && utilities.AreUsersModified() == false)
			{
				// Skip all users at once
				MoveProgress(TotalProgress);
				return;
			}
			MoveProgress(1);

			try
			{
				StartUsers();
				// Stamps are cleared before any message is sent, so only stamps from this run's
				// replies are stored.
				utilities.ClearUsersStamps();
                for (int i = 0; i < messages.Count; i++)
                {
                    try
                    {
	                    var message = messages[i];
						// The index property was set from ID_INDEX by AssignInt when the message
						// was built.
						var userIndex = (int)message.GetProperty("index", 0, typeof(int));
	                    var response = Panel.EndSend(Panel.BeginSend(message, null), "return.BlockId");
						var ourId = (int)response.GetProperty("blockID", 0, typeof(int));
						// The message id decides whether the reply's block id is stored as a group
						// stamp or a user stamp.
						switch (message.Info.Id)
						{
							case "add.UserGroups":
								utilities.StoreGroupStamp(userIndex, ourId);
								break;
							case "add.Users":
	                            utilities.StoreUserStamp(userIndex, ourId);
								break;
						}
					}
					catch (ArgumentException)
					{
						throw;
					}
					MoveProgress(1);
				}
				// The commit is sent only after every add message has been answered.
				Panel.EndSend(Panel.BeginSend(Panel.CreateMessage("commit.Users"), null), "return.void");
				MoveProgress(1);
				// Users 1 to 50 match the 50 progress steps reserved in the constructor.
				for (int user = 1; user <= UserUtilities.MaximumUser; user++)
				{
					utilities.UploadUserSynchronizationData(user);
					MoveProgress(1);
				}
			}
			catch (ThreadAbortException)
			{
				// After stop.Users is sent, the runtime rethrows the ThreadAbortException at the
				// end of this catch block.
				StopUsers();
			}
		}

		/// <summary>
		/// One command is reused for both queries. The groups are read first, so their messages
		/// come before the user messages.
		/// </summary>
		static IList<IMessage> PrepareUsersData(DbConnection connection, PanelConnection panel)
		{
			using (var command = connection.CreateCommand())
			{
				var result = new List<IMessage>();
				ReadUserGroups(result, command, panel);
				ReadUsers(result, command, panel);
				return result;
			}
		}

		/// <summary>
		/// Every setter is bound to this reader's column ordinals. A null protocol fails every
		/// lifted comparison, so only the unconditional properties are set. For example, protocol
		/// 16 adds VSTOP, LOGSACC, both SMS options, NOPCLREP, SCHDLMODE and DOORACCESS, but not
		/// FOBS (18), PARTSET2 (19) or the RAS bits (21).
		/// </summary>
		static Action<IMessage>[] PrepareUserGroupPropertySetup(int? protocol, DbDataReader reader)
		{
			var properties = new List<Action<IMessage>>();
			properties.Add(AssignInt("index", reader, "ID_INDEX"));
			properties.Add(AssignText("name", reader, "UGA_NAME"));
			properties.Add(AssignInt("ugCondFilter", reader, "FILTER"));

			properties.Add(AssignBit("UGM_AREA_LIST", reader, "UGA_LSTAREAS"));
			properties.Add(AssignInt("ugCondFilter", reader, "FILTER"));
			properties.Add(AssignInt("UGM_CP_MODE", reader, "UGO_CARD_AND_PIN_MODE"));
			properties.Add(AssignBit("UGM_OPT_CHGPIN", reader, "UGO_CHGPIN"));
			properties.Add(AssignBit("UGM_OPT_CLEANER", reader, "UGO_CLEANER"));
			properties.Add(AssignBit("UGM_OPT_COMM", reader, "UGO_COMM"));
			properties.Add(AssignInt("UGM_OPT_CUSER", reader, "UGO_CUSER"));
			properties.Add(AssignBit("UGM_OPT_DURESS", reader, "UGO_DURESS"));
			properties.Add(AssignBit("UGM_OPT_ENGRESET", reader, "UGO_ENGRESET"));
			properties.Add(AssignBit("UGM_OPT_FSET", reader, "UGO_FSET"));
			properties.Add(AssignBit("UGM_OPT_FULLSET", reader, "UGO_FULLSET"));
			properties.Add(AssignBit("UGM_OPT_INHIBIT", reader, "UGO_INHIBIT"));
			properties.Add(AssignBit("UGM_OPT_ISOLATE", reader, "UGO_ISOLATE"));
			properties.Add(AssignBit("UGM_OPT_MENUACC", reader, "UGO_MENU_ACCESS"));
			properties.Add(AssignBit("UGM_OPT_INSTACC", reader, "UGOM_OPT_INSTACC"));
			properties.Add(AssignBit("UGM_OPT_PARTSET", reader, "UGO_PARTSET"));
			properties.Add(AssignBit("UGM_OPT_TESTREP", reader, "UGO_TESTREP"));
			properties.Add(AssignBit("UGM_OPT_TIMEDATE", reader, "UGO_TIMEDATE"));
			properties.Add(AssignBit("UGM_OPT_UNSET", reader, "UGO_UNSET"));
			properties.Add(AssignBit("UGM_OPT_WALK", reader, "UGO_WALK"));
			properties.Add(AssignInt("ugUserGroupType", reader, "UGA_TYPE"));

			properties.Add(AssignBit("UserGroupArea1", reader, "AREA1"));
			properties.Add(AssignBit("UserGroupArea2", reader, "AREA2"));
			properties.Add(AssignBit("UserGroupArea3", reader, "AREA3"));
			properties.Add(AssignBit("UserGroupArea4", reader, "AREA4"));
			properties.Add(AssignBit("UserGroupArea5", reader, "AREA5"));
			properties.Add(AssignBit("UserGroupArea6", reader, "AREA6"));
			properties.Add(AssignBit("UserGroupArea7", reader, "AREA7"));
			properties.Add(AssignBit("UserGroupArea8", reader, "AREA8"));

			if (protocol >= 4)
				properties.Add(AssignBit("UGM_OPT_VSTOP", reader, "UGM_OPT_VSTOP"));

			if (protocol >= 6)
				properties.Add(AssignBit("UGM_OPT_LOGSACC", reader, "UGO_OPT_LOGS_ACCESS"));

			if (protocol >= 11)
			{
				properties.Add(AssignBit("UGM_OPT_SMSREP", reader, "UGM_OPT_SMSREP"));
				properties.Add(AssignBit("UGM_OPT_SMSCTRL", reader, "UGM_OPT_SMSCTRL"));
			}
			if (protocol >= 15)
			{
				properties.Add(AssignIntBit("UGM_OPT_NOPCLREP", reader, "UGM_OPT_OPCLREP"));
				properties.Add(AssignInt("UGM_OPT_SCHDLMODE", reader, "UGN_SCHEDULEACCESS"));
			}
			// Door access is sent only for protocols 15 through 20 inclusive.
			if (protocol >= 15 && protocol <= 20)
			{
				properties.Add(AssignIntBit("UGM_OPT_DOORACCESS", reader, "UGN_DOORACCESS"));
			}
			if (protocol >= 18)
			{
				properties.Add(AssignBit("UGM_OPT_FOBS", reader, "UGP_FOB"));
			}
			if (protocol >= 19)
				properties.Add(AssignBit("UGM_OPT_PARTSET2", reader, "UGO_PARTSET2"));

			if (protocol >= 21)
			{
				properties.Add(AssignBit("UserGroupRas1", reader, "RAS1"));
				properties.Add(AssignBit("UserGroupRas2", reader, "RAS2"));
				properties.Add(AssignBit("UserGroupRas3", reader, "RAS3"));
				properties.Add(AssignBit("UserGroupRas4", reader, "RAS4"));
				properties.Add(AssignBit("UserGroupRas5", reader, "RAS5"));
				properties.Add(AssignBit("UserGroupRas6", reader, "RAS6"));
				properties.Add(AssignBit("UserGroupRas7", reader, "RAS7"));
				properties.Add(AssignBit("UserGroupRas8", reader, "RAS8"));
			}
			return properties.ToArray();
		}

		/// <summary>
		/// The groups array is captured by reference. The group setters read its contents at call
		/// time, so it must be filled for the current user before the setters run.
		/// </summary>
		static Action<IMessage>[] PrepareUserPropertySetup(int? protocol, DbDataReader reader, int[] groups)
		{
			var properties = new List<Action<IMessage>>();
			properties.Add(AssignInt("index", reader, "ID_INDEX"));
			properties.Add(AssignText("name", reader, "USER_NAME"));
			properties.Add(AssignCard("userCARD", reader, "USER_CARD"));
			properties.Add(AssignGroup("userGroup1", groups, 0));
			properties.Add(AssignGroup("userGroup2", groups, 1));
			properties.Add(AssignGroup("userGroup3", groups, 2));
			properties.Add(AssignGroup("userGroup4", groups, 3));
			properties.Add(AssignGroup("userGroup5", groups, 4));
			properties.Add(AssignGroup("userGroup6", groups, 5));
			properties.Add(AssignGroup("userGroup7", groups, 6));
			properties.Add(AssignGroup("userGroup8", groups, 7));
			properties.Add(AssignInt("userLanguage", reader, "USER_LANGUAGE"));
			properties.Add(AssignPin("userPIN", reader, "USER_PIN"));
			if (protocol >= 11)
				properties.Add(AssignText("userPhoneNum", reader, "USER_MOBILE"));

			return properties.ToArray();
		}

		static Action<IMessage> AssignText(string propertyName, DbDataReader reader, string columnName)
		{
			// The ordinal is looked up once. The closure reads the current row each time it runs
			// and sends a DBNull as an empty string.
			var columnIndex = reader.GetOrdinal(columnName);
			return message =>
				message.SetProperty(propertyName, 0,
					reader.IsDBNull(columnIndex) ? string.Empty : reader.GetString(columnIndex));
		}

		static Action<IMessage> AssignInt(string propertyName, DbDataReader reader, string columnName)
		{
			var columnIndex = reader.GetOrdinal(columnName);
			// The column value goes to the message as an int, with no DBNull mapping, unlike
			// AssignText.
			return message =>
				message.SetProperty(propertyName, 0,
					reader.GetInt32(columnIndex));
		}

		static Action<IMessage> AssignBit(string propertyName, DbDataReader reader, string columnName)
		{
			var columnIndex = reader.GetOrdinal(columnName);
			return message =>
				message.SetProperty(propertyName, 0,
					reader.GetBoolean(columnIndex));
		}

		static Action<IMessage> AssignIntBit(string propertyName, DbDataReader reader, string columnName)
		{
			var columnIndex = reader.GetOrdinal(columnName);
			// Any nonzero value, such as 2, is sent as true; 0 is sent as false.
			return message =>
				message.SetProperty(propertyName, 0,
					reader.GetInt32(columnIndex) != 0);
		}

		static Action<IMessage> AssignGroup(string propertyName, int[] groups, int groupIndex)
		{
			// The array element is read when the setter runs, not when it is built.
			return message =>
				message.SetProperty(propertyName, 0, groups[groupIndex]);
		}

		static Action<IMessage> AssignPin(string propertyName, DbDataReader reader, string columnName)
		{
			var columnIndex = reader.GetOrdinal(columnName);
			return message =>
			{
				// A fixed 16-byte buffer: a longer value has only its first 16 bytes copied, and a
				// shorter one leaves zero bytes that TrimEnd removes after decryption.
				var blob = new byte[16];
				// A user without a PIN (user 1 of a template, or a zero-length one as a users upload
				// stores when the panel sent none) gets an empty one, as AssignText gives.
				if (reader.IsDBNull(columnIndex) || reader.GetBytes(columnIndex, 0, null, 0, 0) == 0)
				{
					message.SetProperty(propertyName, 0, string.Empty);
					return;
				}
				reader.GetBytes(columnIndex, 0, blob, 0, blob.Length);
				message.SetProperty(propertyName, 0, EncryptDecrypt.DecryptData(blob).TrimEnd('\0'));
			};
		}

		static Action<IMessage> AssignCard(string propertyName, DbDataReader reader, string columnName)
		{
			var columnIndex = reader.GetOrdinal(columnName);
			// Card text is dotted decimal, and each part is parsed as one byte into a 15-byte
			// array; parts beyond 15 are ignored and unused bytes stay 0. For example, "12.34.5"
			// gives 12, 34, 5 followed by twelve zeros. A part that is not a number from 0 to 255
			// makes byte.Parse throw. Null or empty text gives all zeros.
			return message =>
			{
				var result = new byte[15];
				if (!reader.IsDBNull(columnIndex))
				{
					var text = reader.GetString(columnIndex);
					if (text != null && text.Length > 0)
					{
						var parts = text.Split('.');
						for (var i = 0; i < parts.Length && i < result.Length; i++)
						{
							result[i] = byte.Parse(parts[i], CultureInfo.InvariantCulture);
						}
					}
				}
				message.SetProperty(propertyName, 0, result);
			};
		}

		static void ReadUserGroups(IList<IMessage> messages, DbCommand command, PanelConnection panel)
		{
			command.CommandText = SqlSelectUserGroups;
			command.Parameters.Clear();
			var param = command.CreateParameter();
			param.ParameterName = "@ID_PANEL";
			param.DbType = System.Data.DbType.Int32;
			param.Value = panel.PanelId;
			command.Parameters.Add(param);
			// The setters are built before the first Read because they need only column ordinals,
			// which come from the reader's schema.
			command.Prepare();

			var protocol = panel.Info.PanelVersion.Protocol;
			using (var reader = command.ExecuteReader())
			{
				var properties = PrepareUserGroupPropertySetup(protocol, reader);
				while (reader.Read())
				{
					var message = panel.CreateMessage("add.UserGroups");
					foreach (var property in properties)
					{
						property(message);
					}
					messages.Add(message);
				}
			}
		}

		static void ReadUsers(IList<IMessage> messages, DbCommand command, PanelConnection panel)
		{
			command.CommandText = SqlSelectUsers;
			command.Parameters.Clear();
			var param = command.CreateParameter();
			param.ParameterName = "@ID_PANEL";
			param.DbType = System.Data.DbType.Int32;
			param.Value = panel.PanelId;
			command.Parameters.Add(param);
			command.Prepare();

			var protocol = panel.Info.PanelVersion.Protocol;
			using (var reader = command.ExecuteReader())
			using (var groupCommand = command.Connection.CreateCommand())
			{
				// A single array is refilled for each user and shared with the group setters.
				var userGroups = new int[8];
				var indexColumn = reader.GetOrdinal("ID_INDEX");
				var properties = PrepareUserPropertySetup(protocol, reader, userGroups);

				while (reader.Read())
				{
					var message = panel.CreateMessage("add.Users");
					// The groups are refreshed before the setters run, so userGroup1 to userGroup8
					// match this row.
					PrepareUserGroups(panel, userGroups, reader.GetInt32(indexColumn), groupCommand);
					foreach (var property in properties)
					{
						property(message);
					}
					messages.Add(message);
				}
			}
		}

		/// <summary>
		/// Fills the array with the first eight group indexes read and zeros the rest. For example,
		/// a user in groups 4, 1 and 7 gets 4, 1, 7, 0, 0, 0, 0, 0. Rows beyond eight are not read.
		/// </summary>
		static void PrepareUserGroups(PanelConnection panel, int[] userGroups, int userIndex, DbCommand command)
		{
			command.CommandText = SqlSelectUserUserGroups;
			command.Parameters.Clear();
			var param = command.CreateParameter();
			param.ParameterName = "@ID_PANEL";
			param.DbType = System.Data.DbType.Int32;
			param.Value = panel.PanelId;
			command.Parameters.Add(param);
			param = command.CreateParameter();
			param.ParameterName = "@ID_INDEX";
			param.DbType = System.Data.DbType.Int32;
			param.Value = userIndex;
			command.Parameters.Add(param);
			command.Prepare();

			using (var reader = command.ExecuteReader())
			{
				var count = 0;
				while (reader.Read() && count < userGroups.Length)
				{
					userGroups[count] = reader.GetInt32(0);
					count++;
				}
				while (count < userGroups.Length)
				{
					userGroups[count] = 0;
					count++;
				}
			}
		}

		/// <summary>
		/// Sends start.Users, advances progress, then waits until the panel is no longer busy. If
		/// the thread is aborted here, it still waits before the abort continues.
		/// </summary>
		void StartUsers()
		{
			try
			{
				Panel.EndSend(Panel.BeginSend(Panel.CreateMessage("start.Users"), null), "return.void");
				MoveProgress(1);
				Panel.WaitWhileBusy();
			}
			catch (ThreadAbortException)
			{
				Panel.WaitWhileBusy();
			}
		}

		/// <summary>
		/// Fault replies to stop.Users are ignored, while any other exception propagates.
		/// </summary>
		void StopUsers()
		{
			try
			{
				Panel.EndSend(Panel.BeginSend(Panel.CreateMessage("stop.Users"), null), "return.void");
			}
			catch (AtsFaultException)
			{
				// Ignore stop failures
			}
		}
	}
}
