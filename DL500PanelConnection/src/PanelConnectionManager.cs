using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Ace;
using DL500.Api;
using DL500.Config;
using DL500.Panel.Connection.Events;
using DL500.Panel.Connection.Synchronization;
using DL500.Panel.Connection.Users;
using DL500.Utilities;
using DL500.Utilities.Configuration;

namespace DL500.Panel.Connection
{
    /// <summary>
    /// Provides handling of panel connections for a referenced application.
    /// </summary>
	public class PanelConnectionManager : IDisposable
	{
        // Gets a connection authorization token away of application control.
		private class ConnectionToken: IDisposable
		{
			private readonly int panel;
			private PanelConnectionManager system;

            // Creates a token to acquire a connection for a panel in the given system.
			internal ConnectionToken(PanelConnectionManager system, int panel)
			{
				this.system = system;
				this.panel = panel;
			}

			~ConnectionToken()
			{
				Dispose(false);
			}
			
			void IDisposable.Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			private void Dispose(bool explicitDisposing)
			{
				// Release happens only on explicit disposal. The finalizer path does nothing.
				if (explicitDisposing)
				{
					PanelConnectionManager temp = this.system;
					// The system reference is cleared before the release, so disposing the token
					// again never releases twice.
					this.system = null;
					if (temp != null && temp.applicationControl != null)
					{
						IApplicationControl control = temp.applicationControl;
						IActiveSystemControl activeSystemControl = temp.activeSystemControl;
						int panel = this.panel;
                        try
						{
						    control.ConnectRelease(activeSystemControl, panel);
						}
                        catch (InvalidCastException)
                        {}
					}
				}
			}

			// Token with no action in release procedure
			internal static readonly ConnectionToken Null = new ConnectionToken(null, 0);
		}

        // Dummy progress indicator.
        internal class DummyProgressIndicator : IProgressIndicator
        {
            void IProgressIndicator.Progress(int percent, string message)
            {
            }
        }
        // Insertion point for external connection.
        private readonly DbConnection connection;
		// Database ID of current system.
		private readonly int activeSystem;
		// Current system control.
		private readonly IActiveSystemControl activeSystemControl;
		// Application control (may only be used from within master application).
		private readonly IApplicationControl applicationControl;
		// Event returned when the last panel connection is closed.
		private EventHandler closeAction;
		// List with connections to panels.
		private readonly Dictionary<int,PanelConnection> panels = new Dictionary<int,PanelConnection>();
		// Panel connection state notification event.
		private EventHandler<PanelStateChangedEventArgs> bc;

		/// <summary>
		/// Initializes a <see cref="PanelConnectionManager"/> object.
		/// </summary>
		/// <param name="activeSystemControl">
		/// An <see cref="IActiveSystemControl"/> instance for the active system.
		/// </param>
		/// <param name="connection">
		/// The database <b>Connection</b> on which the System object will operate.
		/// </param>
		/// <param name="control">An <see cref="IApplicationControl"/> object.</param>
		/// <param name="closeAction">An <see cref="EventHandler"/> to be raised 
		/// when all connections have beenclosed.</param>
		public PanelConnectionManager(IActiveSystemControl activeSystemControl, DbConnection connection,
			                          int systemId, IApplicationControl control, EventHandler closeAction)
		{
			// Only the database connection is checked here. The application control may be null,
			// and AcquireConnection handles that case.
			if (connection == null)
				throw new ArgumentNullException("connection");

			this.activeSystem = systemId;
			this.activeSystemControl = activeSystemControl;
			this.connection = connection;
			this.applicationControl = control;
			this.closeAction = closeAction;

			// LoadPanels runs inside the constructor, so the database connection must already be
			// usable when the manager is created.
			LoadPanels();
		}

	    /// <summary>
		/// Establishes a connection for the given panel.
		/// </summary>
		/// <param name="panel">
		/// The index of the panel with which to make a connection.
		/// </param>
		/// <param name="connection">
		/// The communication channel with which to attempt making the connection.
		/// </param>
		/// <param name="timeout">
		/// The amount of time to wait after a protocol message has been sent.
		/// </param>
		/// <param name="retries">
		/// The number of times to resend a message in case of timeouts.
		/// </param>
        /// <exception cref="IncorrectPanelException">
        /// The panel is of a different type than what was previously using the connection with the given panel index.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">A parameter is a null reference.</exception>
		/// <exception cref="ArgumentException">
		/// The specified panel index is unknown.<br/>
		/// -or-<br/>
		/// The panel is already connected.<br/>
		/// -or-<br/>
		/// <paramref name="connection"/> or <paramref name="timeout"/> is not a proper value.
        /// </exception>
		/// <exception cref="NotSupportedPanelException">
		/// The panel model or version is not supported.
		/// </exception>
		public void Connect(int panel, object connection, int timeout, int retries)
		{
		    if (connection == null)
		        throw new ArgumentNullException("connection", "Missing communication channel to the panel.");

		    ICommunicationChannel channel = connection as ICommunicationChannel;
		    if (channel == null)
		        throw new ArgumentException("Unsupported communication channel.", "connection");

		    // A timeout of zero is accepted. Only negative values are rejected.
		    if (timeout < 0)
				throw new ArgumentException("Timeout value cannot be negative.", "timeout");

			PanelConnection conn = FindPanel(panel);
			// Connecting an already connected panel is refused rather than reconnected.
			if (conn.IsConnected)
				throw new ArgumentException("The given panel is already connected.");

			string changedModel = null;
			string changedSerialNumber = null;
			string changedFirmwareVersion = null;
			int? changedLanguage = null;
            // Predicate to check whether panel discovery data match the database data.
            DeviceDiscoveryData panelInfo = null;
            // This predicate captures panelInfo and the changed values as it runs. Connect below
            // uses them to choose which exception to throw. It returns true only when the panel
            // matches its PANELS row.
            Predicate<DeviceDiscoveryData> match = delegate (DeviceDiscoveryData info)
            {
                panelInfo = info;
                // Is the panel supported?
                try
                {
                    // Any exception from the model lookup or the synchronization-definition lookup
                    // counts as an unsupported panel.
                    PanelModelData.ValueOf(panelInfo.Model)
                        .GetSynchronizationDefinition(panelInfo.Version);
                }
                catch (Exception)
                {
                    return false;
                }
                DbCommand command = this.connection.CreateCommand();
                try
                {
                    // Database version?
                    command.CommandText = "SELECT VERSION FROM CONFIG";
			        command.Prepare();
			        int? databaseVersion = info.PanelVersion.Database;
			        // A null database version from the panel is never rejected, because the lifted
			        // comparison with null is false. When both are set, a panel whose database
			        // version is newer than CONFIG.VERSION is refused; for example, a panel at 5
			        // against a stored 4 fails the match.
			        if (databaseVersion > Convert.ToInt32(command.ExecuteScalar())
                        && databaseVersion != null)
			            return false;
			    }
			    finally
			    {
			        if (command != null)
			            command.Dispose();
			    }
                // A second command is used for the panel lookup. Each command is disposed in its
                // own finally block.
                command = this.connection.CreateCommand();
			    try
			    {
    			    command.CommandText = "SELECT ID_MODEL, ID_FIRMWARE, ID_SERIALNO, SYO_LANG"
			                              + " FROM PANELS WHERE ID_PANEL=@ID_PANEL";
                    DbParameter param = command.CreateParameter();
			        param.ParameterName = "@ID_PANEL";
			        param.DbType = System.Data.DbType.Int32;
			        param.Value = conn.PanelId;
			        command.Parameters.Add(param);
			        command.Prepare();
			        using (DbDataReader reader = command.ExecuteReader())
			        {
			            int dbModel = reader.GetOrdinal("ID_MODEL");
			            int dbSerialNumber = reader.GetOrdinal("ID_SERIALNO");
			            int dbFirmwareVersion = reader.GetOrdinal("ID_FIRMWARE");
			            int dbLanguage = reader.GetOrdinal("SYO_LANG");
			            reader.Read();
			            if (!reader.GetString(dbModel).Equals(info.Model))
			                changedModel = info.Model;
			            // A NULL serial number in the database matches any panel, and so do a NULL
			            // firmware or a NULL language. Only the model is always compared.
			            if (!reader.IsDBNull(dbSerialNumber) // Empty serial number should be ignored.
			                && !reader.GetString(dbSerialNumber).Equals(info.SerialNumber))
			                changedSerialNumber = info.SerialNumber;
			            // Only the database and protocol parts of the stored firmware are
			            // compared. See MatchVersion.
			            if (!reader.IsDBNull(dbFirmwareVersion)
			                && !MatchVersion(new PanelVersion(reader.GetString(dbFirmwareVersion).ToString()), info.PanelVersion))
			                changedFirmwareVersion = info.Version;
			            if (!reader.IsDBNull(dbLanguage)
			                && reader.GetInt32(dbLanguage) != info.Language)
			                changedLanguage = info.Language;
			        }
			    }
			    finally
			    {
			        if (command != null)
			            command.Dispose();
			    }
                // Evaluate whether changes were detected.
                return changedModel == null && changedSerialNumber == null
                       && changedFirmwareVersion == null && !changedLanguage.HasValue;
            };

            if (!conn.Connect(channel, timeout, retries, match))
            {
                // The changed values are recorded only by the predicate. If none was recorded, the
                // panel was refused for an unsupported model or version, or for a newer database
                // version, so NotSupportedPanelException is thrown. Otherwise the difference from
                // the stored record is reported.
                if (changedModel == null && changedSerialNumber == null
                    && changedFirmwareVersion == null && !changedLanguage.HasValue)
                    throw new NotSupportedPanelException(panelInfo.Model, panelInfo.PanelVersion.ToString());
                throw new IncorrectPanelException(changedModel, changedSerialNumber, changedFirmwareVersion, changedLanguage);
            }
			// This runs only after a successful match. It writes the connected panel's serial
			// number, firmware and MAC address back to its PANELS row. A serial number that was
			// NULL before is filled in here.
			UpdateDeviceDiscoveryData(conn.PanelId, conn.Info);
			NotifyConnectionState(panel, true);
		}

		/// <summary>
		/// Closes an existing connection for a panel.
		/// </summary>
		/// <param name="panel">
		/// The index of the panel with which to close the connection.
		/// </param>
		/// <exception cref="ArgumentException">The specified panel index is unknown.</exception> 
		public void Disconnect(int panel)
		{
			PanelConnection channel = FindPanel(panel);
			// Disconnecting a panel that is not connected raises no state-change event.
			if (channel.IsConnected)
			{
				channel.Disconnect();
				NotifyConnectionState(panel, false);
			}
		}

        /// <summary>
        /// Changes the current user pin code.
        /// </summary>
        /// <param name="panel">The index of a previously connected panel.</param>
        /// <param name="pinCode">The pin code of the current user or <c>null</c> to leave eventual passwords.</param>
        /// <exception cref="ArgumentException">
        /// The specified panel index is unknown.<br/>
        /// -or-<br/>
        /// The panel is not connected.
        /// </exception> 
        public void SetUser(int panel, string pinCode)
        {
            PanelConnection channel = FindPanel(panel);
            channel.UserPin = pinCode;
        }

        /// <summary>
        /// Transfers the complete user data between the PC application and the panels.
        /// </summary>
        /// <param name="panel">The index of a connected panel.</param>
        /// <param name="master">The synchronization direction.</param>
        /// <param name="progressIndicator">
        /// An <see cref="IProgressIndicator"/> for indicating transfer progress, or <c>null</c>.
        /// </param>
        /// <exception cref="ArgumentException">
        /// The specified panel index is unknown.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// The operation was aborted by the request of the user.
        /// </exception> 
        public void TransferUsersData(int panel, SynchronizeMaster master, IProgressIndicator progressIndicator)
        {
            // The connection is acquired before the transfer and released when the using block
            // ends, even if the transfer throws.
            using (AcquireConnection(panel))
            {
                PanelConnection conn = this.FindPanel(panel);
                // Select synchronization type.
                switch (master)
                {
                    // With Panel as master, users are read from the panel into the database. With
                    // Database as master, they are written to the panel.
                    case SynchronizeMaster.Panel:
                        new AllUsersReader(this.connection, conn, progressIndicator).Execute(null);
                        break;
                    case SynchronizeMaster.Database:
                        new AllUsersWriter(this.connection, conn, progressIndicator).Execute(null);
                        break;
                    default:
                        throw new ArgumentException("The value of SynchronizationMaster type is not supported.", "master");
                }
            }
        }

	    /// <summary>
        /// Transfers all stored log events from the panel to the PC application database.
        /// </summary>
        /// <param name="panel">The index of a panel to use for the transfer.</param>
        /// <param name="progressIndicator">
        /// An <see cref="IProgressIndicator"/> for indicating transfer progress, or <c>null</c>.
        /// </param>
        /// <exception cref="ArgumentException">
        /// The specified panel index is unknown.<br/>
        /// -or-<br/>
        /// The panel is not connected.
        /// </exception> 
        public void ReadLogEvents(int panel, IProgressIndicator progressIndicator)
		{
             using (AcquireConnection(panel))
             {
                   new LogEventsReader(connection, FindPanel(panel), progressIndicator).Execute(null);
             }
		}

		/// <summary>
		/// Synchronizes two panels with all but event data.
		/// </summary>
		/// <param name="panel">The index of a panel to use for the transfer.</param>
		/// <param name="master">The <see cref="SynchronizeMaster"/> type of synchronization</param>
		/// <param name="progressIndicator">
		/// An <see cref="IProgressIndicator"/> for indicating transfer progress, or <c>null</c>.
		/// </param>
		/// <param name="full">Whether to perform a full synchronization or not.</param>
		/// <exception cref="ArgumentException">
		/// The specified panel index is unknown or read-only.<br/>
		/// -or-<br/>
		/// The panel is not connected.
		/// -or-<br/>
		/// The specified direction is unknown.
		/// </exception>
		public void Synchronize(int panel, SynchronizeMaster master, IProgressIndicator progressIndicator, bool full)
		{
            using (AcquireConnection(panel))
            {
				PanelConnection conn = this.FindPanel(panel);
				// Select synchronization type.
				switch (master)
				{
					// With Panel as master, an upload session runs. With Database as master,
					// a download session runs.
					case SynchronizeMaster.Panel:
						new PanelSessionSynchronizeUpload(connection, conn, progressIndicator, full).Execute(null);
						break;
					case SynchronizeMaster.Database:
						new PanelSessionSynchronizeDownload(connection, conn, progressIndicator, full).Execute(null);
						break;
					default:
						throw new ArgumentException("Unknown type of synchronization.", "master");
				}
            }
		}

		/// <summary>
		/// Returns the synchronization report for a panel connection.
		/// </summary>
		/// <param name="panel">
		/// The index of a panel to use for the report.
		/// </param>
		/// <param name="progressIndicator">
		/// An <see cref="IProgressIndicator"/> for indicating transfer progress, or <c>null</c>.
		/// </param>
		/// <returns>
		/// A list with <see cref="SynchronizeReport"/> entries.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// The specified panel index is unknown or read-only.<br/>
		/// -or-<br/>
		/// The panel is not connected.
		/// </exception>
		public IList<SynchronizeReport> SynchronizeReport(int panel, IProgressIndicator progressIndicator)
		{
			using (AcquireConnection(panel))
			{
				PanelConnection conn = this.FindPanel(panel);
				IList<SynchronizeReport> result = null;
				var synchronizationReport = new PanelSessionSynchronizationReport(this.connection, conn, progressIndicator);
				// The result is set only inside the callback, so it remains null unless Execute
				// invokes the callback.
				synchronizationReport.Execute(() => {result = synchronizationReport.CheckoutReport();});
				return result;
			}
		}

		/// <summary>
		/// Stores the given synchronization encryption key in the specified panel.
		/// </summary>
		/// <remarks>
		/// The panel has to be reconnected in order to activate the encryption.
		/// </remarks>
		/// <param name="panel">The index of a previously connected panel.</param>
		/// <param name="keyMaterial">Either an array of 8-bit signed integers (<c>Byte[]</c>) 
		///                           representing the key data or a string of base-16 digits 
		///                           (ie. a "hex-string").</param>
		public void SetupEncryptionKey(int panel, object keyMaterial)
		{
			// No connection is acquired here. Per the remarks, the key takes effect only after the
			// panel reconnects.
			this.FindPanel(panel).SetEncryptionKey(LoadKeyData(keyMaterial));
		}

		/// <summary>
		/// Updates an encryption key and inserts the new key into the given panel.
		/// </summary>
		/// <remarks>
		/// The panel is reconnected in order to activate the encryption.
		/// </remarks>
		/// <param name="panel">The index of a previously connected panel.</param>
		/// <param name="keyCounter">The new amount of keys to hold.</param>
		/// <param name="key1">The first key.</param>
		/// <param name="key2">The second key.</param>
		/// <param name="key3">The third key (only required when <paramref name="keyCounter"/> is greater than 2).</param>
		/// <param name="key4">The fourth key (only required when <paramref name="keyCounter"/> is greater than 3).</param>
		public void ChangeEncryptionKey(int panel, int keyCounter, string key1, string key2, string key3, string key4)
		{
			// Progress reports from the key change are discarded.
			IProgressIndicator progressIndicator = new DummyProgressIndicator();
			// An unknown panel index fails here, before any connection is acquired.
			PanelConnection conn = this.FindPanel(panel);
			using (AcquireConnection(panel))
			{
				// Select appropriate key amount.
				switch (keyCounter)
				{
					case 2: new PanelSessionChangeEncryptionKey(conn, progressIndicator, key1, key2).Execute(null);
						break;
					case 3: new PanelSessionChangeEncryptionKey(conn, progressIndicator, key1, key2, key3).Execute(null);
						break;
					case 4: new PanelSessionChangeEncryptionKey(conn, progressIndicator, key1, key2, key3, key4).Execute(null);
						break;
				}
			}
		}

		/// <summary>
		/// Starts the command and control thread.
		/// </summary>
		/// <remarks>
		/// If an observer is provided a new session is started, otherwise the current session is resumed.
		/// </remarks>
		/// <param name="panel">The panel index of a connected and non-locked panel.</param>
		/// <param name="observer">
		/// An <see cref="IPanelStatusObserver"/> instance to send reports to, or 
		/// <c>null</c> to resume a previous session.
		/// </param>
		/// <exception cref="ArgumentException">
		/// The specified panel index is unknown.
		/// </exception> 
		/// <exception cref="InvalidOperationException">
		/// The panel is locked for exclusive control.
		/// </exception> 
		public void StartCommandAndControl(int panel, IPanelStatusObserver observer)
		{
			PanelConnection conn = this.FindPanel(panel);
			// With an observer, the new session receives the acquired connection token, so the
			// session owns its release. Without an observer, the panel's current session is
			// resumed, and it must be a CommandAndControlSession.
			var session = (observer != null)
				              ? new CommandAndControlSession(conn, observer, this.AcquireConnection(panel))
				              : conn.Session as CommandAndControlSession;
			session.Start();
		}

		/// <summary>
		/// Stops the command and control thread.
		/// </summary>
		/// <param name="panel">The panel index of a connected and non-locked panel.</param>
		/// <exception cref="ArgumentException">
		/// The specified panel index is unknown.
		/// </exception> 
		/// <exception cref="InvalidOperationException">
		/// The panel is locked for exclusive control.
		/// </exception> 
		public void StopCommandAndControl(int panel)
		{
			// Passing false means a panel with no running session is a no-op rather than an error.
			var session = this.GetCommandAndControlSession(panel, false);
			if (session != null)
			    session.Stop();
		}

		/// <summary>
		/// Acquires exclusive control over a given panel.
		/// </summary>
		/// <typeparam name="T">A type of an <see cref="IPanelControl"/> interface to be returned.</typeparam>
		/// <param name="panel">
		/// A panel index.
		/// </param>
		/// <param name="areas">
		/// A list of areas to control.
		/// </param>
		/// <returns>
		/// An object of type <typeparamref name="T"/> for controlling the panel.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// The specified panel index is unknown.
		/// </exception> 
		/// <exception cref="InvalidOperationException">
		/// The panel is locked for exclusive control.
		/// </exception> 
		public T BeginControl<T>(int panel, params int[] areas) where T: IPanelControl
		{
			return GetCommandAndControlSession(panel, true).BeginControl<T>(areas);
		}

		/// <summary>
		/// Acquires exclusive control over a given panel.
		/// </summary>
		/// <typeparam name="T">A type of an <see cref="IPanelControl"/> interface to be returned.</typeparam>
		/// <param name="panel">
		/// A panel index.
		/// </param>
		/// <param name="privileges">
		/// A list of privileges required to access the user interface.
		/// </param>
		/// <returns>
		/// An object of type <typeparamref name="T"/> for controlling the panel.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// The specified panel index is unknown.
		/// </exception> 
		/// <exception cref="InvalidOperationException">
		/// The panel is locked for exclusive control.
		/// </exception> 
		public T BeginControl<T>(int panel, params string[] privileges) where T: IPanelControl
		{
			return GetCommandAndControlSession(panel, true).BeginControl<T>(privileges);
		}

		/// <summary>
		/// Sends a request for transmitting the current status for a device.
		/// </summary>
		/// <param name="panel">
		/// A panel index.
		/// </param>
		/// <param name="deviceType">
		/// A device type index.
		/// </param>
		/// <param name="indexes">
		/// A list of board indexes.
		/// </param>
		public void RequestStatus(int panel, int deviceType, int[] indexes)
		{
			GetCommandAndControlSession(panel, true).RequestStatus(deviceType, indexes);
		}

        ///<summary>
        ///Occurs when any panel changes its connected state.
        ///</summary>
		public event EventHandler<PanelStateChangedEventArgs> OnPanelStateChanged
        {
            // MethodImplOptions.Synchronized locks the manager instance around each add and
            // remove.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.bc += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.bc -= value; }
        }

		// Discovery method 
		// ----------------

	    /// <summary>
	    /// Attempts to discover a panel by the given panel connection.
	    /// </summary>
	    /// <param name="connection">A <see cref="object"/> which is a valid communication channel.</param>
	    /// <param name="timeout">
	    /// The amount of time to wait after a protocol message has been sent.
	    /// </param>
	    /// <param name="retries">
	    /// The number of times to resend a message in case of timeouts.
	    /// </param>
	    /// <returns>Device information describing the found device or <c>null</c> if not found.</returns>
	    /// <exception cref="ArgumentNullException">A parameter is a null reference.</exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="connection"/> is of incompatible type.
        /// </exception>
	    public static IDeviceDiscoveryData Discover(object connection, int timeout, int retries)
		{
		    if (connection == null)
		        throw new ArgumentNullException("connection", "Missing communication channel to the panel.");

		    ICommunicationChannel channel = connection as ICommunicationChannel;
		    if (channel == null)
		        throw new ArgumentException("Unsupported communication channel.", "connection");

		    // This method is static and uses no database, so a panel can be discovered before any
		    // manager exists.
		    return PanelConnection.Discover(channel, timeout, retries);
		}
		
		// Management methods (used by systems)
		// ------------------------------------

        /// <summary>
        /// Refreshes the connection within this connection manager.
        /// </summary>
        /// <param name="index">
        /// The index of the panel to refresh.
        /// </param>
        /// <exception cref="ArgumentException">The specified panel index is unknown.</exception> 
		public void RefreshPanel(int index)
		{
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT ID_PANEL FROM PANELS WHERE ID_SYS=@ID_SYS AND ID_INDEX=@ID_INDEX";
                DbParameter system = command.CreateParameter();
                system.ParameterName = "@ID_SYS";
                system.DbType = System.Data.DbType.Int32;
                system.Value = activeSystem;
                command.Parameters.Add(system);
                DbParameter panel = command.CreateParameter();
                panel.ParameterName = "@ID_INDEX";
                panel.DbType = System.Data.DbType.Int32;
                panel.Value = index;
                command.Parameters.Add(panel);
                command.Prepare();
                // ExecuteScalar returns null when no row exists for this system and index, and
                // Convert.ToInt32 turns null into 0.
                int panelId = Convert.ToInt32(command.ExecuteScalar());
                FindPanel(index).UpdatePanelId(panelId);
            }
        }

        /// <summary>
        /// Adds a non-connected panel to this connection manager.
        /// </summary>
        /// <param name="index">
        /// The index of the panel to add.
        /// </param>
        /// <exception cref="ArgumentException">The specified panel index is unknown.</exception> 
        public void AddPanel(int index)
		{
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT ID_PANEL FROM PANELS WHERE ID_SYS=@ID_SYS AND ID_INDEX=@ID_INDEX";
                DbParameter system = command.CreateParameter();
                system.ParameterName = "@ID_SYS";
                system.DbType = System.Data.DbType.Int32;
                system.Value = activeSystem;
                command.Parameters.Add(system);
                DbParameter panel = command.CreateParameter();
                panel.ParameterName = "@ID_INDEX";
                panel.DbType = System.Data.DbType.Int32;
                panel.Value = index;
                command.Parameters.Add(panel);
                command.Prepare();
                // As in RefreshPanel, a missing row yields a panel id of 0.
                int panelId = Convert.ToInt32(command.ExecuteScalar());
                lock (panels)
                {
				    // Dictionary.Add throws ArgumentException when the index is already present.
				    panels.Add(index, new PanelConnection(this, index, panelId));
                }
            }
		}

        /// <summary>
        /// Removes a panel from this connection manager.
        /// </summary>
        /// <param name="index">
        /// The index of the panel to remove.
        /// </param>
        /// <exception cref="ArgumentException">The specified panel index is unknown.</exception>
        /// <exception cref="InvalidOperationException">The given panel is currently connected.</exception> 
        public void RemovePanel(int index)
		{
            lock (panels)
            {
                PanelConnection c = FindPanel(index);
                // A connected panel cannot be removed. It must be disconnected first.
                if (c.IsConnected)
                    throw new InvalidOperationException();
                panels.Remove(index);
            }
		}

        /// <summary>
        /// Closes all panel connections and releases the resources held by this manager.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the firmware version reported by a panel.
        /// </summary>
        /// <param name="panel">The index of the panel.</param>
        /// <returns>The panel version, or <c>null</c> if no discovery data is available.</returns>
        /// <exception cref="ArgumentException">The specified panel index is unknown.</exception> 
        public string GetPanelVersion(int panel)
        {
            DeviceDiscoveryData info = FindPanel(panel).Info;
            // Info is null when no discovery data is available, and null is returned in that case.
            if (info == null)
                return null;
            return info.Version;
        }

        /// <summary>
        /// Returns the time zone of a panel.
        /// </summary>
        /// <param name="panel">The index of the panel.</param>
        /// <returns>The <see cref="AtsTimeZoneInfo"/> of the panel.</returns>
        /// <exception cref="ArgumentException">The specified panel index is unknown.</exception> 
        public AtsTimeZoneInfo GetPanelTimeZone(int panel)
        {
            return FindPanel(panel).TimeZone;
        }

		// Implementation
		// --------------

        // Loads all panels for a system.
		private void LoadPanels()
		{
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT ID_PANEL, ID_INDEX FROM PANELS WHERE ID_SYS=@ID_SYS";
                DbParameter param = command.CreateParameter();
                param.ParameterName = "@ID_SYS";
                param.DbType = System.Data.DbType.Int32;
                param.Value = activeSystem;
                command.Parameters.Add(param);
                command.Prepare();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    int dbPanel = reader.GetOrdinal("ID_PANEL");
                    int dbIndex = reader.GetOrdinal("ID_INDEX");
                    while (reader.Read())
                    {
                        int panelIndex = reader.GetInt32(dbIndex);
                        // Duplicate ID_INDEX values for one system make Add throw, which fails the
                        // constructor.
                        panels.Add(panelIndex, new PanelConnection(this, panelIndex, reader.GetInt32(dbPanel)));
                    }
                }
            }
		}

        // Makes application control notification.
        internal void NotifyConnectionState(int panelIndex, bool online)
        {
            if (applicationControl != null)
                applicationControl.ConnectionState(activeSystemControl, panelIndex, online);
            NotifyPanelStateChanged(panelIndex);
        }

        // Raises the panel state changed event.
        private void NotifyPanelStateChanged(int panelIndex)
        {
            // The handler is copied to a local, so a concurrent remove cannot clear it between the
            // null check and the call.
            EventHandler<PanelStateChangedEventArgs> handler = this.bc;
            if (handler != null)
                handler(this, new PanelStateChangedEventArgs(panelIndex));
        }

        // Acquires connection from application control.
        private IDisposable AcquireConnection(int panelIndex)
        {
          // Without application control, connection state is not checked here and the shared no-op
          // token is returned.
          if (applicationControl == null)
            return ConnectionToken.Null;
          PanelConnection panel = FindPanel(panelIndex);
          if (!panel.IsConnected)
          {
              // A non-null message from the application control means the acquire was refused.
              string errorMessage = applicationControl.ConnectAcquire(activeSystemControl, panelIndex);
              if (errorMessage != null)
                  throw new NotSupportedException(errorMessage);
              // The state is checked again because a successful acquire does not by itself show
              // that the panel is online.
              if (!panel.IsConnected)
                  throw new InvalidOperationException("Panel is offline.");
          }
          // A token is created only once the panel is connected. Disposing it hands the connection
          // back through ConnectRelease.
          return new ConnectionToken(this, panelIndex);
        }
        // Checks whether the required version is a subset of the actually available version.
        private static bool MatchVersion(PanelVersion required, PanelVersion actual)
        {
            if (required.Database != null && required.Database != actual.Database)
                return false;
            if (required.Protocol != null && required.Protocol != actual.Protocol)
                return false;
            return true;
        }

        // Updates the PC database with virtual memory map.
        private void UpdateDeviceDiscoveryData(int id, DeviceDiscoveryData info)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                // Only the serial number, firmware and MAC address are written back. The model and
                // language are left as stored.
                command.CommandText = "UPDATE PANELS"
                                      + " SET ID_SERIALNO=@ID_SERIALNO, ID_FIRMWARE=@ID_FIRMWARE, ID_MACADDRESS=@ID_MACADDRESS"
                                      + " WHERE ID_PANEL=@ID_PANEL";
                DbParameter param = command.CreateParameter();
                param.ParameterName = "@ID_PANEL";
                param.DbType = System.Data.DbType.Int32;
                param.Value = id;
                command.Parameters.Add(param);
                param = command.CreateParameter();
                param.ParameterName = "@ID_SERIALNO";
                param.DbType = System.Data.DbType.String;
                param.Value = info.SerialNumber;
                command.Parameters.Add(param);
                param = command.CreateParameter();
                param.ParameterName = "@ID_FIRMWARE";
                param.DbType = System.Data.DbType.String;
                param.Value = info.Version;
                command.Parameters.Add(param);
                param = command.CreateParameter();
                param.ParameterName = "@ID_MACADDRESS";
                param.DbType = System.Data.DbType.Binary;
                // The MAC address is stored as its raw bytes.
                param.Value = info.RawMacAddress.GetAddressBytes();
                command.Parameters.Add(param);
                command.Prepare();
                command.ExecuteNonQuery();
            }
        }

        // Finds the specified panel connection.
        private PanelConnection FindPanel(int panelIndex)
		{
			try
			{
                // A missing index is turned into the ArgumentException that the public methods
                // document for an unknown panel.
                return panels[panelIndex];
            }
            catch (KeyNotFoundException)
            {
                throw new ArgumentException("Unknown panel.", "panelIndex");
            }
		}

        // Performs the actual disposal.
        private void Dispose(bool explicitDisposing)
        {
            if (explicitDisposing)
            {
                // Each command-and-control session is stopped before its panel connection is
                // disposed.
                foreach (PanelConnection panel in panels.Values)
                {
                    var session = panel.Session as CommandAndControlSession;
                    if (session != null)
                        session.Stop();
                    panel.Dispose();
                }
                // The list is cleared, so a second Dispose finds no panels.
                panels.Clear();

                // The close action is taken and cleared, so it is raised at most once, even if
                // Dispose runs again.
                EventHandler closeAction = this.closeAction;
                this.closeAction = null;
                if (closeAction != null)
                    closeAction(this, EventArgs.Empty);
            }
        }

        // Gets the currently running Command and Control session.
        private CommandAndControlSession GetCommandAndControlSession(int panel, bool required)
        {
			PanelConnection conn = this.FindPanel(panel);
			var session = conn.Session as CommandAndControlSession;
			// When a session is required but absent, this throws ArgumentNullException, not the
			// documented InvalidOperationException. BeginControl and RequestStatus rely on this.
			if (session == null)
			{
			    if (required)
			        throw new ArgumentNullException("session", CultureResources.GetString("CONTROL_NO_SESSION"));
			}
            return session;
		}

        // Load key data from the hex-string or byte[] format.
        private static byte[] LoadKeyData(object keyMaterial)
	    {
	        // A null key material passes null through to the panel's key setting.
	        if (keyMaterial == null)
	            return null;
	        // The caller's array is cloned, so later changes the caller makes to it do not affect
	        // the stored key.
	        byte[] raw = keyMaterial as byte[];
            if (raw != null)
                return (byte[])raw.Clone();
            string hex = keyMaterial as string;
	        // The key string must have an even length and contain only hex digits in either case.
	        // For example, "ABC" is rejected for its odd length.
	        if (hex != null && (hex.Length & 1) == 0 && Regex.IsMatch(hex, "^[0-9A-Fa-f]*$", RegexOptions.Singleline | RegexOptions.CultureInvariant))
	        {
	            raw = new byte[hex.Length/2];
	            for (int index = 0; index < raw.Length; ++index)
	                raw[index] = Convert.ToByte(hex.Substring(index + index, 2), 16);
	            return raw;
	        }
            // Any value other than null, a byte array or a valid hex string ends up here.
            throw new ArgumentException("Expected base16 encoded key material.", "keyMaterial");
	    }
	}
}
