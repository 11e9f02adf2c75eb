/*
 * Moves one standard wireless DGP's general settings between the WDGP_GENERAL table and a panel
 * message. LoadData reads the row for this DGP into the message, and UploadData writes the
 * message's fields back as a new row. The message gives supervision time in whole hours, while the
 * LONG_SUPERVISION column holds minutes, so each direction converts through MinutesPerHour. The
 * "advanced" flag is always false for this device type: LoadData clears it, and UploadData warns
 * and clears it if it arrives set.
 */
using System;
using System.Data.Common;
using DL500.Panel.Connection.Common;
using Ace;
using Ace.Ats;

namespace DL500.Panel.Connection.Dgp
    {
    /// <summary>
    /// Represents standard wireless DGP database.
    /// </summary>
    class StandardWirelessDgp : WirelessDgp
        {
        /// <summary>
        /// Converts between the LONG_SUPERVISION column, in minutes, and the message's
        /// "supervision-time" property, in hours.
        /// </summary>
        private const int MinutesPerHour = 60;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardWirelessDgp" /> class.
        /// </summary>
        /// <param name="warnings">The warnings.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="dgpId">The DGP identifier.</param>
        /// <param name="dgp">The device.</param>
        /// <param name="version">The version.</param>
        internal StandardWirelessDgp(Action<Exception> warnings, DbConnection connection, int dgpId, AtsDgpDevice dgp, IMessage version)
            : base(warnings, connection, dgpId, dgp, version)
            {
            }

        internal override int DeviceType
            {
            get { return 1; }
            }

        internal override void LoadData(IMessage message)
            {
            // A standard wireless DGP has no advanced record, so the flag is always cleared before
            // the standard fields are filled in.
            message.SetProperty("advanced", 0, false);
            using (var command = new SelectData(DatabaseConnection))
                {
                command.Dgp = Id;
                using (var reader = command.ExecuteReader())
                    {
                    // Reads only the first row returned for this DGP id.
                    reader.Read();
                    message.SetProperty("back-tamper", 0, reader.GetBoolean(reader.GetOrdinal("BACK_TAMPER")));
                    message.SetProperty("mode", 0, reader.GetInt32(reader.GetOrdinal("DGP_MODE")));
                    // Stores the whole hours taken from the minutes column. For example, 150
                    // minutes becomes 2 hours, and the leftover 30 minutes is dropped.
                    SetupSupervisionTime(message, reader.GetInt32(reader.GetOrdinal("LONG_SUPERVISION")), "supervision-time");
                    }
                }
            }

        internal override void UploadData(IMessage message)
            {
            // If the message is flagged as advanced, it does not match this device type. The
            // mismatch is reported as a warning with the DGP id, unit and version, and the upload
            // then goes ahead with only the standard fields.
            var supressAdvanced = (bool)message.GetProperty("advanced", 0, typeof(bool));
            if (supressAdvanced)
                {
                var exception = new AtsFaultException("Expected standard wireless DGP data record.");
                exception.Data.Add("DgpId", Id);
                exception.Data.Add("Unit", Unit);
                exception.Data.Add("Version", Version);
                Warnings(exception);
                // Clears the flag so the message matches what LoadData produces for this device.
                message.SetProperty("advanced", 0, false);
                }

            using (var command = new InsertData(DatabaseConnection))
                {
                command.Dgp = Id;
                command.Mode = (int)message.GetProperty("mode", 0, typeof(int));
                command.Tamper = (bool)message.GetProperty("back-tamper", 0, typeof(bool));
                var supervision = (int)message.GetProperty("supervision-time", 0, typeof(int));
                // Converts hours back to minutes for storage. For example, 2 hours is stored as
                // 120. A value loaded as 150 minutes is therefore written back as 120.
                command.Supervision = supervision * MinutesPerHour;
                command.ExecuteNonQuery();
                }
            }

        /// <summary>
        /// Uses integer division, so any part of an hour is dropped.
        /// </summary>
        private static void SetupSupervisionTime(IMessage message, int value, string hoursProperty)
            {
            message.SetProperty(hoursProperty, 0, value / MinutesPerHour);
            }

        /// <summary>
        /// The known device names.
        /// </summary>
        internal static readonly string[] Known = new[]
            {
            "DGP1230"
            };

        /// <summary>
        /// Writes one WDGP_GENERAL row. Only mode, tamper and long supervision get values; the
        /// type, sensitivity, short supervision and smoke supervision columns are written as NULL.
        /// </summary>
        private class InsertData : DgpCommand
            {
            private const string CommandText = @"
INSERT INTO WDGP_GENERAL (
    ID_DGP,
    DGP_MODE,
    BACK_TAMPER,
    DGP_TYPE,
    REDUCED_SENSITIVITY,
    LONG_SUPERVISION,
    SHORT_SUPERVISION,
    SMOKE_SUPERVISION
) VALUES (
    @DGP,
    @MODE,
    @TAMPER,
    NULL,
    NULL,
    @SUPERVISION,
    NULL,
    NULL
)
";

            private readonly DbParameter mode;
            private readonly DbParameter tamper;
            private readonly DbParameter supervision;

            /// <summary>
            /// Creates and types the three value parameters before preparing the command. The
            /// caller sets the DGP id through the inherited Dgp property, and the other values
            /// through the setters below, before each execution.
            /// </summary>
            internal InsertData(DbConnection connection)
                : base(connection)
                {
                this.mode = Command.CreateParameter();
                this.tamper = Command.CreateParameter();
                this.supervision = Command.CreateParameter();

                this.mode.ParameterName = "@MODE";
                this.tamper.ParameterName = "@TAMPER";
                this.supervision.ParameterName = "@SUPERVISION";

                this.mode.DbType = System.Data.DbType.Int32;
                this.tamper.DbType = System.Data.DbType.Boolean;
                this.supervision.DbType = System.Data.DbType.Int32;

                Command.Parameters.Add(this.mode);
                Command.Parameters.Add(this.tamper);
                Command.Parameters.Add(this.supervision);

                Command.CommandText = CommandText;
                // The command is prepared once, so later executions only change parameter values.
                Command.Prepare();
                }

            internal int Mode
                {
                set
                    {
                    this.mode.Value = value;
                    }
                }

            internal bool Tamper
                {
                set
                    {
                    this.tamper.Value = value;
                    }
                }

            internal int Supervision
                {
                set
                    {
                    this.supervision.Value = value;
                    }
                }

            internal int ExecuteNonQuery()
                {
                return Command.ExecuteNonQuery();
                }
            }

        /// <summary>
        /// Reads mode, back tamper and long supervision, in minutes, for the DGP set through the
        /// inherited Dgp property.
        /// </summary>
        private class SelectData : DgpCommand
            {
            private const string CommandText = @"
SELECT
    G.DGP_MODE, G.BACK_TAMPER, G.LONG_SUPERVISION
FROM WDGP_GENERAL G
WHERE G.ID_DGP=@DGP
";
            /// <summary>
            /// Initializes a new instance of the <see cref="SelectData" /> class.
            /// </summary>
            /// <param name="connection">The DB connection.</param>
            internal SelectData(DbConnection connection)
                : base(connection)
                {
                Command.CommandText = CommandText;
                Command.Prepare();
                }

            internal DbDataReader ExecuteReader()
                {
                return Command.ExecuteReader();
                }
            }
        }
    }
