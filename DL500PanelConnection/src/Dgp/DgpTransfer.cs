/*
 * Builds a transfer object for one data-gathering unit and moves its settings between the unit and
 * the DGPS table. ValueOf finds the unit's row id, asks the unit for its version and returns the
 * matching subclass. If that fails, it marks a still-unset DGP_TYPE as 0 and rethrows. Upload and
 * Download compare the stored DGP_TYPE with the subclass's DeviceType before calling the
 * subclass's UploadData or DownloadData. All traffic to the unit goes through Send, which checks
 * the message, retries while the unit reports offline, and wraps send failures as connection
 * faults.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Ace;
using Ace.Ats;
using DL500.Config;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Dgp
{
    /// <summary>
    /// Moves one data-gathering unit's settings between panel and database; subclasses pick the
    /// format by DeviceType.
    /// </summary>
    internal abstract class DgpTransfer
    {
        /// <summary>
        /// Converted to milliseconds for BeginSend, so each attempt gets 5000 ms, not the whole
        /// retry sequence.
        /// </summary>
        private static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(5);
        private static readonly IMessageFactory messageFactory = Protocols.GetAts4000Factory();
        /// <summary>
        /// Built once and shared by every instance and thread that calls GetVersion; it is only
        /// read, never changed.
        /// </summary>
        private static readonly IMessage versionRequest = messageFactory.CreateMessage("version:request-unit");

        public readonly Action<Exception> Warnings;

        private readonly System.Data.Common.DbConnection databaseConnection;

        /// <summary>
        /// Row id from DGPS.ID_DGP, found by ValueOf. It is not the panel-side index, and it is 0
        /// when no row matched.
        /// </summary>
        private readonly int dgpId;
        private readonly AtsDgpDevice dgp;
        /// <summary>
        /// The version:response message from GetVersion; Unit and Version read the first value of
        /// its "unit" and "char" properties.
        /// </summary>
        private readonly IMessage version;

        internal abstract int DeviceType { get; }

        protected internal abstract void UploadData();
        protected internal abstract void DownloadData();

        internal DgpTransfer(Action<Exception> warnings, DbConnection connection, int dgpId, AtsDgpDevice dgp, IMessage version)
        {
            this.Warnings = warnings;
            this.databaseConnection = connection;
            this.dgpId = dgpId;
            this.dgp = dgp;
            this.version = version;
        }

        internal static IMessageFactory MessageFactory
        {
            get { return messageFactory; }
        }

        internal int Id
        {
            get { return dgpId; }
        }

        internal DbConnection DatabaseConnection
        {
            get { return databaseConnection; }
        }

        internal int Unit
        {
            get { return (int)version.GetProperty("unit", 0, typeof(int)); }
        }

        internal string Version
        {
            get { return (string)version.GetProperty("char", 0, typeof(string)); }
        }

        /// <summary>
        /// Looks up the unit's row id, asks the unit for its version and picks the first class
        /// whose known prefixes match.
        /// </summary>
        internal static DgpTransfer ValueOf(Action<Exception> warnings, DbConnection connection, PanelConnection panel, int index)
        {
            // The id is looked up before the unit is contacted, so the catch block below can still
            // fix up the row when talking to the unit fails.
            int id;
            using(SelectId getId = new SelectId(connection))
            {
                getId.Dgp = index;
                getId.Panel = panel.PanelId;
                // A missing row gives a null scalar, which Convert turns into 0.
                id = Convert.ToInt32(getId.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
            // Created outside the try, so a failure here skips the DGP_TYPE fixup.
            AtsDgpDevice dgp = panel.CreateDgpDevice(index);
            try
            {

                IMessage version = GetVersion(dgp);
                string ver = (string)version.GetProperty("char", 0, typeof(string));
                // Ordinal and case-sensitive: a version counts as a match when it begins with any
                // string in a class's Known list, character for character.
                Predicate<string> matches = delegate(string v)
                {
                    return ver.StartsWith(v, StringComparison.Ordinal);
                };

                // Order matters: more specific types are checked first, so a version matching
                // several prefix lists takes the earlier class.
                if (Array.Exists(Ats1235.Known, matches)) return new Ats1235(warnings, connection, id, dgp, version);
                if (Array.Exists(Ats1234.Known, matches)) return new Ats1234(warnings, connection, id, dgp, version);
                if (Array.Exists(StandardWirelessDgp.Known, matches)) return new StandardWirelessDgp(warnings, connection, id, dgp, version);
                if (Array.Exists(StandardDgp.Known, matches)) return new StandardDgp(warnings, connection, id, dgp, version);

                Exception ex = new AtsFaultException(CultureResources.GetString("SYNCHRONIZATION_UNKNOWN_DGP"));
                ex.Data.Add("Version", ver);
                throw ex;

            } catch(Exception)
            {
                // Any failure, including an unknown version, a bad version reply or a send fault,
                // ends here. A NULL type becomes 0 and the original exception is rethrown; if this
                // update throws instead, its exception replaces the original.
                using(FixupType command
                        = new FixupType(connection))
                {
                    command.Dgp = id;
                    command.ExecuteNonQuery();
                }
                throw;
            }
        }

        /// <summary>
        /// The IS NULL condition keeps a type that is already stored; only unset rows are changed
        /// to 0.
        /// </summary>
        private class FixupType : DgpCommand
        {
            private const string CommandText = @"
UPDATE DGPS SET DGP_TYPE=0 WHERE ID_DGP=@DGP AND DGP_TYPE IS NULL
";

            internal FixupType(DbConnection connection)
                : base(connection)
            {
                Command.CommandText = CommandText;
                Command.Prepare();
            }

            internal int ExecuteNonQuery()
            {
                return Command.ExecuteNonQuery();
            }
        }

        private class SelectId : DgpCommand
        {
            private const string CommandText = @"
SELECT ID_DGP FROM DGPS WHERE ID_INDEX=@DGP AND ID_PANEL=@PANEL
";
            private readonly DbParameter panel;

            internal SelectId(DbConnection connection)
                : base(connection)
            {
                panel = Command.CreateParameter();
                panel.ParameterName = "@PANEL";
                panel.DbType = DbType.Int32;
                Command.Parameters.Add(panel);
                Command.CommandText = CommandText;
                Command.Prepare();
            }

            internal int Panel
            {
                set { panel.Value = value; }
            }

            internal object ExecuteScalar()
            {
                return Command.ExecuteScalar();
            }
        }

        private class SelectType : DgpCommand
        {
            private const string CommandText = @"
SELECT DGP_TYPE FROM DGPS WHERE ID_DGP=@DGP
";

            internal SelectType(DbConnection connection)
                : base(connection)
            {
                Command.CommandText = CommandText;
                Command.Prepare();
            }

            internal object ExecuteScalar()
            {
                return Command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Writes DeviceType to the row; Upload uses it after its type check passes.
        /// </summary>
        private class UpdateType : DgpCommand
        {
            private const string CommandText = @"
UPDATE DGPS SET DGP_TYPE=@TYPE WHERE ID_DGP=@DGP
";
            private DbParameter type;

            internal UpdateType(DbConnection connection)
                : base(connection)
            {
                type = Command.CreateParameter();
                type.ParameterName = "@TYPE";
                type.DbType = DbType.Int32;
                Command.Parameters.Add(type);
                Command.CommandText = CommandText;
                Command.Prepare();
            }

            internal int Type
            {
                set { type.Value = value; }
            }

            internal int ExecuteNonQuery()
            {
                return Command.ExecuteNonQuery();
            }
        }

        internal void Upload(bool full)
        {
            // ExecuteScalar gives DBNull for a NULL column. It gives null when no row exists, and
            // Convert.ToInt32 turns null into 0, which then faces the type check.
            object current = SelectDgpType();

            // A full upload overwrites the stored type; otherwise a stored type must match this
            // unit, and NULL means not set yet.
            if (!full && (current != DBNull.Value) && Convert.ToInt32(current, CultureInfo.InvariantCulture) != DeviceType)
            {
                Exception ex = new ArgumentException(CultureResources.GetString("SYNCHRONIZATION_ILLEGAL_DGP"));
                ex.Data.Add("DGP Type", DeviceType);
                ex.Data.Add("DGP Version", Version);
                throw ex;
            }

            // The type is written before UploadData runs, so if UploadData throws, the row already
            // carries the new type.
            using(UpdateType command = new UpdateType(DatabaseConnection))
            {
                command.Dgp = dgpId;
                command.Type = DeviceType;
                command.ExecuteNonQuery();
            }

            UploadData();
        }

        internal void Download()
        {
            object current = SelectDgpType();
            // With no stored type the database holds nothing for this unit, so data is taken from
            // the unit instead.
            if (current == DBNull.Value)
            {
                // With a NULL type the check inside Upload(false) passes, so this stores
                // DeviceType and then uploads the unit's data.
                Upload(false);
            }
            else
            {
                // A stored type from another device class stops the download before any data is
                // sent. Example: stored 0 after a failed ValueOf never equals a real DeviceType
                // unless that class uses 0.
                if (Convert.ToInt32(current, CultureInfo.InvariantCulture) != DeviceType)
                {
                    Exception ex = new ArgumentException(CultureResources.GetString("SYNCHRONIZATION_ILLEGAL_DGP"));
                    ex.Data.Add("DGP Type", DeviceType);
                    ex.Data.Add("DGP Version", Version);
                    throw ex;
                }
                DownloadData();
            }
        }

        /// <summary>
        /// Each call creates, prepares and disposes its own command on the shared connection, so
        /// nothing stays open between calls.
        /// </summary>
        private object SelectDgpType()
        {
            using(SelectType command = new SelectType(DatabaseConnection))
            {
                command.Dgp = dgpId;
                return command.ExecuteScalar();
            }
        }

        internal IMessage Send(IMessage message)
        {
            return Send(dgp, message);
        }

        /// <summary>
        /// Sends the shared versionRequest through the checking Send, so connection faults arrive
        /// already wrapped. Any reply id other than exactly "version:response" raises a fault
        /// carrying the id and the full message text.
        /// </summary>
        private static IMessage GetVersion(AtsDgpDevice dgp)
        {
            IMessage response = Send(dgp, versionRequest);
            if (!"version:response".Equals(response.Info.Id))
            {
                Exception ex = new AtsFaultException(CultureResources.GetString("SYNCHRONIZATION_DGP_INVALID_VERSION_RESPONSE"));
                ex.Data.Add("Response", response.Info.Id);
                ex.Data.Add("Received", Utilities.ToString(response));
                throw ex;
            }
            return response;
        }

        /// <summary>
        /// Invalid messages are refused before sending; any send failure is wrapped as a connection
        /// fault with the cause kept.
        /// </summary>
        private static IMessage Send(AtsDgpDevice dgp, IMessage message)
        {
            // Checked before the try block, so this ArgumentException reaches the caller as it is
            // and is not wrapped as a connection fault.
            if (!message.Valid)
            {
                Exception ex = new ArgumentException(CultureResources.GetString("SYNCHRONIZATION_DGP_INVALID_DATA"));
                ex.Data.Add("Data", message.Info.Id);
                ex.Data.Add("Send", Utilities.ShowInvalidMessage(message));
                throw ex;
            }

            try
            {
                return Send(dgp, message, CommandTimeout);
            } catch( Exception e)
            {
                // The inner send's exception, including a final offline fault, is kept as the
                // inner exception.
                throw new AtsFaultException(CultureResources.GetString("SYNCHRONIZATION_DGP_UNABLE_TO_CONNECT"), e);
            }
        }

        private static IMessage Send(AtsDgpDevice device, IMessage message, TimeSpan timeout)
        {
            int attempts = 0;
            IMessage result;
            IAsyncResult asyncResult;
            while (true)
            {
                // A fresh request is started on each attempt, since the failed one has already
                // ended.
                asyncResult = device.BeginSend(message, (int)timeout.TotalMilliseconds, 0, null, null);
                try
                {
                    // The counter is raised before EndSend, so it includes the current attempt.
                    // Example: after the sixth offline fault, attempts is 6, the test 6 > 5 holds
                    // and the fault is rethrown.
                    attempts++;
                    result = device.EndSend(asyncResult);
                } catch(AtsFaultException exception)
                {
                    // Fault code 21 is retried up to five more times, one second apart; any other
                    // fault is thrown at once.
                    if ((exception.Code != (int)AtsFaultCode.DeviceOffline) || (attempts > 5)) throw;
                    // This blocks the calling thread; up to six attempts, each waiting as long as
                    // the timeout, plus five one-second pauses, can keep the caller waiting about
                    // 35 seconds.
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            return result;
        }
    }
}
