/*
 * Base for one request and reply exchange with a Chiron dialer through an ATS DGP device, moving
 * settings between the CHIRON table and protocol messages. Begin lets the subclass fill the
 * request in Prepare and sends it with End as the callback. End treats a record-ack reply as a
 * command status and resends after a delay while the device is busy; it passes any other reply to
 * Process. Failures are reported through the transfer's Warning and end with the termination
 * callback, and success ends with continuation.
 */
using System;
using System.Data;
using System.Net;
using System.Threading;
using Ace;
using Ace.Ats;

// ReSharper disable InconsistentNaming

namespace DL500.Panel.Connection.Dialer.Chiron
{
	/// <summary>
	/// Represents a dialer operation for DIALER STATION objects for 422 series control panels.
	/// </summary>
	/// <remarks>The asynchronous model is a fundamental part of non-blocking communication model,
	/// in which I/O operations are performed in a background thread. The request itself is created
	/// from the message identifier passed as a constructor parameter and prepared before sending.</remarks>
	internal abstract class ChironAsyncTransfer {
		protected internal ChironAsyncTransfer(IDialerTransfer transfer, AtsDgpDevice dgp, string request, Action termination, Action continuation) {
			this.dialerTransfer = transfer;
			this.dgp = dgp;
			this.termination = termination;
			this.continuation = continuation;

			this.request = Protocols.GetAts4000Factory().CreateMessage(request);
			// The dialer's row id is looked up once, from the panel id and dialer index, and every
			// Prepare and Process query filters on it.
			using (var select = new SelectDialerId(transfer.DatabaseConnection, transfer.Panel.PanelId, transfer.DialerIndex)) {
				var result = select.ExecuteScalar();
				// A null scalar converts to 0, while DBNull throws InvalidCastException out of the
				// constructor.
				dialerIdentifier = Convert.ToInt32(result);
			}
		}

		internal void Begin() {
			try {
				// If Prepare throws, for example when the CHIRON row is missing, nothing is sent
				// and the catch reports the error and terminates.
				Prepare(request);
				// Each Begin starts with a fresh busy-retry budget.
				retryCounter = 0;
				dialerTransfer.Panel.BeginSend(dgp, request, End, null);
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
				termination();
			}
		}

		protected internal int DialerIdentifier { get { return dialerIdentifier; } }
		protected internal abstract void Prepare(IMessage request);
		protected internal abstract void Process(IMessage response);

		protected internal IDbCommand CreateCommand() {
			return dialerTransfer.DatabaseConnection.CreateCommand();
		}

		protected internal IDbDataParameter CreateIntParameter(IDbCommand command, string name) {
			var parameter = command.CreateParameter();
			parameter.DbType = DbType.Int32;
			parameter.ParameterName = name;
			command.Parameters.Add(parameter);
			return parameter;
		}

		protected internal IDbDataParameter CreateTextParameter(IDbCommand command, string name, int precision) {
			var parameter = command.CreateParameter();
			parameter.DbType = DbType.String;
			parameter.ParameterName = name;
			parameter.Size = precision;
			command.Parameters.Add(parameter);
			return parameter;
		}

		/// <summary>
		/// A read failure is logged and becomes DBNull, so the parameter stores NULL; T only picks
		/// the type asked of the message.
		/// </summary>
		protected internal object GetProperty<T>(IMessage response, string propertyName, int index) {
			try {
				return response.GetProperty(propertyName, index, typeof(T));
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
				return DBNull.Value;
			}
		}

		/// <summary>
		/// A NULL column sets the property to null. Any failure, such as an unknown column or a
		/// non-integer value, is only logged and leaves the property unset, so Prepare goes on with
		/// the remaining columns. The string, IP and binary copies below follow the same pattern.
		/// </summary>
		protected internal void SetIntegerPropertyFromQuery(IDataReader reader, string sourceName, IMessage request, string propertyName, int index) {
			try {
				var ordinal = reader.GetOrdinal(sourceName);
				if (reader.IsDBNull(ordinal))
					request.SetProperty(propertyName, index, null);
				else {
					var value = reader.GetInt32(ordinal);
					request.SetProperty(propertyName, index, value);
				}
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
			}
		}

		protected internal void SetStringPropertyFromQuery(IDataReader reader, string sourceName, IMessage request, string propertyName, int index) {
			try {
				var ordinal = reader.GetOrdinal(sourceName);
				if (reader.IsDBNull(ordinal))
					request.SetProperty(propertyName, index, null);
				else {
					var value = reader.GetString(ordinal);
					request.SetProperty(propertyName, index, value);
				}
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
			}
		}

		protected internal object GetIPProperty(IMessage response, string propertyName, int index) {
			try {
				// A missing address becomes IPAddress.Any before conversion, so it is stored as
				// that converted value rather than NULL.
				var v = ((IPAddress)response.GetProperty(propertyName, index, typeof(IPAddress))) ?? IPAddress.Any;
				return Utilities.IPAddressToInt(v);
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
				return DBNull.Value;
			}
		}

		protected internal void SetIPPropertyFromQuery(IDataReader reader, string sourceName, IMessage request, string propertyName, int index) {
			try {
				var ordinal = reader.GetOrdinal(sourceName);
				if (reader.IsDBNull(ordinal))
					request.SetProperty(propertyName, index, null);
				else {
					var internalValue = reader.GetInt32(ordinal);
					var address = Utilities.IntToIPAddress(internalValue);
					request.SetProperty(propertyName, index, address);
				}
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
			}
		}

		protected internal object GetBinaryProperty(IMessage response, string propertyName, int index) {
			try {
				// If the read fails, GetProperty has already logged and returned DBNull. This cast
				// then throws, and the catch logs again and returns DBNull.
				var value = (byte[])GetProperty<byte[]>(response, propertyName, index);
				return Utilities.BytesToString(value);
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
				return DBNull.Value;
			}
		}

		protected internal void SetBinaryPropertyFromQuery(IDataReader reader, string sourceName, IMessage request, string propertyName, int index) {
			try {
				var ordinal = reader.GetOrdinal(sourceName);
				if (reader.IsDBNull(ordinal))
					request.SetProperty(propertyName, index, null);
				else {
					var value = reader.GetString(ordinal);
					// The column holds the key as text; StringToBytes is the counterpart of
					// BytesToString in GetBinaryProperty.
					var array = Utilities.StringToBytes(value);
					request.SetProperty(propertyName, index, array);
				}
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
			}
		}

		private void End(IAsyncResult ar) {
			try {
				var response = dgp.EndSend(ar);
				if (StringComparer.Ordinal.Equals("chiron:record-ack", response.Info.Id)) {
					// Only Performed and Busy are handled; Failed, Unknown, Invalid or an
					// undefined code throws and ends in termination.
					var result = (UnitCommandResponse)(int)response.GetProperty("response", 0, typeof(int));
					switch (result) {
					case UnitCommandResponse.Performed:
						continuation();
						break;
					case UnitCommandResponse.Busy:
						RetryCommand();
						break;
					default:
						throw new Exception(string.Format("Error response: {0}", result));
					}
				}
				else {
					// Process finishes, or throws, before continuation runs.
					Process(response);
					continuation();
				}
			}
			catch (TimeoutException exception) {
				dialerTransfer.Warning(new AtsFaultException(
					"There is no response received from the dialer in specified amout of time.",
					exception));
				termination();
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
				termination();
			}
		}

		private void RetryCommand() {
			// The counter is compared before it is incremented. Busy replies one to six each
			// schedule a resend, because 0 to 5 is not above 5. The seventh throws, and End
			// reports it and terminates.
			if (retryCounter++ > MaxBusyRetries)
				throw new Exception("The device is busy too long.");
			dialerTransfer.Warning(new Exception("Retrying the command due to BUSY status."));
			// The one-argument Timer constructor passes the timer itself as the callback state,
			// which RetryBegin casts back.
			retryTimer = new Timer(RetryBegin);
			// Fires once after 1000 ms; a period of 0 means no repeat.
			retryTimer.Change(PostponeRetryTime, 0);
		}

		private void RetryBegin(object state) {
			var timer = (Timer)state;
			// Only the timer still stored in retryTimer proceeds. The atomic exchange clears the
			// field, so any other timer returns without sending.
			if (timer != Interlocked.CompareExchange(ref retryTimer, null, timer))
				return;
			timer.Dispose();
			try {
				// The same request is resent without calling Prepare again.
				dialerTransfer.Panel.BeginSend(dgp, request, End, null);
			}
			catch (Exception exception) {
				dialerTransfer.Warning(exception);
				termination();
			}
		}

		private enum UnitCommandResponse {
			Performed = 1,
			Failed = 2,
			Busy = 3,
			Unknown = 4,
			Invalid = 5
		}

		private const int MaxBusyRetries = 5;
		private const int PostponeRetryTime = 1000;

		private readonly IDialerTransfer dialerTransfer;
		private readonly AtsDgpDevice dgp;
		private readonly Action termination;
		private readonly Action continuation;
		private readonly IMessage request;
		private readonly int dialerIdentifier;
		private Timer retryTimer;
		private int retryCounter;
	}
}
