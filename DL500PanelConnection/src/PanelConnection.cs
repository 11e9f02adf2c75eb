/*
 * Manages one link to an alarm panel: connecting, reading its device description, exchanging a
 * session encryption key, logging a user in and out, and sending request/response messages with
 * the stored timeout and retry count. Connect and Disconnect take the ActivationGuard so that only
 * one of them runs at a time; a process that loses the race throws instead of waiting. Connect
 * fills info, timezone and the shared messageFactory settings, and Login, Logout and every send
 * depend on them. One PanelSession at a time may be attached; it receives forwarded panel events
 * and is detached when the link state changes. The static helpers read the description message and
 * pick a text encoding for the panel language.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Ace;
using Ace.Ats;
using DL500.Api;
using DL500.Config;
using DL500.Utilities;
using DL500.Utilities.Configuration;

namespace DL500.Panel.Connection {

	internal class PanelConnection : IDisposable, IConnectionStateListener, IEventListener {

		/// <summary>
		/// Fault code that WaitWhileBusy treats as "panel busy": it sleeps and polls again instead
		/// of throwing.
		/// </summary>
		private const int StatusBusy = 23;

		/// <summary>
		/// Maps fault codes to resource keys for TranslateAtsFault, which formats the key with the
		/// code. Any other nonzero code gets the generic key.
		/// </summary>
		private static readonly IDictionary<int, string> faultErrors = new Dictionary<int, string>() {
			[2] = "FAULT_NO_ACCESS",
			[3] = "FAULT_NO_OBJECT",
			[27] = "FAULT_WRONG_AREAS",
			[28] = "FAULT_BUSY_AREAS",
			[29] = "FAULT_CC_WRONG_PRIVILEGES"
		};
		
		/// <summary>
		/// Shared generator for the 16 random bytes that form the client half of each new session
		/// key.
		/// </summary>
		private static readonly RandomNumberGenerator randomGenerator = RandomNumberGenerator.Create();

		internal readonly int PanelIndex;
		private readonly PanelConnectionManager manager;
		private readonly IMessageFactory messageFactory = Protocols.GetAts5MessageFactory();
		private readonly AtsAdvancedPanel panel = new AtsAdvancedPanel();
		private readonly ActivationGuard activation = new ActivationGuard();
		/// <summary>
		/// Can be replaced later through UpdatePanelId, unlike PanelIndex.
		/// </summary>
		private int panelId;
		/// <summary>
		/// Set by Connect and again by Login. Cleared by Disconnect and DropConnection. Login and
		/// Logout read it without a null check, so they need a connection.
		/// </summary>
		private DeviceDiscoveryData info;
		private AtsTimeZoneInfo timezone;
		private IPanelInstallationConfig installationConfig;
		private PanelSession session;
		/// <summary>
		/// Retry count passed to Connect; used by most sends. Disconnect, Logout and the is.Alive
		/// probe use 0 instead.
		/// </summary>
		private int commandRetries;
		/// <summary>
		/// Milliseconds. Connect may raise it above the caller's value using the measured
		/// round-trip times.
		/// </summary>
		private int commandTimeout;
		/// <summary>
		/// Set through SetEncryptionKey. While it is null, no session key is ever negotiated and
		/// traffic is sent in clear.
		/// </summary>
		private byte[] masterEncryptionKey;
		private string userPinCode = string.Empty;
		/// <summary>
		/// Reply to get.UserInfo from Login. It backs the UserInfo* properties and is null before
		/// login and after logout or a dropped connection.
		/// </summary>
		private IMessage userInfo;

		/// <summary>
		/// Registers this object as a listener on its panel, so connection-state changes and events
		/// come back through the two interface methods below.
		/// </summary>
		internal PanelConnection(PanelConnectionManager parent, int panelIndex, int panelId) {
			this.manager = parent;
			this.PanelIndex = panelIndex;
			this.panelId = panelId;
			this.panel.EventMessageFactory = this.messageFactory;
			this.panel.AddListener(this);
		}

		/// <summary>
		/// Returns false while a connect or disconnect is in progress, even if a channel is already
		/// open.
		/// </summary>
		internal bool IsConnected {
			get {
				if (!this.activation.IsFree()) {
					return false;
				}
				return (this.panel.Channel != null);
			}
		}
		
		internal DeviceDiscoveryData Info {
			get { return this.info; }
		}

		internal AtsTimeZoneInfo TimeZone {
			get {
				return this.timezone;
			}
		}

		/// <summary>
		/// Needs a live connection because it uses the model and version from the last description.
		/// Throws NotImplementedException when that model has no definition for that version.
		/// </summary>
		internal string SynchronizationProgram {
			get {
				if (!this.IsConnected) {
					throw new InvalidOperationException("The panel must be on-line to obtain a proper synchronization program.");
				}
				var model = this.info.Model;
				var version = this.info.Version;
				var synchronizationProgram = PanelModelData.ValueOf(model).GetSynchronizationDefinition(version);
				if (synchronizationProgram == null) {
					throw new NotImplementedException();
				}
				return synchronizationProgram;
			}
		}

		internal string UserPin {
			set { this.userPinCode = value; }
		}

		internal PanelSession Session {
			get { return this.session; }
		}

		internal int PanelId {
			get { return this.panelId; }
		}

		/// <summary>
		/// These three read fields of the get.UserInfo reply and return null when no user is logged
		/// in.
		/// </summary>
		internal int? UserInfoIndex {
			get {
				return (int?)this.userInfo?.GetProperty("userID", 0, typeof(int));
			}
		}

		internal string UserInfoName {
			get {
				return (string)this.userInfo?.GetProperty("userName", 0, typeof(string));
			}
		}

		internal int? UserInfoLanguage {
			get {
				return (int?)this.userInfo?.GetProperty("userLang", 0, typeof(int));
			}
		}

		/// <summary>
		/// Only the panel is disposed. The panel's Dispose alone is called from here; no finalizer
		/// path does any work.
		/// </summary>
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		void IConnectionStateListener.ConnectionState(ISender device, bool online) {
			// Clears the session atomically, so only one thread gets the old value to stop. Only a
			// BackgroundSession is stopped; other session types are just detached.
			if (Interlocked.Exchange(ref this.session, null) is BackgroundSession s) {
				s.Stop();
			}
			this.manager.NotifyConnectionState(this.PanelIndex, online);
		}

		bool IEventListener.Received(ISender device, IMessage message) {
			// Panel events go only to the current session. With none attached, the event is
			// reported as not handled.
			var s = this.session;
			if (s == null) {
				return false;
			}
			return s.Received(message);
		}
		
		/// <summary>
		/// Reads the description through a short-lived panel that is disposed afterwards. It does
		/// not touch this connection's state or encryption key, and it passes the caller's timeout
		/// and retries unchanged.
		/// </summary>
		internal static DeviceDiscoveryData Discover(ICommunicationChannel channel, int timeout, int retries) {
			using (var panel = new AtsAdvancedPanel()) {
				panel.Open(channel, false);
				return AnalyzeDeviceDescription(GetDeviceDescription(panel, timeout, retries));
			}
		}

		internal void UpdatePanelId(int panelId) {
			this.panelId = panelId;
		}

		internal void SetEncryptionKey(byte[] key) {
			// Only the stored master key is used later, by InitiateSessionEncryptionKey and Login.
			new AtsAdvancedPanel().SetEncryptionKey(key);
			this.masterEncryptionKey = key;
		}

		/// <summary>
		/// Raises the same manager notification as a real state change, on a thread-pool thread,
		/// without touching the channel or the session.
		/// </summary>
		internal void SimulateConnectionState(bool online) {
			WaitCallback task = delegate(object state) {
				this.manager.NotifyConnectionState(this.PanelIndex, online);
			};
			ThreadPool.QueueUserWorkItem(task);
		}

		internal void SetActiveSession(PanelSession session) {
			// CompareExchange installs the session only when none is set. If another one is
			// already there, it is left in place and this call throws.
			var active = Interlocked.CompareExchange(ref this.session, session, null);
			if (active != null) {
				throw new InvalidOperationException("There is another session active in the panel.");
			}
		}

		internal void RemoveActiveSession(PanelSession session) {
			// Clears the field only if it still holds this session. A null result means nothing
			// was attached, and that is allowed. Any other session makes this call throw and stays
			// attached.
			var active = Interlocked.CompareExchange(ref this.session, null, session);
			if (!object.ReferenceEquals(active, session) && active != null) {
				throw new InvalidOperationException("There is another active session in the panel."); 
			}
		}

		/// <summary>
		/// Returns false when accept rejects the panel or when the factory rejects the model,
		/// protocol or norm. The finally block closes the channel on every exit before connected is
		/// set, including throws during the key exchange.
		/// </summary>
		internal bool Connect(ICommunicationChannel connection, int timeout, int retries, Predicate<DeviceDiscoveryData> accept) {
			var status = ActivationProcess.Unknown;
			var connected = false;
			try {
				status = this.activation.Begin(ActivationProcess.Connecting);
				// A status other than Free means another connect or disconnect holds the guard.
				// CheckActivation then throws, and the finally block leaves the guard alone.
				CheckActivation(status);
				this.panel.Open(connection, false);
				this.commandTimeout = timeout;
				this.commandRetries = retries;
				// Cleared before the first request; it is set again from the description once the
				// panel has identified itself.
				this.panel.SerialNumber = null;
				int deviceDescriptionTime = Environment.TickCount;
				// The first request gets 8000 ms on top of the caller's timeout and no retries.
				// Its measured duration later feeds the timeout estimate.
				var response = GetDeviceDescription(this.panel, timeout + 8000, 0);
				deviceDescriptionTime = Environment.TickCount - deviceDescriptionTime;
				var info = AnalyzeDeviceDescription(response);
				if (!accept(info)) {
					return false;
				}
				try {
					// The connection's own factory must know model, protocol and norm before it
					// builds any later message. A missing protocol is sent as 0.
					this.messageFactory.SetProperty("model", 0, info.Model);
					this.messageFactory.SetProperty("protocol", 0, info.PanelVersion.Protocol ?? 0);
					this.messageFactory.SetProperty("panelNorm", 0, info.Norm);
				}
				catch (Exception) {
					return false;
				}
				// The serial is parsed as hexadecimal; "1A2B" gives 6699.
				this.panel.SerialNumber = Convert.ToInt64(info.SerialNumber, 16);
				if (deviceDescriptionTime > timeout) {
					timeout = deviceDescriptionTime;
				}
				// When encryption is set up, the timed end.changeSessionKey round trip serves as
				// the short request. Otherwise an is.Alive is sent and timed instead.
				int shortRequestTime = InitiateSessionEncryptionKey(info.EncryptionMode);
				if (shortRequestTime <= 0) {
					shortRequestTime = Environment.TickCount;
					this.panel.EndSend(this.panel.BeginSend(this.messageFactory.CreateMessage("is.Alive"), timeout, 0, null, null));
					shortRequestTime = Environment.TickCount - shortRequestTime;
				}
				connected = true;
				// Example: description 900 ms and short request 100 ms give 7*800+100 = 5700 ms,
				// which replaces a smaller timeout.
				int estimatedTimeout = EstimateTimeout(deviceDescriptionTime, shortRequestTime);
				if (estimatedTimeout > timeout) {
					timeout = estimatedTimeout;
				}
				this.commandTimeout = timeout;
				// With timeout 5700, the first PingSettings argument is 5700+2850 = 8550, and the
				// second is 5700.
				this.panel.PingSettings = new PingSettings(timeout + (timeout / 2), timeout, 0);
				// The encoding is set on the connection's factory so that later text properties
				// use the panel's language.
				this.messageFactory.Encoding = CreateEncoding(info.Language);
				this.info = info;
				this.timezone = CreateTimeZoneInfo(response);
				return true;
			}
			finally {
				if (!connected) {
					this.panel.Close();
				}
				// Only the caller that took the guard from Free releases it.
				if (this.activation.IsActive(ActivationProcess.Connecting, status)) {
					this.activation.End(ActivationProcess.Connecting);
				}
			}
		}

		internal void Disconnect() {
			// An attached session must be removed first. The exception carries the panel index in
			// Data.
			if (this.session != null) {
				var exception = new InvalidOperationException("There is active session to the given panel.");
				exception.Data.Add("panel", this.PanelIndex);
				throw exception;
			}
			if (this.panel.Channel != null) {
				var status = ActivationProcess.Unknown;
				try {
					status = this.activation.Begin(ActivationProcess.Disconnecting);
					this.CheckActivation(status);
					// Pinging is disabled and the cached data is cleared before the disconnect
					// request, so nothing uses stale info while the request is in flight.
					this.panel.PingSettings = PingSettings.Disabled;
					this.info = null;
					this.timezone = null;
					this.installationConfig = null;
					// Sent with no retries; the reply is awaited but any failure is ignored.
					var response = this.panel.BeginSend(
						this.CreateMessage("device.disconnect"),
						this.commandTimeout, 0,
						null, null);
					try {
						this.panel.EndSend(response);
					}
					catch (Exception) {
						// Do nothing - the panel probably has been disconnected
					}
				} finally {
					// The channel is closed and the key cleared only by the thread that won the
					// guard. A losing caller has already thrown from CheckActivation.
					if (this.activation.IsActive(ActivationProcess.Disconnecting, status)) {
						this.panel.Close();
						// As in DropConnection: the next Connect starts in clear, not under this session's key.
						this.panel.SetEncryptionKey(null);
						this.activation.End(ActivationProcess.Disconnecting);
					}
				}
			}
		}

		internal IPanelInstallationConfig LoadInstallationConfig() {
			// Built lazily. It sends select.SYS0, so it needs a live connection. If two threads
			// race, only the first instance is cached, but each caller returns the one it built.
			var config = this.installationConfig;
			if (config == null) {
				config = new InstallationConfig(this);
				Interlocked.CompareExchange(ref this.installationConfig, config, null);
			}
			return config;
		}

		internal Ace.Ats.AtsDgpDevice CreateDgpDevice(int deviceId) {
			return new AtsDgpDevice(this.panel, deviceId);
		}

		internal AtsRasDevice CreateRasDevice(int deviceId) {
			return new AtsRasDevice(this.panel, deviceId);
		}

		internal IAsyncResult BeginSend(ISender device, IMessage message, AsyncCallback callback, object state) {
			// Sub-devices get 1000 ms more than panel commands. The caller's state is passed
			// through, so EndSend in this class, which expects an IMessage there, does not fit
			// these results.
			return device.BeginSend(message, this.commandTimeout + 1000, this.commandRetries, callback, state);
		}

		/// <summary>
		/// Sends device.getConnect with the PIN set through UserPin and the requested rights, then
		/// checks the rights the panel actually granted. Every access failure is raised as
		/// NoAccessOnConnectException with the localized errorMessage.
		/// </summary>
		internal void Login(UserAction userAction, string errorMessage) {
			var loginMessage = this.CreateMessage("device.getConnect");
			try {
				loginMessage.SetProperty("userPIN", 0, this.userPinCode);
			}
			catch (Exception e) {
				throw new NoAccessOnConnectException(
					CultureResources.GetString(errorMessage),
					e);
			}
			loginMessage.SetProperty("userAction_UPLOAD", 0, (userAction & UserAction.Upload) != 0);
			loginMessage.SetProperty("userAction_DOWNLOAD", 0, (userAction & UserAction.Download) != 0);
			loginMessage.SetProperty("userAction_LOGREAD", 0, (userAction & UserAction.LogRead) != 0);
			loginMessage.SetProperty("userAction_CTRL", 0, (userAction & UserAction.Control) != 0);
			loginMessage.SetProperty("userAction_DIAG", 0, (userAction & UserAction.Diagnostics) != 0);
			loginMessage.SetProperty("userAction_MONITOR", 0, (userAction & UserAction.Monitor) != 0);
			var protocol = (int)this.messageFactory.GetProperty("protocol", 0, typeof(int));
			if (protocol >= 8) {
				// From protocol 8, a fresh session key is negotiated before the login is sent, as
				// long as the panel encrypts and a master key is known.
				if (this.info.EncryptionMode != EncryptionMode.None && this.masterEncryptionKey != null) {
					this.ChangeSessionEncryptionKey(this.masterEncryptionKey.Length);
				}
				if (protocol >= 11) {
					// Before ATS5.L2, remote panels had no separate user right
					// for the monitoring of events. The diagnostics right was
					// required also for monitoring.
					loginMessage.SetProperty("userAction_DIAG", 0, true);
					if ((userAction & UserAction.Control) != 0) {
						// Allowing remote control includes monitoring.
						loginMessage.SetProperty("userAction_MONITOR", 0, true);
					}
				}
			}
			IAsyncResult response = null;
			try {
				response = this.panel.BeginSend(
					loginMessage,
					this.commandTimeout, this.commandRetries,
					null, null);
			}
			catch (Exception e) {
				throw new NoAccessOnConnectException(
					CultureResources.GetString(errorMessage),
					e);
			}
			try {
				this.panel.EndSend(response);
			}
			catch (AtsFaultException e) {
				if (e.Code == (int)AtsFaultCode.NoAccess) {
					throw new NoAccessOnConnectException(CultureResources.GetString(errorMessage), e);
				}
				else {
					throw;
				}
			}
			// The description is read again after login, so info and timezone reflect what the
			// logged-in user can see.
			var description = GetDeviceDescription(this.panel, this.commandTimeout, this.commandRetries);
			this.info = AnalyzeDeviceDescription(description);
			this.timezone = CreateTimeZoneInfo(description);
			// A panel whose protocol could not be parsed is treated like protocol 11 or later.
			if (this.info.PanelVersion.Protocol >= 11 || !this.info.PanelVersion.Protocol.HasValue) {
				loginMessage.SetProperty("userAction_DIAG", 0, (userAction & UserAction.Diagnostics) != 0);
				loginMessage.SetProperty("userAction_MONITOR", 0, (userAction & UserAction.Monitor) != 0);
				// Passing an empty array skips the check on the reply id.
				this.userInfo = this.EndSend(this.BeginSend(this.CreateMessage("get.UserInfo"), null), new string[0]);
				// UPLOAD is not in this list, so it is never checked against the panel's answer.
				var checkUserRights = new string[] { "DOWNLOAD", "LOGREAD", "CTRL", "DIAG", "MONITOR" };
				// Fails only for a right that was requested but not granted. Example: CTRL
				// requested and SESSM_CTRL false makes the check fail, which logs the user out and
				// throws.
				Predicate<string> statusEqualsToAction = delegate(string right){
					bool actionEnabled = (bool)loginMessage.GetProperty($"userAction_{right}", 0, typeof(bool));
					bool statusEnabled = (bool)this.userInfo.GetProperty($"SESSM_{right}", 0, typeof(bool));
					return statusEnabled || !actionEnabled;
				};
				if (!Array.TrueForAll(checkUserRights, statusEqualsToAction)) {
					this.Logout();
					throw new NoAccessOnConnectException(
						CultureResources.GetString(errorMessage),
						new System.UnauthorizedAccessException());
				}
			}
		}

		/// <summary>
		/// Sent with no retries. After the reply, the session key is dropped and a new one is
		/// negotiated from the master key, so the link stays usable for the next Login. Reads info,
		/// so it needs a connection.
		/// </summary>
		internal void Logout() {
			var logout = this.panel.BeginSend(this.CreateMessage("device.disconnect"), this.commandTimeout, 0, null, null);
			this.userInfo = null;
			try {
				// The panel responds even if you specify 'NoResponse'
				this.panel.EndSend(logout);
			} catch (AtsFaultException) {
				// Do nothing - the connection could be closed from panel side
			}
			this.panel.SetEncryptionKey(null);
			// Its returned round-trip time is not used here.
			this.InitiateSessionEncryptionKey(this.info.EncryptionMode);
		}

		/// <summary>
		/// Closes the link locally without a disconnect request and without taking the activation
		/// guard. It does nothing when no channel is open.
		/// </summary>
		internal void DropConnection() {
			if (this.panel.Channel != null) {
				this.panel.Close();
				this.panel.PingSettings = PingSettings.Disabled;
				this.info = null;
				this.timezone = null; 
				this.installationConfig = null;
				this.userInfo = null;
				this.panel.SetEncryptionKey(null);
			}
		}

		internal IAsyncResult BeginSend(IMessage message, AsyncCallback callback) {
			// The request becomes the async state, which is how EndSend recovers it for error
			// details.
			return this.panel.BeginSend(message, this.commandTimeout, this.commandRetries, callback, message);
		}

		internal IAsyncResult BeginSend(IMessage message) {
			return this.BeginSend(message, null);
		}

		/// <summary>
		/// Results must come from the BeginSend overloads that take only an IMessage, because the
		/// state is cast back to the request. An empty expectedResponses accepts any reply.
		/// Otherwise the reply id must match one entry exactly, using ordinal comparison.
		/// </summary>
		internal IMessage EndSend(IAsyncResult ar, params string[] expectedResponses) {
			var request = (IMessage)ar.AsyncState;
			try {
				var response = this.panel.EndSend(ar);
				if (expectedResponses.Length > 0) {
					var responseId = response.Info.Id;
					if (!Array.Exists(expectedResponses, id => StringComparer.Ordinal.Equals(id, responseId))) {
						// The exception Data holds the request id and text, the reply id and text,
						// and the accepted ids.
						var exception = new InvalidOperationException(CultureResources.GetString("UNEXPECTED_RESPONSE_FROM_THE_PANEL"));
						exception.Data.Add("Data", request.Info.Id);
						exception.Data.Add("Send", Utilities.ToString(request));
						exception.Data.Add("Resp", responseId);
						exception.Data.Add("Recv", Utilities.ToString(response));
						exception.Data.Add("ReqR", string.Join(", ", expectedResponses));
						throw exception;
					}
				}
				return response;
			}
			catch (AtsFaultException faultException) {
				// The request details are attached before the fault is translated into a localized
				// one.
				faultException.Data.Add("Data", request.Info.Id);
				faultException.Data.Add("Send", Utilities.ToString(request));
				throw TranslateAtsFault(faultException);
			}
		}

		[Obsolete("Workaround: returns null instead of throwing when the panel replies with the given fault code")]
		internal IMessage EndSend(IAsyncResult ar, int silentFault) {
			// Only the one fault code given is turned into a null result. Any other fault is
			// translated as in the other overload.
			var request = (IMessage)ar.AsyncState;
			try {
				return this.panel.EndSend(ar);
			}
			catch (AtsFaultException faultException) {
				if (faultException.Code == silentFault) {
					return null;
				}
				faultException.Data.Add("Data", request.Info.Id);
				faultException.Data.Add("Send", Utilities.ToString(request));
				throw TranslateAtsFault(faultException);
			}
		}

		/// <summary>
		/// Polls with is.Alive every 300 ms for as long as the panel reports busy, with no upper
		/// limit. Any other fault is translated and thrown.
		/// </summary>
		internal void WaitWhileBusy() {
			var request = this.CreateMessage("is.Alive");
			while (true) {
				var response = this.panel.BeginSend(request, this.commandTimeout, this.commandRetries, null, null);
				try {
					this.panel.EndSend(response);
				}
				catch (AtsFaultException afe) {
					// Do not throw busy exception, just wait
					if (StatusBusy != afe.Code) {
						throw TranslateAtsFault(afe);
					}
					Thread.Sleep(300);
					continue;
				}
				break;
			}
		}

		internal IMessage CreateMessage(string id) {
			return this.messageFactory.CreateMessage(id);
		}

		private static int EstimateTimeout(int deviceDescriptionTime, int shortRequestTime) {
			// Scales the extra time the description took beyond a short request by 7. A
			// description faster than the short request gives a value below the short request, or
			// even a negative one. Connect uses it only when it exceeds the current timeout.
			return 7 * (deviceDescriptionTime - shortRequestTime) + shortRequestTime;
		}

		private static AtsFaultException TranslateAtsFault(AtsFaultException exception) {
			var code = exception.Code;
			// Code 0 is passed through unchanged. Any other code gets a new exception with a
			// localized message and the same code.
			if (code == 0) {
				return exception;
			}
			string message;
			if (!faultErrors.TryGetValue(code, out message)) {
				message = "FAULT_GENERIG_ERROR_MESSAGE";
			}
			return new AtsFaultException(CultureResources.Format(message, code), code);
		}

		private static IMessage GetDeviceDescription(AtsAdvancedPanel panel, int timeout, int retries) {
			// Guards against a zero or negative timeout before anything is sent.
			if (timeout <= 0) {
				throw new ArgumentOutOfRangeException("timeout");
			}
			// Builds the request with a factory from Protocols.GetAts5MessageFactory() rather than
			// the connection's, so it works before Connect has set model and protocol.
			var messageFactory = Protocols.GetAts5MessageFactory();
			var description = panel.BeginSend(messageFactory.CreateMessage("device.getDescription"), timeout, retries, null, null);
			var result = panel.EndSend(description);
			// Any reply other than device.Description is rejected with an ArgumentException.
			if (!"device.Description".Equals(result.Info.Id)) {
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unexpected response {0}", result.Info.Id));
			}
			return result;
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
			Justification = "MessageFactory isn't created new object, it is data from deviceDescription.")]
		private static DeviceDiscoveryData AnalyzeDeviceDescription(IMessage deviceDescription) {
			var messageFactory = deviceDescription.Factory;
			var language = (int)deviceDescription.GetProperty("sysPanelLang", 0, typeof(int));
			// The encoding must be set before the string properties below are read, so names
			// decode in the panel's language.
			messageFactory.Encoding = CreateEncoding(language);
			var model = (string)deviceDescription.GetProperty("device.FWID_ProductName", 0, typeof(string));
			var versionString = (string)deviceDescription.GetProperty("device.FWID_FirmwareVersion", 0, typeof(string));
			var version = new PanelVersion(versionString);
			var serial = (string)deviceDescription.GetProperty("device.FWID_SerialNumber", 0, typeof(string));
			var name = (string)deviceDescription.GetProperty("device.name", 0, typeof(string));
			int? norm = null;
			// The lifted comparison is already false for a null protocol, so an unparsed version
			// skips both optional reads.
			if (version.Protocol >= 5 && version.Protocol != null) {
				try {
					// Raises the reply factory's protocol so the property can be read. Any failure
					// leaves norm null.
					messageFactory.SetProperty("protocol", 0, 5); // required for requesting new settings
					norm = (int)deviceDescription.GetProperty("panelNorm", 0, typeof(int));
				}
				catch (Exception) {
				}
			}
			// Below protocol 8 the mode is 0. Otherwise it stays -1 unless protocol 9 or later
			// supplies a value, so protocol 8 keeps -1.
			var encryptionMode = version.Protocol < 8 && version.Protocol != null ? 0 : -1;
			var panelMacAddress = PhysicalAddress.None;
			if (version.Protocol >= 9 && version.Protocol != null) {
				try {
					messageFactory.SetProperty("protocol", 0, 9); // required for requesting new settings
					encryptionMode = (int)deviceDescription.GetProperty("device.FWID_EncMode", 0, typeof(int));
					var macBytes = (byte[])deviceDescription.GetProperty("device.FWID_MAC", 0, typeof(byte[]));
					// An all-zero MAC is left as PhysicalAddress.None.
					if (Array.Exists(macBytes, x => x != 0)) {
						panelMacAddress = new PhysicalAddress(macBytes);
					}
				}
				catch (Exception) {
				}
			}
			return new DeviceDiscoveryData(model, version, serial, language, name, norm, encryptionMode, panelMacAddress);
		}

		private static AtsTimeZoneInfo CreateTimeZoneInfo(IMessage deviceDescription) {
			// Reads the protocol from the reply's factory, which AnalyzeDeviceDescription may have
			// raised to 5 or 9. Both callers run that method first on the same description. Below
			// 3, no time-zone data is read and null is returned.
			var protocol = (int)deviceDescription.Factory.GetProperty("protocol", 0, typeof(int));
			if (protocol < 3) {
				return null;
			}
			var utcOffset = (int)deviceDescription.GetProperty("SYSM_UTC_OFFSET", 0, typeof(int));
			var dst1Month = (int)deviceDescription.GetProperty("SYSM_DST1_MTH", 0, typeof(int));
			var dst1Options = (int)deviceDescription.GetProperty("SYSM_DST1_MODE", 0, typeof(int));
			var dst2Month = (int)deviceDescription.GetProperty("SYSM_DST2_MTH", 0, typeof(int));
			var dst2Options = (int)deviceDescription.GetProperty("SYSM_DST2_MODE", 0, typeof(int));
			return new AtsTimeZoneInfo(utcOffset, dst1Month, dst1Options, dst2Month, dst2Options);
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
			Justification = "Warning by analysis error? Encodings are read-only.")]
		private static Encoding CreateEncoding(int panelLanguage) {
			// DL-503 default Ansi (1252)
			// DL-512+ default Ascii (437)
			// Not required relevant encoding if Ascii used
			// All languages
			var encodingName = SelectEncoding(panelLanguage);
			// Unmapped languages use ASCII.
			return encodingName != null ? Encoding.GetEncoding(encodingName) : Encoding.ASCII;
		}

		/// <summary>
		/// Codes not listed, such as 19 or anything from 30 to 63, return null and so fall back to
		/// ASCII in CreateEncoding.
		/// </summary>
		private static string SelectEncoding(int panelLanguage) {
			switch (panelLanguage) {
			case 1: return "iso-8859-1";	// English
			case 2: return "iso-8859-1";	// Russian
			case 3: return "iso-8859-1";	// Spanish
			case 4: return "iso-8859-5";	// Bulgarian
			case 5: return "iso-8859-5";	// Ukrainian
			case 6: return "iso-8859-1";	// German
			case 7: return "iso-8859-2";	// Polish
			case 8: return "iso-8859-2";	// Czech
			case 9: return "iso-8859-1";	// Italian
			case 10: return "iso-8859-4";	// Estonian
			case 11: return "iso-8859-1";	// French
			case 12: return "iso-8859-6";	// Arabic
			case 13: return "iso-8859-1";	// Turkish
			case 14: return "iso-8859-7";	// Greek
			case 15: return "iso-8859-8";	// Hebrew
			case 16: return "iso-8859-2";	// Hungarian
			case 17: return "iso-8859-1";	// Swedish
			case 18: return "iso-8859-1";	// Norwegian
			case 20: return "iso-8859-4";	// Lithuanian
			case 21: return "iso-8859-4";	// Latvian
			case 22: return "iso-8859-2";	// Slovakian
			case 23: return "iso-8859-2";	// Croatian
			case 24: return "iso-8859-5";	// Serbian
			case 25: return "iso-8859-2";	// Slovenian
			case 26: return "iso-8859-2";	// Romanian
			case 27: return "iso-8859-11";	// Thai
			case 28: return "iso-8859-9";	// Finnish
			case 29: return "iso-8859-5";	// Macedonian
			// Media cards
			case 64:						// VIP media card
			case 65:						// 302PC
			case 66:						// DL7100
			case 67: return "iso-8859-1";	// Generic attention
			// DL-500
			case 68:						// DL500
			case 69:						// DL555
			case 70:						// DL585
			case 71: return "iso-8859-1";	// Dispatch Arm
			// others
			case 76:						// DL500-555
			case 77:						// DL500-585
			case 78:						// DL500-503+555
			case 79: return "iso-8859-1";	// DL500-642/644
			// Starline and RAB-1
			case 80:						// Starline (Eng)
			case 81:						// RAB-1 (Eng)
			case 82:						// RAB-1 (Eng, Pol)
			case 83: return "iso-8859-1";	// RAB-1 (Eng, Cze)
			// DL302
			case 84:						// DL302P (Eng)
			case 86: return "iso-8859-2";	// DL302P (Eng, Pol)
			case 85:						// DL302P (Eng, Rus)
			case 87: return "iso-8859-5";	// DL302P (Eng, Bul)
			// DL300PC6
			case 88:						// DL300PC6 (Eng)
			case 89:						// DL300PC6 (Eng, Rus)
			case 90:						// DL300PC6 (Eng, Pol)
			case 91: return "iso-8859-1";	// DL300PC6 (Eng, Cze)
			// DL642
			case 136:						// DL642 Ang
			case 137:						// DL642 Fra
			case 138:						// DL642 Ger
			case 139:						// DL642 Pol
			case 140:						// DL642 Spa
			case 141:						// DL642 Ita
			case 142:						// DL642 Pti
			case 143: return "iso-8859-1";	// DL642 Cze
			// External Display
			case 144:						// DL500-503+642 (Eng)
			case 145:						// DL500-503+642 (Fra)
			case 146:						// DL500-503+642 (Ger)
			case 147:						// DL500-503+642 (Pol)
			case 148:						// DL500-503+642 (Spa)
			case 149:						// DL500-503+642 (Ita)
			case 150:						// DL500-503+642 (Pti)
			case 151: return "iso-8859-1";	// DL500-503+642 (Cze)
			// Only for panel - used for Panel Software Setup. DL831
			case 192:						// Arabic/English
			case 193:						// Arabic/Bulgarian
			case 194:						// Arabic/Chinese Simplified
			case 195:						// Arabic/Chinese Traditional
			case 196:						// Arabic/Croatian
			case 197:						// Arabic/Czech
			case 198:						// Arabic/Danish
			case 199:						// Arabic/Dutch
			case 200:						// Arabic/Estonian
			case 201:						// Arabic/Finnish
			case 202:						// Arabic/French
			case 203:						// Arabic/German
			case 204:						// Arabic/Greek
			case 205:						// Arabic/Hebrew
			case 206:						// Arabic/Hungarian
			case 207: return "iso-8859-6";	// Arabic/Italian
			case 208:						// Arabic/Japanese
			case 209:						// Arabic/Korean
			case 210:						// Arabic/Latvian
			case 211:						// Arabic/Lithuanian
			case 212:						// Arabic/Macedonian
			case 213:						// Arabic/Norwegian
			case 214:						// Arabic/Persian
			case 215:						// Arabic/Polish
			case 216:						// Arabic/Portuguese
			case 217:						// Arabic/Romanian
			case 218:						// Arabic/Russian
			case 219:						// Arabic/Serbian
			case 220:						// Arabic/Slovak
			case 221:						// Arabic/Slovenian
			case 222:						// Arabic/Spanish
			case 223: return "iso-8859-1";	// Arabic/Swedish
			case 224:						// Arabic/Thai
			case 225:						// Arabic/Turkish English
			case 226:						// Czech/English
			case 227:						// Czech/Croatian
			case 228:						// Danish
			case 229:						// English Metric
			case 230:						// English/Russian
			case 231:						// English/Ukrainian
			case 232:						// English/Swedish
			case 233:						// Estonian
			case 234:						// French English
			case 235:						// French/Arabic
			case 236:						// German/English
			case 237:						// German/Russian
			case 238:						// Greek/English
			case 239: return "iso-8859-1";	// Greek/Russian
			default: return null; // default panel.Encoding used
			}
		}

		/// <summary>
		/// On a fault the key is dropped before rethrowing, so later traffic goes in clear. A
		/// NoAccess fault becomes NoAccessOnConnectException.
		/// </summary>
		private void SendConnect(IMessage message, string errorMessage) {
			try {
				var response = this.BeginSend(message, null);
				this.EndSend(response);
			}
			catch (AtsFaultException e) {
				this.panel.SetEncryptionKey(null);
				if (e.Code == (int)AtsFaultCode.NoAccess) {
					throw new NoAccessOnConnectException(CultureResources.GetString(errorMessage), e);
				}
				else {
					throw;
				}
			}
		}

		/// <summary>
		/// Returns 0 when no key is negotiated: protocol below 8, no encryption, or no master key.
		/// Connect takes 0 as "not measured". If the exchange throws, the master key is removed
		/// again so the link is not left half-encrypted.
		/// </summary>
		private int InitiateSessionEncryptionKey(EncryptionMode encryptionMode) {
			var shortRequestTime = 0;
			var protocol = (int)this.messageFactory.GetProperty("protocol", 0, typeof(int));
			if (protocol >= 8 && encryptionMode != EncryptionMode.None && this.masterEncryptionKey != null) {
				bool success = false;
				try {
					this.panel.SetEncryptionKey(this.masterEncryptionKey);
					shortRequestTime = this.ChangeSessionEncryptionKey(this.masterEncryptionKey.Length);
					success = true;
				}
				finally {
					if (!success) {
						this.panel.SetEncryptionKey(null);
					}
				}
			}
			return shortRequestTime;
		}

		/// <summary>
		/// The session key takes length/2 bytes from the client's 16 random bytes and length/2 from
		/// the panel's returned data. Length 32 gives 16 of each. A length above 32 overruns the
		/// 16-byte array and makes BlockCopy throw.
		/// </summary>
		private int ChangeSessionEncryptionKey(int length) {
			var randomComponent = new byte[16];
			var begin = this.CreateMessage("begin.changeSessionKey");
			randomGenerator.GetBytes(randomComponent);
			begin.SetProperty("data", 0, randomComponent);
			var returnedValue = this.EndSend(this.BeginSend(begin, null), "return.changeSessionKey");
			// Generate new key
			var sessionKey = new byte[length];
			Buffer.BlockCopy(randomComponent, 0, sessionKey, 0, length / 2); // Fill in first half
			randomComponent = (byte[]) returnedValue.GetProperty("data", 0, typeof(byte[]));
			Buffer.BlockCopy(randomComponent, 0, sessionKey, length / 2, length / 2); // Fill in last half
			var end = this.CreateMessage("end.changeSessionKey");
			var shortRequestTime = Environment.TickCount;
			// The end request and its reply still use the old key. The new key is installed only
			// after that reply, and only this round trip is timed.
			this.EndSend(this.BeginSend(end, null), "return.void");
			shortRequestTime = Environment.TickCount - shortRequestTime;
			this.panel.SetEncryptionKey(sessionKey);
			return shortRequestTime;
		}

		private void CheckActivation(ActivationProcess status) {
			// Begin returns the prior state, so anything other than Free means another thread
			// holds the guard.
			if (status != ActivationProcess.Free) {
				var exception = new InvalidOperationException("Attempt to connect or disconnect the panel when there is such active process in other thread.");
				exception.Data.Add("panel", this.PanelIndex);
				throw exception;
			}
		}

		private void Dispose(bool explicitDisposing) {
			if (explicitDisposing) {
				this.panel.Dispose();
			}
		}

		private enum ActivationProcess {
			Unknown,
			Free,
			Connecting,
			Disconnecting
		}

		private class ActivationGuard {

			/// <summary>
			/// Stored as an int so Interlocked can swap it.
			/// </summary>
			private int currentStatus = (int)ActivationProcess.Free;

			[SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocalsByRefactoring",
				Justification = "Chicken & egg")]
			internal ActivationProcess Begin(ActivationProcess process) {
				// Switches to the given process only when the state is Free, and returns the state
				// seen before the swap.
				return (ActivationProcess)Interlocked.CompareExchange(ref this.currentStatus, (int)process, (int)ActivationProcess.Free);
			}

			internal bool IsActive(ActivationProcess process, ActivationProcess priorState) {
				// Only the prior state decides; the process argument is not consulted.
				if (priorState == ActivationProcess.Free) { // The status was changed by my code
					return true;
				}
				return false;
			}

			internal bool IsFree() {
				return (this.currentStatus == (int)ActivationProcess.Free);
			}

			internal void End(ActivationProcess process) {
				// Resets to Free no matter which process ends it.
				Interlocked.Exchange(ref this.currentStatus, (int)ActivationProcess.Free);
			}
		}

		/// <summary>
		/// A snapshot of the SYS0 record taken once at construction. Every property reads that
		/// cached reply, and a new snapshot comes only after the connection clears the cache.
		/// </summary>
		private class InstallationConfig : IPanelInstallationConfig {

			private readonly IMessage sys0;

			internal InstallationConfig(PanelConnection panel) {
				// A fault here propagates out of LoadInstallationConfig, and nothing is cached.
				this.sys0 = panel.EndSend(panel.BeginSend(panel.CreateMessage("select.SYS0"), null));
			}

			public int Language {
				get { return this.GetIntProperty("sysPanelLang"); }
			}

			public int Country {
				get { return this.GetIntProperty("sysPanelCountry"); }
			}

			public int Authorization {
				get { return this.GetIntProperty("sysAuthorization"); }
			}

			public int Duress {
				get { return this.GetIntProperty("sysDuress"); }
			}

			public int PinLength {
				get { return this.GetIntProperty("sysPinLen"); }
			}

			private int GetIntProperty(string name) {
				return (int)this.sys0.GetProperty(name, 0, typeof(int));
			}
		}
	}
}
