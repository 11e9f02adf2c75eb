/*
 * Four writes of dialer settings from the CHIRON table to the dialer, one per group: common,
 * Ethernet, GPRS and VDS. Each class names a record message. Its Prepare, run by the base Begin,
 * reads this dialer's CHIRON row and copies the columns into message properties through the base
 * helpers before the message is sent. Success depends on a record-ack reply handled by the base
 * class, so Process here only throws.
 */
using System;
using Ace.Ats;

// ReSharper disable InconsistentNaming

namespace DL500.Panel.Connection.Dialer.Chiron
{
	/// <summary>
	/// Represents an operation of sending general dialer settings from the selected
	/// DIALER STATION object to the dialer.
	/// </summary>
	internal class ChironDownloadCommon: ChironAsyncTransfer {
		/// <summary>
		/// Sends a chiron-common:record message; the two callbacks go to the base for failure and
		/// success.
		/// </summary>
		internal ChironDownloadCommon(IDialerTransfer transfer, AtsDgpDevice dgp, Action termination, Action continuation) :
			base(transfer, dgp, "chiron-common:record", termination, continuation) { }

		protected internal override void Prepare(Ace.IMessage request) {
			using (var command = CreateCommand()) {
				command.CommandText = @"
SELECT [REP_MODE], [IRIS_IP], [OH_PROT], [OH_RECNO], [OH_LINENO], [OH_ALARM_PROT] 
FROM [CHIRON] 
WHERE [ID_CP_COMMPATH]=@DIALER";
				// Uses the dialer id resolved in the base constructor.
				CreateIntParameter(command, "@DIALER").Value = DialerIdentifier;
				using (var reader = command.ExecuteReader()) {
					// Only the first row is read. With no row, this exception makes Begin warn and
					// terminate without sending.
					if (!reader.Read())
						throw new InvalidOperationException("Missing dialer data.");
					// Each copy logs and skips its own failure, so one bad column leaves only that
					// property unset.
					SetIntegerPropertyFromQuery(reader, "REP_MODE", request, "reporting-mode", 0);
					// IRIS_IP is held as an integer and sent as an IPAddress.
					SetIPPropertyFromQuery(reader, "IRIS_IP", request, "iris-acr-address", 0);
					SetIntegerPropertyFromQuery(reader, "OH_PROT", request, "oh-protocol", 0);
					SetIntegerPropertyFromQuery(reader, "OH_RECNO", request, "oh-receiver-no", 0);
					SetIntegerPropertyFromQuery(reader, "OH_LINENO", request, "oh-line-no", 0);
					SetIntegerPropertyFromQuery(reader, "OH_ALARM_PROT", request, "oh-alarm-protocol", 0);
				}
			}
		}

		/// <summary>
		/// Only a record-ack reply, handled in the base, lets this operation succeed. Any other
		/// reply throws here, and End calls termination instead of continuation.
		/// </summary>
		protected internal override void Process(Ace.IMessage response) {
			throw new InvalidOperationException("Unexpected response.");
		}
	}

	/// <summary>
	/// Represents an operation of sending the Ethernet-related dialer settings from the selected
	/// DIALER STATION object to the dialer.
	/// </summary>
	internal class ChironDownloadEthernet: ChironAsyncTransfer {
		/// <summary>
		/// Sends a chiron-ethernet:record message filled from the same CHIRON row.
		/// </summary>
		internal ChironDownloadEthernet(IDialerTransfer transfer, AtsDgpDevice dgp, Action termination, Action continuation) :
			base(transfer, dgp, "chiron-ethernet:record", termination, continuation) { }

		protected internal override void Prepare(Ace.IMessage request) {
			using (var command = CreateCommand()) {
				command.CommandText = @"
SELECT [IP_MODE], [IP_ADDRESS], [IP_SUBNETMASK], [IP_GATEWAY], 
[OH_HBAC_VALUE], [OH_HBAC_UNIT], [OH_RECA_IP], [OH_RECA_PORT], 
[OH_RECC_IP], [OH_RECC_PORT], COALESCE([IP_LF],0) AS IP_LF 
FROM [CHIRON] 
WHERE [ID_CP_COMMPATH]=@DIALER";
				CreateIntParameter(command, "@DIALER").Value = DialerIdentifier;
				using (var reader = command.ExecuteReader()) {
					if (!reader.Read())
						throw new InvalidOperationException("Missing dialer data.");
					SetIntegerPropertyFromQuery(reader, "IP_MODE", request, "mode", 0);
					SetIPPropertyFromQuery(reader, "IP_ADDRESS", request, "address", 0);
					SetIPPropertyFromQuery(reader, "IP_SUBNETMASK", request, "subnet-mask", 0);
					SetIPPropertyFromQuery(reader, "IP_GATEWAY", request, "gateway", 0);
					SetIntegerPropertyFromQuery(reader, "OH_HBAC_VALUE", request, "hb-value", 0);
					SetIntegerPropertyFromQuery(reader, "OH_HBAC_UNIT", request, "hb-unit", 0);
					// Receivers A and C travel in the Ethernet record; B and D go in the GPRS
					// record.
					SetIPPropertyFromQuery(reader, "OH_RECA_IP", request, "address-A", 0);
					SetIntegerPropertyFromQuery(reader, "OH_RECA_PORT", request, "port-A", 0);
					SetIPPropertyFromQuery(reader, "OH_RECC_IP", request, "address-C", 0);
					SetIntegerPropertyFromQuery(reader, "OH_RECC_PORT", request, "port-C", 0);
					SetIntegerPropertyFromQuery(reader, "IP_LF", request, "lf-reporting", 0);
				}
			}
		}

		protected internal override void Process(Ace.IMessage response) {
			throw new InvalidOperationException("Unexpected response.");
		}
	}

	/// <summary>
	/// Represents an operation of sending the GPRS-related dialer settings from the selected
	/// DIALER STATION object to the dialer.
	/// </summary>
	internal class ChironDownloadGprs: ChironAsyncTransfer {
		/// <summary>
		/// Sends a chiron-gprs:record message filled from the same CHIRON row.
		/// </summary>
		internal ChironDownloadGprs(IDialerTransfer transfer, AtsDgpDevice dgp, Action termination, Action continuation) :
			base(transfer, dgp, "chiron-gprs:record", termination, continuation) { }

		protected internal override void Prepare(Ace.IMessage request) {
			using (var command = CreateCommand()) {
				command.CommandText = @"
SELECT [GPRS_AP], [GPRS_UN], [GPRS_UP], [GPRS_SIMPIN], 
[OH_HBBD_VALUE], [OH_HBBD_UNIT], 
[OH_RECB_IP], [OH_RECB_PORT], [OH_RECD_IP], [OH_RECD_PORT], [ROAMING_SIM], COALESCE([GPRS_LF],0) AS GPRS_LF FROM [CHIRON] 
WHERE [ID_CP_COMMPATH]=@DIALER";
				CreateIntParameter(command, "@DIALER").Value = DialerIdentifier;
				using (var reader = command.ExecuteReader()) {
					if (!reader.Read())
						throw new InvalidOperationException("Missing dialer data.");
					// Text columns are copied unchanged into the string properties.
					SetStringPropertyFromQuery(reader, "GPRS_AP", request, "access-point", 0);
					SetStringPropertyFromQuery(reader, "GPRS_UN", request, "user-name", 0);
					SetStringPropertyFromQuery(reader, "GPRS_UP", request, "password", 0);
					SetStringPropertyFromQuery(reader, "GPRS_SIMPIN", request, "sim-pin", 0);
					SetIntegerPropertyFromQuery(reader, "OH_HBBD_VALUE", request, "hb-value", 0);
					SetIntegerPropertyFromQuery(reader, "OH_HBBD_UNIT", request, "hb-unit", 0);
					SetIPPropertyFromQuery(reader, "OH_RECB_IP", request, "address-B", 0);
					SetIntegerPropertyFromQuery(reader, "OH_RECB_PORT", request, "port-B", 0);
					SetIPPropertyFromQuery(reader, "OH_RECD_IP", request, "address-D", 0);
					SetIntegerPropertyFromQuery(reader, "OH_RECD_PORT", request, "port-D", 0);
					SetIntegerPropertyFromQuery(reader, "ROAMING_SIM", request, "roaming-sim", 0);
					SetIntegerPropertyFromQuery(reader, "GPRS_LF", request, "lf-reporting", 0);
				}
			}
		}

		protected internal override void Process(Ace.IMessage response) {
			throw new InvalidOperationException("Unexpected response.");
		}
	}

	/// <summary>
	/// Represents an operation of sending the VDS-related dialer settings from the selected
	/// DIALER STATION object to the dialer.
	/// </summary>
	internal class ChironDownloadVds: ChironAsyncTransfer {
		/// <summary>
		/// Sends a chiron-vds:record message filled from the same CHIRON row.
		/// </summary>
		internal ChironDownloadVds(IDialerTransfer transfer, AtsDgpDevice dgp, Action termination, Action continuation) :
			base(transfer, dgp, "chiron-vds:record", termination, continuation) { }

		protected internal override void Prepare(Ace.IMessage request) {
			// The message is sized to two entries first. The VDS_A columns fill index 1 and VDS_B
			// index 2, while the other records use only index 0.
			request.Count = 2;
			using (var command = CreateCommand()) {
				command.CommandText = @"
SELECT [VDS_A_IP], [VDS_A_PORT], [VDS_A_TYPE], 
[VDS_A_KEYNUM], [VDS_A_KEY], [VDS_A_BTT], 
[VDS_B_IP], [VDS_B_PORT], [VDS_B_TYPE], 
[VDS_B_KEYNUM], [VDS_B_KEY], [VDS_B_BTT] 
FROM [CHIRON] 
WHERE [ID_CP_COMMPATH]=@DIALER";
				// Both VDS receivers are read from the one CHIRON row of this dialer.
				CreateIntParameter(command, "@DIALER").Value = DialerIdentifier;
				using (var reader = command.ExecuteReader()) {
					if (!reader.Read())
						throw new InvalidOperationException("Missing dialer data.");
					SetIPPropertyFromQuery(reader, "VDS_A_IP", request, "address", 1);
					SetIntegerPropertyFromQuery(reader, "VDS_A_PORT", request, "port", 1);
					SetIntegerPropertyFromQuery(reader, "VDS_A_TYPE", request, "type", 1);
					SetIntegerPropertyFromQuery(reader, "VDS_A_KEYNUM", request, "key-number", 1);
					// The key column holds text, which SetBinaryPropertyFromQuery turns into
					// bytes; a failed conversion is logged and leaves key unset.
					SetBinaryPropertyFromQuery(reader, "VDS_A_KEY", request, "key", 1);
					SetIntegerPropertyFromQuery(reader, "VDS_A_BTT", request, "btt", 1);
					SetIPPropertyFromQuery(reader, "VDS_B_IP", request, "address", 2);
					SetIntegerPropertyFromQuery(reader, "VDS_B_PORT", request, "port", 2);
					SetIntegerPropertyFromQuery(reader, "VDS_B_TYPE", request, "type", 2);
					SetIntegerPropertyFromQuery(reader, "VDS_B_KEYNUM", request, "key-number", 2);
					SetBinaryPropertyFromQuery(reader, "VDS_B_KEY", request, "key", 2);
					SetIntegerPropertyFromQuery(reader, "VDS_B_BTT", request, "btt", 2);
				}
			}
		}

		/// <summary>
		/// As in the other writes, any reply other than record-ack ends in termination.
		/// </summary>
		protected internal override void Process(Ace.IMessage response) {
			throw new InvalidOperationException("Unexpected response.");
		}
	}
}
