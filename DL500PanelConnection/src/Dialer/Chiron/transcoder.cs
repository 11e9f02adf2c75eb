/*
 * Four reads of dialer settings into the CHIRON table, one per group: common, Ethernet, GPRS and
 * VDS. Each class sends a request message that carries no fields. When a reply other than
 * record-ack arrives, the base class calls Process, which writes the reply's properties over this
 * dialer's CHIRON row with one UPDATE. Values come through the base class getters, which turn a
 * property that cannot be read into DBNull. After Process returns, the base calls continuation; an
 * exception from the UPDATE ends in termination instead.
 */
using System;
using Ace.Ats;

namespace DL500.Panel.Connection.Dialer.Chiron {
	/// <summary>
	/// Represents an operation of reading the general dialer settings from the dialer to the selected
	/// DIALER STATION object.
	/// </summary>
	internal class ChironUploadCommon: ChironAsyncTransfer {
		/// <summary>
		/// Sends a chiron-common:request and expects the settings back as the reply handled by
		/// Process.
		/// </summary>
		internal ChironUploadCommon(IDialerTransfer transfer, AtsDgpDevice dgp, Action termination, Action continuation) :
			base(transfer, dgp, "chiron-common:request", termination, continuation) { }

		/// <summary>
		/// Request messages carry no data, so nothing is filled before sending.
		/// </summary>
		protected internal override void Prepare(Ace.IMessage request) { }

		protected internal override void Process(Ace.IMessage response) {
			using (var command = CreateCommand()) {
				// The UPDATE only changes an existing row of this dialer; it never inserts one.
				command.CommandText = @"
UPDATE [CHIRON] 
SET [REP_MODE]=@MODE, [IRIS_IP]=@IP, 
[OH_PROT]=@PROT, [OH_RECNO]=@REC, [OH_LINENO]=@LINE, [OH_ALARM_PROT]=@ALARM 
WHERE [ID_CP_COMMPATH]=@DIALER";

				CreateIntParameter(command, "@DIALER").Value = DialerIdentifier;
				CreateIntParameter(command, "@MODE").Value = GetProperty<int>(response, "reporting-mode", 0);
				// A missing address is stored as the converted IPAddress.Any, not NULL; only a
				// failed read gives NULL.
				CreateIntParameter(command, "@IP").Value = GetIPProperty(response, "iris-acr-address", 0);
				CreateIntParameter(command, "@REC").Value = GetProperty<int>(response, "oh-receiver-no", 0);
				CreateIntParameter(command, "@LINE").Value = GetProperty<int>(response, "oh-line-no", 0);
				CreateIntParameter(command, "@PROT").Value = GetProperty<int>(response, "oh-protocol", 0);
				CreateIntParameter(command, "@ALARM").Value = GetProperty<int>(response, "oh-alarm-protocol", 0);
				// The affected-row count is not checked, so a missing row raises no error and
				// continuation still runs.
				command.ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// Represents an operation of reading the Ethernet-related dialer settings from the dialer to the selected
	/// DIALER STATION object.
	/// </summary>
	internal class ChironUploadEthernet: ChironAsyncTransfer {
		/// <summary>
		/// Requests the Ethernet settings; the reply is written by Process below.
		/// </summary>
		internal ChironUploadEthernet(IDialerTransfer transfer, AtsDgpDevice dgp, Action termination, Action continuation) :
			base(transfer, dgp, "chiron-ethernet:request", termination, continuation) { }

		protected internal override void Prepare(Ace.IMessage request) { }

		protected internal override void Process(Ace.IMessage response) {
			using (var command = CreateCommand()) {
				command.CommandText = @"
UPDATE [CHIRON] 
SET [IP_MODE]=@MODE, [IP_ADDRESS]=@ADDRESS, [IP_SUBNETMASK]=@MASK, [IP_GATEWAY]=@GATEWAY, 
[OH_HBAC_VALUE]=@HBVAL, [OH_HBAC_UNIT]=@HBUNIT, [OH_RECA_IP]=@RECA, [OH_RECA_PORT]=@PORTA, 
[OH_RECC_IP]=@RECC, [OH_RECC_PORT]=@PORTC, [IP_LF]=@LF 
WHERE [ID_CP_COMMPATH]=@DIALER";

				CreateIntParameter(command, "@DIALER").Value = DialerIdentifier;
				// Ethernet replies fill receivers A and C; B and D come with the GPRS reply.
				CreateIntParameter(command, "@MODE").Value = GetProperty<int>(response, "mode", 0);
				CreateIntParameter(command, "@ADDRESS").Value = GetIPProperty(response, "address", 0);
				CreateIntParameter(command, "@MASK").Value = GetIPProperty(response, "subnet-mask", 0);
				CreateIntParameter(command, "@GATEWAY").Value = GetIPProperty(response, "gateway", 0);
				CreateIntParameter(command, "@HBUNIT").Value = GetProperty<int>(response, "hb-unit", 0);
				CreateIntParameter(command, "@HBVAL").Value = GetProperty<int>(response, "hb-value", 0);
				CreateIntParameter(command, "@RECA").Value = GetIPProperty(response, "address-A", 0);
				CreateIntParameter(command, "@PORTA").Value = GetProperty<int>(response, "port-A", 0);
				CreateIntParameter(command, "@RECC").Value = GetIPProperty(response, "address-C", 0);
				CreateIntParameter(command, "@PORTC").Value = GetProperty<int>(response, "port-C", 0);
				// lf-reporting lands in IP_LF; the download side sends a NULL IP_LF as 0.
				CreateIntParameter(command, "@LF").Value = GetProperty<int>(response, "lf-reporting", 0);
				command.ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// Represents an operation of reading the GPRS-related dialer settings from the dialer to the selected
	/// DIALER STATION object.
	/// </summary>
	internal class ChironUploadGprs: ChironAsyncTransfer {
		/// <summary>
		/// Requests the GPRS settings; the reply is written by Process below.
		/// </summary>
		internal ChironUploadGprs(IDialerTransfer transfer, AtsDgpDevice dgp, Action termination, Action continuation) :
			base(transfer, dgp, "chiron-gprs:request", termination, continuation) { }

		protected internal override void Prepare(Ace.IMessage request) { }

		protected internal override void Process(Ace.IMessage response) {
			using (var command = CreateCommand()) {
				command.CommandText = @"
UPDATE [CHIRON] 
SET [GPRS_AP]=@AP, [GPRS_UN]=@UN, [GPRS_UP]=@UP, [GPRS_SIMPIN]=@SIMPIN, 
[OH_HBBD_VALUE]=@HBVAL, [OH_HBBD_UNIT]=@HBUNIT, [OH_RECB_IP]=@RECB, [OH_RECB_PORT]=@PORTB,
[OH_RECD_IP]=@RECD, [OH_RECD_PORT]=@PORTD, [ROAMING_SIM]=@ROAM, [GPRS_LF]=@LF
WHERE [ID_CP_COMMPATH]=@DIALER";

				// The dialer id from the base constructor selects the row to overwrite.
				CreateIntParameter(command, "@DIALER").Value = DialerIdentifier;
				// Strings go through text parameters sized 32, or 4 for the SIM PIN, and an
				// unreadable value becomes DBNull.
				CreateTextParameter(command, "@AP", 32).Value = GetProperty<string>(response, "access-point", 0);
				CreateTextParameter(command, "@UN", 32).Value = GetProperty<string>(response, "user-name", 0);
				CreateTextParameter(command, "@UP", 32).Value = GetProperty<string>(response, "password", 0);
				CreateTextParameter(command, "@SIMPIN", 4).Value = GetProperty<string>(response, "sim-pin", 0);
				CreateIntParameter(command, "@HBVAL").Value = GetProperty<int>(response, "hb-value", 0);
				CreateIntParameter(command, "@HBUNIT").Value = GetProperty<int>(response, "hb-unit", 0);
				CreateIntParameter(command, "@RECB").Value = GetIPProperty(response, "address-B", 0);
				CreateIntParameter(command, "@PORTB").Value = GetProperty<int>(response, "port-B", 0);
				CreateIntParameter(command, "@RECD").Value = GetIPProperty(response, "address-D", 0);
				CreateIntParameter(command, "@PORTD").Value = GetProperty<int>(response, "port-D", 0);
				CreateIntParameter(command, "@ROAM").Value = GetProperty<int>(response, "roaming-sim", 0);
				// GPRS_LF gets the reply's lf-reporting, read from index 0 like every other GPRS
				// field.
				CreateIntParameter(command, "@LF").Value = GetProperty<int>(response, "lf-reporting", 0);
				command.ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// Represents an operation of reading the VDS-related dialer settings from the dialer to the selected
	/// DIALER STATION object.
	/// </summary>
	internal class ChironUploadVds: ChironAsyncTransfer {
		/// <summary>
		/// Requests the VDS settings; the reply is written by Process below.
		/// </summary>
		internal ChironUploadVds(IDialerTransfer transfer, AtsDgpDevice dgp, Action termination, Action continuation) :
			base(transfer, dgp, "chiron-vds:request", termination, continuation) { }

		protected internal override void Prepare(Ace.IMessage request) { }

		protected internal override void Process(Ace.IMessage response) {
			using (var command = CreateCommand()) {
				command.CommandText = @"
UPDATE [CHIRON] 
SET [VDS_A_IP]=@IPA, [VDS_A_PORT]=@PORTA, [VDS_A_TYPE]=@TYPEA,
[VDS_A_KEYNUM]=@KNA, [VDS_A_KEY]=@KEYA, [VDS_A_BTT]=@BTTA,
[VDS_B_IP]=@IPB, [VDS_B_PORT]=@PORTB, [VDS_B_TYPE]=@TYPEB,
[VDS_B_KEYNUM]=@KNB, [VDS_B_KEY]=@KEYB, [VDS_B_BTT]=@BTTB
WHERE [ID_CP_COMMPATH]=@DIALER";

				CreateIntParameter(command, "@DIALER").Value = DialerIdentifier;
				// Index 1 maps to the VDS_A columns and index 2 to VDS_B, the same indexes
				// ChironDownloadVds writes.
				CreateIntParameter(command, "@IPA").Value = GetIPProperty(response, "address", 1);
				CreateIntParameter(command, "@PORTA").Value = GetProperty<int>(response, "port", 1);
				CreateIntParameter(command, "@TYPEA").Value = GetProperty<int>(response, "type", 1);
				CreateIntParameter(command, "@KNA").Value = GetProperty<int>(response, "key-number", 1);
				// The key bytes are turned into text with BytesToString for a text parameter sized
				// 32; an unreadable key stores NULL.
				CreateTextParameter(command, "@KEYA", 32).Value = GetBinaryProperty(response, "key", 1);
				CreateIntParameter(command, "@BTTA").Value = GetProperty<int>(response, "btt", 1);
				CreateIntParameter(command, "@IPB").Value = GetIPProperty(response, "address", 2);
				CreateIntParameter(command, "@PORTB").Value = GetProperty<int>(response, "port", 2);
				CreateIntParameter(command, "@TYPEB").Value = GetProperty<int>(response, "type", 2);
				CreateIntParameter(command, "@KNB").Value = GetProperty<int>(response, "key-number", 2);
				CreateTextParameter(command, "@KEYB", 32).Value = GetBinaryProperty(response, "key", 2);
				CreateIntParameter(command, "@BTTB").Value = GetProperty<int>(response, "btt", 2);
				command.ExecuteNonQuery();
			}
		}
	}
}
