/*
 * Moves wireless DGP configuration between the database tables WDGP_GENERAL, WDGP_ZONE and
 * WDGP_FOB and the property messages exchanged through Send. DownloadData builds a
 * "wireless-dgp:record" message from the subclass's LoadData plus the zone and fob rows, rederives
 * the multi-zone and reserved-zone flags, sends it and requires a "wireless-dgp:record-ack" reply.
 * UploadData requests the record and deletes this device's rows. It then lets the subclass insert
 * its general row before zone and fob rows are inserted from the message properties.
 * AdvancedWirelessDgp adds the general-row commands and the hours/minutes supervision-time
 * conversion, and Ats1234 maps that general row for its model. A wrong reply id throws
 * AtsFaultException, while single zone or fob insert failures go to Warnings and the loop goes on.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using Ace;
using Ace.Ats;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Dgp {
    /// <summary>
    /// Base for wireless DGP transfers: it owns the zone and fob tables and both transfer
    /// directions, and leaves the device-wide general data to LoadData and UploadData(IMessage) in
    /// subclasses.
    /// </summary>
    internal abstract class WirelessDgp : DgpTransfer {
        internal WirelessDgp(Action<Exception> warnings, DbConnection connection, int dgpId, AtsDgpDevice dgp, IMessage version) : base(warnings, connection, dgpId, dgp, version) {}
        /// <summary>
        /// Zone slots run 1 to 32 inclusive. Both AdjustMultiReservedFlags and UploadZones walk
        /// every slot and treat a null "id-zone." property as an empty slot.
        /// </summary>
        private const int MinimumZoneIndex = 1;
        private const int MaximumZoneIndex = 32;
        /// <summary>
        /// Fob slots run 1 to 16 inclusive and are walked by ForEachFob and UploadFobs. A null
        /// "id-fob." property means the slot is empty.
        /// </summary>
        private const int MinimumFobIndex = 1;
        private const int MaximumFobIndex = 16;

        /// <summary>
        /// DownloadData calls LoadData first, before zones and fobs are added. UploadData(IMessage)
        /// is called after this device's general, zone and fob rows were deleted, and must write
        /// the general row from the received record.
        /// </summary>
        internal abstract void LoadData(IMessage message);
        internal abstract void UploadData(IMessage message);

        #region Common database loading & saving

        #region Input messages

        /// <summary>
        /// One shared request message, created once for the type and sent by every UploadData call
        /// to ask the device for its "wireless-dgp:record".
        /// </summary>
        private static readonly IMessage configRequest = MessageFactory.CreateMessage(string.Intern("wireless-dgp:request"));

        internal class DeviceCommand : DgpCommand {
            internal DeviceCommand(DbConnection connection) : base(connection) {
                _index = Command.CreateParameter();
                _index.ParameterName = string.Intern("@INDEX");
                _index.DbType = System.Data.DbType.Int32;
                Command.Parameters.Add(_index);
            }
            private readonly DbParameter _index;
            internal int Index { set { _index.Value = value; } }
            internal int ExecuteNonQuery() {
                return Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads every zone row of the device given by Dgp, with no ORDER BY. OPTIONS is coalesced
        /// to 0, so GetInt32 on it never meets a NULL.
        /// </summary>
        private sealed class SelectZones : DgpCommand {
            private const string CommandText =
@"
SELECT
    ID_INDEX, SENSOR_TYPE, SENSOR_ID, SUPERVISION_FLAG, MULTIZONE, RESERVED_ZONE, COALESCE(OPTIONS,0) AS OPTIONS
FROM
    WDGP_ZONE
WHERE
    ID_DGP=@DGP
";
            internal SelectZones(DbConnection connection) : base(connection) {
                Command.CommandText = CommandText;
                Command.Prepare();
            }
            internal DbDataReader ExecuteReader() {
                return Command.ExecuteReader();
            }
        }

        /// <summary>
        /// Calls action once for each fob slot from 1 to 16 inclusive, in ascending order.
        /// </summary>
        protected internal static void ForEachFob(Action<int> action) {
            for (int idx = MinimumFobIndex; idx <= MaximumFobIndex; ++idx) {
                action(idx);
            }
        }

        /// <summary>
        /// Reads every fob row of the device. BS1_VALUE and BS2_VALUE may be NULL, and
        /// SetupFobButton checks them with IsDBNull before reading.
        /// </summary>
        private sealed class SelectFobs : DgpCommand {
            private const string CommandText =
@"
SELECT
    ID_INDEX, SENSOR_ID, BS1_TYPE, BS1_VALUE, BS2_TYPE, BS2_VALUE
FROM
    WDGP_FOB
WHERE
    ID_DGP=@DGP
";
            internal SelectFobs(DbConnection connection) : base(connection) {
                Command.CommandText = CommandText;
                Command.Prepare();
            }
            internal DbDataReader ExecuteReader() {
                return Command.ExecuteReader();
            }
        }

        /// <summary>
        /// Fills a new record in a fixed order: subclass general data, then zones (whose multi and
        /// reserved flags are redone at the end), then fobs. It sends the record and checks the
        /// reply id.
        /// </summary>
        protected internal override void DownloadData() {
            var data = MessageFactory.CreateMessage(string.Intern("wireless-dgp:record"));
            LoadData(data);
            LoadZones(data);
            LoadFobs(data);
            var response = Send(data);
            // Any reply other than the ack throws, with the reply id and its text form attached to
            // Data under "Response" and "Received".
            if (!string.Intern("wireless-dgp:record-ack").Equals(response.Info.Id)) {
                var ex = new AtsFaultException("Invalid response for DGP data request.");
                ex.Data.Add("Response", response.Info.Id);
                ex.Data.Add("Received", Utilities.ToString(response));
                throw ex;
            }
        }

        /// <summary>
        /// Writes one fob button's type and value properties, named prefix + "-type-fob." +
        /// fobIndex and so on. It returns true when the button's value counts as defective, meaning
        /// NULL, zero or a NONE button type.
        /// </summary>
        private static bool SetupFobButton(IMessage message, DbDataReader reader, string prefix, int fobIndex, int typeIndex, int valueIndex) {

            // Starts out as defective, so a NULL value column stays defective. A read value clears
            // the flag unless it is 0.
            var config_value_defective = true;

            int? value = null;
            if (!reader.IsDBNull(valueIndex)) {
                value = reader.GetInt32(valueIndex);
                config_value_defective = value == 0;
            }

            var typeProperty = prefix + "-type-fob." + fobIndex;
            var typeValue = reader.GetInt32(typeIndex);
            // Type 0 writes the value under "-user-fob.", type 1 under "-output-fob.". For
            // example, type 1 with value 0 writes output-fob 0 and returns true.
            switch (typeValue) {
                case 0 /* FobButtonType.USER */:
                    message.SetProperty(typeProperty, 0, typeValue);
                    message.SetProperty(prefix + "-user-fob." + fobIndex, 0, value);
                    break;
                case 1 /* FobButtonType.OUTPUT */:
                    message.SetProperty(typeProperty, 0, typeValue);
                    message.SetProperty(prefix + "-output-fob." + fobIndex, 0, value);
                    break;
                // A NONE button is written as type 0 with a null user value. On upload, type 0
                // reads that null user value, and UploadFobs stores type 2 again.
                case 2 /* FobButtonType.NONE */:
                    config_value_defective = true;
                    message.SetProperty(typeProperty, 0, 0);
                    message.SetProperty(prefix + "-user-fob." + fobIndex, 0, (int?)null);
                    break;
                // An unknown button type throws out of LoadFobs and DownloadData, before anything
                // is sent.
                default:
                    throw new ArgumentException("Invalid " + prefix + " type for fob " + fobIndex);
            }
            return config_value_defective;
        }

        /// <summary>
        /// Copies each zone row into "id-zone.", "type-zone." and "supervision-zone." properties
        /// keyed by its ID_INDEX. It then recomputes the multi and reserved flags over the whole
        /// message.
        /// </summary>
        private void LoadZones(IMessage message) {
            using (var command = new SelectZones(DatabaseConnection)) {
                command.Dgp = Id;
                using (var reader = command.ExecuteReader()) {
                    var idIndex = reader.GetOrdinal("ID_INDEX");
                    var sensorIndex = reader.GetOrdinal("SENSOR_ID");
                    var typeIndex = reader.GetOrdinal("SENSOR_TYPE");
                    var supervisionIndex = reader.GetOrdinal("SUPERVISION_FLAG");
                    reader.GetOrdinal("MULTIZONE");
                    reader.GetOrdinal("RESERVED_ZONE");
                    var optionsIndex = reader.GetOrdinal("OPTIONS");
                    // Every loaded zone first gets false multi and reserved flags. Only
                    // AdjustMultiReservedFlags sets any of them to true.
                    while (reader.Read()) {
                        var index = reader.GetInt32(idIndex);
                        message.SetProperty("id-zone." + index, 0, reader.GetInt32(sensorIndex));
                        message.SetProperty("type-zone." + index, 0, reader.GetInt32(typeIndex));
                        message.SetProperty("supervision-zone." + index, 0, reader.GetInt32(supervisionIndex));
                        message.SetProperty("multi-zone." + index, 0, false); // Multi-zone flag ignored on upload and redefined, so avoiding DGP Protocol exception!
                        message.SetProperty("reserved-zone." + index, 0, false); // Reserved zone flag ignored on upload and redefined, so avoiding DGP Protocol exception!
                        // Option is used by ATS8600 door contacts. SAMComm used the configuration value directly, so the raw configuration database values are properly mapped to the DGP protocol's:
                        // 0 = closed circuit, 1 = open circuit, 2 = short circuit
                        var optionsPropertyName = "options." + index;
                        // The options property is written only when the message's status for it is
                        // not Unknown. Otherwise the OPTIONS column is read but left unused.
                        if (message.GetPropertyStatus(optionsPropertyName, 0) != PropertyStatus.Unknown)
                            message.SetProperty(optionsPropertyName, 0, reader.GetInt32(optionsIndex));
                    }
                }
            }
            // Must run after all rows are loaded, because it scans the message's zone properties
            // slot by slot rather than the rows.
            AdjustMultiReservedFlags(message);
        }

        /// <summary>
        /// Marks runs of adjacent zones that share both sensor id and type. The first zone of a run
        /// becomes multi-zone and each later zone becomes reserved. Zones that are not in a run
        /// keep the false flags that LoadZones set.
        /// </summary>
        private void AdjustMultiReservedFlags(IMessage message) {

            // MULTI/RESERVED FLAG ADJUSTMENTS:
            // DGP protocol expects adjacent zones of the same type to define continuous
            // range of sensor IDs. SAMComm ignored multi bit completely, which may have
            // caused all sorts of faults, but became a real problem
            // with 16 zone devices. To to workaround the problem, configuration changes 
            // has been accepted through SAMComm. It's time to fix things once and for all!
            // Multi-flags and reserved flags are redefined based on the actual configuration
            // data. This should make the uploaded configuration reasonable.

            int sensorType = -1;
            int sensorId = -1;
            bool multiDefined = false;            

            // Trace: zones 1–3 have id 5 and type 2, and zone 4 has id 7. Zone 1 starts tracking.
            // Zone 2 matches, so multi-zone.1 and reserved-zone.2 become true. Zone 3 sets
            // reserved-zone.3. Zone 4 starts a new run.
            for (var zone = 1; zone <= MaximumZoneIndex; ++zone) {

                // An empty slot clears the tracked id and type, so equal zones separated by a gap
                // start separate runs.
                var id = (int?)message.GetProperty("id-zone." + zone, 0, typeof(int));
                if (id == null) {

                    // Unused slot...
                    sensorType = -1;
                    sensorId = -1;
                    multiDefined = false;

                } else {

                    // Sensor has an ID. Let's see where we continue...
                    var type = (int)message.GetProperty("type-zone." + zone, 0, typeof(int));

                    // Only a change of id or type ends a run, so two neighbours with the same id
                    // but different types are not joined.
                    if (sensorId != id.Value || sensorType != type) {

                        // IDs and types don't match, so we reset the zone defaults.
                        sensorType = type;
                        sensorId = id.Value;
                        multiDefined = false;

                    } else {

                        // Hit! This zone may be multi-zone. For the first multi-zone we mark the previous zone multi
                        // and all the others reserved:
                        if (!multiDefined) {
                            message.SetProperty("multi-zone." + (zone - 1), 0, true);
                            multiDefined = true;
                        }
                        message.SetProperty("reserved-zone." + zone, 0, true);
                    }
                }
            }
        }

        /// <summary>
        /// Copies each fob row into "id-fob." and both button property sets. It calls
        /// FobConfigCorrection for that fob only when both buttons are defective.
        /// </summary>
        private void LoadFobs(IMessage message) {
            using (var command = new SelectFobs(DatabaseConnection)) {
                command.Dgp = Id;
                using (var reader = command.ExecuteReader()) {
                    var idIndex = reader.GetOrdinal("ID_INDEX");
                    var sensorIndex = reader.GetOrdinal("SENSOR_ID");
                    var type1Index = reader.GetOrdinal("BS1_TYPE");
                    var value1Index = reader.GetOrdinal("BS1_VALUE");
                    var type2Index = reader.GetOrdinal("BS2_TYPE");
                    var value2Index = reader.GetOrdinal("BS2_VALUE");
                    while (reader.Read()) {
                        var index = reader.GetInt32(idIndex);
                        message.SetProperty("id-fob." + index, 0, reader.GetInt32(sensorIndex));
                        var config1Defective = SetupFobButton(message, reader, "bs1", index, type1Index, value1Index);
                        var config2Defective = SetupFobButton(message, reader, "bs2", index, type2Index, value2Index);
                        // A fob with just one defective button is sent as loaded. The hook runs
                        // only when both SetupFobButton calls returned true.
                        if(config1Defective)
                            if(config2Defective) {

                                // What to do when both buttons are defective...
                                FobConfigCorrection(message, index);
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing here. Overrides can adjust the fob's properties in the message before it is
        /// sent.
        /// </summary>
        protected internal virtual void FobConfigCorrection(IMessage message, int fobIndex) {
        }

        private sealed class InsertZone : DeviceCommand {
            internal InsertZone(DbConnection connection) : base(connection) {
                _id = Command.CreateParameter();
                _type = Command.CreateParameter();
                _reserved = Command.CreateParameter();
                _multi = Command.CreateParameter();
                _supervision = Command.CreateParameter();
                _options = Command.CreateParameter();
                _id.ParameterName = string.Intern("@ID");
                _type.ParameterName = string.Intern("@TYPE");
                _reserved.ParameterName = string.Intern("@RESERVED");
                _multi.ParameterName = string.Intern("@MULTI");
                _supervision.ParameterName = string.Intern("@SUPERVISION");
                _options.ParameterName = string.Intern("@OPTIONS");

                _id.DbType = System.Data.DbType.Int32;
                _type.DbType = System.Data.DbType.Int32;
                _reserved.DbType = System.Data.DbType.Boolean;
                _multi.DbType = System.Data.DbType.Boolean;
                _supervision.DbType = System.Data.DbType.Int32;
                _options.DbType = System.Data.DbType.Int32;

                Command.Parameters.Add(_id);
                Command.Parameters.Add(_type);
                Command.Parameters.Add(_reserved);
                Command.Parameters.Add(_multi);
                Command.Parameters.Add(_supervision);
                Command.Parameters.Add(_options);

                Command.CommandText = CommandText;
                Command.Prepare();
            }

            private const string CommandText =
@"
INSERT INTO WDGP_ZONE (ID_DGP, ID_INDEX, SENSOR_TYPE, SENSOR_ID, SUPERVISION_FLAG, MULTIZONE, RESERVED_ZONE, OPTIONS) VALUES (@DGP, @INDEX, @TYPE, @ID, @SUPERVISION, @MULTI, @RESERVED, @OPTIONS)
";
            private readonly DbParameter _id;
            internal int Id { set { _id.Value = value; } }

            private readonly DbParameter _type;
            internal int Type { set { _type.Value = value; } }

            private readonly DbParameter _reserved;
            internal bool Reserved { set { _reserved.Value = value; } }

            private readonly DbParameter _multi;
            internal bool Multi { set { _multi.Value = value; } }

            private readonly DbParameter _supervision;
            internal int Supervision { set { _supervision.Value = value; } }

            private readonly DbParameter _options;
            internal int Options { set { _options.Value = value; } }
        }

        /// <summary>
        /// Insert for one WDGP_FOB row, with SENSOR_TYPE fixed in the SQL text. The button values
        /// are nullable while the button types are always given.
        /// </summary>
        private sealed class InsertFob : DeviceCommand {
            internal InsertFob(DbConnection connection) : base(connection) {
                _id = Command.CreateParameter();
                _type1 = Command.CreateParameter();
                _type2 = Command.CreateParameter();
                _value1 = Command.CreateParameter();
                _value2 = Command.CreateParameter();
                _id.ParameterName = string.Intern("@ID");
                _type1.ParameterName = string.Intern("@TYPE1");
                _type2.ParameterName = string.Intern("@TYPE2");
                _value1.ParameterName = string.Intern("@VALUE1");
                _value2.ParameterName = string.Intern("@VALUE2");

                _id.DbType = System.Data.DbType.Int32;
                _type1.DbType = System.Data.DbType.Int32;
                _type2.DbType = System.Data.DbType.Int32;
                _value1.DbType = System.Data.DbType.Int32;
                _value2.DbType = System.Data.DbType.Int32;

                Command.Parameters.Add(_id);
                Command.Parameters.Add(_type1);
                Command.Parameters.Add(_type2);
                Command.Parameters.Add(_value1);
                Command.Parameters.Add(_value2);

                Command.CommandText = CommandText;
                Command.Prepare();
            }
            private const string CommandText =
@"
INSERT INTO WDGP_FOB (ID_DGP, ID_INDEX, SENSOR_TYPE, SENSOR_ID, BS1_TYPE, BS2_TYPE, BS1_VALUE, BS2_VALUE) VALUES (@DGP, @INDEX, 15, @ID, @TYPE1, @TYPE2, @VALUE1, @VALUE2)
";
            private readonly DbParameter _id;
            internal int Id { set { _id.Value = value; } }

            private readonly DbParameter _type1;
            internal int Type1 { set { _type1.Value = value; } }

            private readonly DbParameter _type2;
            internal int Type2 { set { _type2.Value = value; } }

            private readonly DbParameter _value1;
            /// <summary>
            /// A null value is stored as DBNull, so the column becomes NULL instead of keeping the
            /// previous row's value.
            /// </summary>
            internal int? Value1 { set { _value1.Value = value.HasValue ? value : (object)DBNull.Value; } }

            private readonly DbParameter _value2;
            internal int? Value2 { set { _value2.Value = value.HasValue ? value : (object)DBNull.Value; } }
        }

        private sealed class DeleteData : DgpCommand {
            private const string CommandText =
@"
DELETE FROM WDGP_GENERAL WHERE ID_DGP=@DGP
";
            private const string ZoneCommandText = "DELETE FROM WDGP_ZONE WHERE ID_DGP=@DGP";
            private const string FobCommandText = "DELETE FROM WDGP_FOB WHERE ID_DGP=@DGP";
            internal DeleteData(DbConnection connection) : base(connection) {
                Command.CommandText = CommandText;
                Command.Prepare();
            }
            /// <summary>
            /// Deletes zones, then fobs, then the general row, and leaves the general-row text in
            /// place for the next call. It returns the total count, for example 3 zones + 2 fobs +
            /// 1 general row = 6.
            /// </summary>
            internal int ExecuteNonQuery() {
                Command.CommandText = ZoneCommandText;
                var count = Command.ExecuteNonQuery();
                Command.CommandText = FobCommandText;
                count += Command.ExecuteNonQuery();
                Command.CommandText = CommandText;
                return count + Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Fetches the device's record and refuses any reply that is not "wireless-dgp:record",
        /// throwing before any row is touched.
        /// </summary>
        protected internal override void UploadData() {
            var data = Send(configRequest);
            if (!string.Intern("wireless-dgp:record").Equals(data.Info.Id)) {
                var ex = new AtsFaultException("Invalid response for DGP data request.");
                ex.Data.Add("Response", data.Info.Id);
                ex.Data.Add("Received", Utilities.ToString(data));
                throw ex;
            }

            // The zone, fob and general rows of this device are deleted here before the new rows
            // are inserted.
            using (var command = new DeleteData(DatabaseConnection)) {
                command.Dgp = Id;
                command.ExecuteNonQuery();
            }

            // The subclass writes the general row first, then zones and fobs are inserted. All
            // three read the same received message.
            UploadData(data);
            UploadZones(data);
            UploadFobs(data);
        }

        /// <summary>
        /// Inserts one row for each zone slot that has an id, taking type, flags, supervision and
        /// options from the message. A failed insert is reported and the remaining slots are still
        /// handled.
        /// </summary>
        private void UploadZones(IMessage message) {
            using (var command = new InsertZone(DatabaseConnection)) {
                command.Dgp = Id;
                for (int index = MinimumZoneIndex; index <= MaximumZoneIndex; ++index) {
                    var id = (int?)message.GetProperty("id-zone." + index, 0, typeof(int));
                    if (id == null)
                        continue;
                    command.Index = index;
                    command.Id = id.Value;
                    var typeProperty = "type-zone." + index;
                    var typeStatus = message.GetPropertyStatus(typeProperty, 0);
                    // A type that fell back to a fault default leaves the zone out of the database
                    // altogether, with a warning naming the zone and sensor id.
                    if (typeStatus == PropertyStatus.FaultDefault) {
                        // Zone unused, because type is defaulted and broken. This usually happens on 1x16-DGP when non-standard ID is defined:
                        var ex = new Exception("Removing wireless zone with broken configuration data.");
                        ex.Data.Add("Zone", index);
                        ex.Data.Add("Sensor ID", id);
                        Warnings(ex);
                        continue;
                    }
                    command.Type = (int)message.GetProperty(typeProperty, 0, typeof(int));
                    command.Multi = (bool)message.GetProperty("multi-zone." + index, 0, typeof(bool));
                    command.Reserved = (bool)message.GetProperty("reserved-zone." + index, 0, typeof(bool));
                    command.Supervision = (int)message.GetProperty("supervision-zone." + index, 0, typeof(int));
                    // Options default to 0. The options property is read only when its status is
                    // Available, so a missing value never throws here.
                    command.Options = 0;
                    var optionsPropertyName = "options." + index;
                    if (message.GetPropertyStatus(optionsPropertyName, 0) == PropertyStatus.Available)
                        command.Options = (int)message.GetProperty(optionsPropertyName, 0, typeof(int));
                    // The exception gets the zone number in Data and is passed to Warnings instead
                    // of ending the upload.
                    try {
                        command.ExecuteNonQuery();
                    } catch (Exception ex) {
                        ex.Data.Add("Zone", index);
                        Warnings(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one row for each fob slot that has an id. The value property for each button is
        /// picked by its type, and failures are reported for each fob.
        /// </summary>
        private void UploadFobs(IMessage message) {
            using (var command = new InsertFob(DatabaseConnection)) {
                command.Dgp = Id;

                for (int index = MinimumFobIndex; index <= MaximumFobIndex; ++index) {
                    var id = (int?)message.GetProperty("id-fob." + index, 0, typeof(int));
                    if (id == null)
                        continue;
                    var type1 = (int)message.GetProperty("bs1-type-fob." + index, 0, typeof(int));
                    var type2 = (int)message.GetProperty("bs2-type-fob." + index, 0, typeof(int));
                    // Type 0 reads the user value; any other type reads the output value.
                    int? value1 = (int?)message.GetProperty((type1 == 0 ? "bs1-user-fob." : "bs1-output-fob.") + index, 0, typeof(int));
                    int? value2 = (int?)message.GetProperty((type2 == 0 ? "bs2-user-fob." : "bs2-output-fob.") + index, 0, typeof(int));
                    command.Index = index;
                    command.Id = id.Value;
                    // A missing value turns the stored type into 2, which the loader maps back to
                    // a NONE button.
                    command.Type1 = value1 == null ? 2 : type1; // No button assigned
                    command.Type2 = value2 == null ? 2 : type2; // No button assigned
                    command.Value1 = value1;
                    command.Value2 = value2;
                    // Only this fob's insert is lost on error. Its slot number goes into Data
                    // before Warnings is called.
                    try {
                        command.ExecuteNonQuery();
                    } catch (Exception ex) {
                        ex.Data.Add("Fob", index);
                        Warnings(ex);
                    }
                }
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Adds what advanced wireless DGPs share: commands for the WDGP_GENERAL row, and supervision
    /// times kept as total minutes in the database but as hours and minutes in messages.
    /// </summary>
    internal abstract class AdvancedWirelessDgp : WirelessDgp {
        internal AdvancedWirelessDgp(Action<Exception> warnings, DbConnection connection, int dgpId, AtsDgpDevice dgp, IMessage version) : base(warnings, connection, dgpId, dgp, version) {
        }

        /// <summary>
        /// Splits a total in minutes into whole hours and the rest: 150 gives 2 and 30, and 1920
        /// gives 32 and 0.
        /// </summary>
        protected internal static void SetupSupervisionTime(IMessage message, int value, string hoursProperty, string minutesProperty) {
            message.SetProperty(hoursProperty, 0, value / MinutesPerHour);
            message.SetProperty(minutesProperty, 0, value % MinutesPerHour);
        }

        /// <summary>
        /// Reads the device's general row. RF_JAMMING is coalesced to 0 for rows where that column
        /// is NULL.
        /// </summary>
        protected class SelectData : DgpCommand {
            private const string CommandText =
@"
SELECT
    G.DGP_MODE, G.BACK_TAMPER, G.REDUCED_SENSITIVITY, G.LONG_SUPERVISION, G.SHORT_SUPERVISION, G.SMOKE_SUPERVISION, COALESCE(G.RF_JAMMING,0) AS RF_JAMMING
FROM WDGP_GENERAL G
WHERE G.ID_DGP=@DGP
";
            internal SelectData(DbConnection connection) : base(connection) {
                Command.CommandText = CommandText;
                Command.Prepare();
            }
            internal DbDataReader ExecuteReader() {
                return Command.ExecuteReader();
            }
        }

        /// <summary>
        /// Inserts the device's WDGP_GENERAL row. Each setter writes its parameter; RF_JAMMING
        /// stays DBNull unless DisableJamming is set.
        /// </summary>
        protected class InsertData : DgpCommand {
            private readonly DbParameter mode;
            private readonly DbParameter tamper;
            private readonly DbParameter sensitivity;
            private readonly DbParameter longSupervision;
            private readonly DbParameter shortSupervision;
            private readonly DbParameter smokeSupervision;
            private readonly DbParameter disableJamming;

            internal InsertData(DbConnection connection) : base(connection) {
                mode = Command.CreateParameter();
                tamper = Command.CreateParameter();
                sensitivity = Command.CreateParameter();
                longSupervision = Command.CreateParameter();
                shortSupervision = Command.CreateParameter();
                smokeSupervision = Command.CreateParameter();
                disableJamming = Command.CreateParameter();

                mode.ParameterName = "@MODE";
                tamper.ParameterName = "@TAMPER";
                sensitivity.ParameterName = "@SENSITIVITY";
                longSupervision.ParameterName = "@LONG_SUPERVISION";
                shortSupervision.ParameterName = "@SHORT_SUPERVISION";
                smokeSupervision.ParameterName = "@SMOKE_SUPERVISION";
                disableJamming.ParameterName = "@RF_JAMMING";

                mode.DbType = System.Data.DbType.Int32;
                tamper.DbType = System.Data.DbType.Boolean;
                sensitivity.DbType = System.Data.DbType.Boolean;
                shortSupervision.DbType = System.Data.DbType.Int32;
                longSupervision.DbType = System.Data.DbType.Int32;
                smokeSupervision.DbType = System.Data.DbType.Int32;
                disableJamming.DbType = System.Data.DbType.Boolean;

                disableJamming.Value = DBNull.Value; // Newly added column may be NULL. Not affecting DL500!

                Command.Parameters.Add(mode);
                Command.Parameters.Add(tamper);
                Command.Parameters.Add(sensitivity);
                Command.Parameters.Add(longSupervision);
                Command.Parameters.Add(shortSupervision);
                Command.Parameters.Add(smokeSupervision);
                Command.Parameters.Add(disableJamming);

                Command.CommandText = CommandText;
                Command.Prepare();
            }

            private const string CommandText =
@"
INSERT INTO WDGP_GENERAL (
    ID_DGP,
    DGP_MODE,
    BACK_TAMPER,
    REDUCED_SENSITIVITY,
    LONG_SUPERVISION,
    SHORT_SUPERVISION,
    SMOKE_SUPERVISION,
    RF_JAMMING
) VALUES (
    @DGP,
    @MODE,
    @TAMPER,
    @SENSITIVITY,
    @LONG_SUPERVISION,
    @SHORT_SUPERVISION,
    @SMOKE_SUPERVISION,
    @RF_JAMMING
)
";

            internal int Mode { set { mode.Value = value; } }
            internal bool Tamper { set { tamper.Value = value; } }
            internal bool Sensitivity { set { sensitivity.Value = value; } }
            internal int LongSupervision { set { longSupervision.Value = value; } }
            internal int ShortSupervision { set { shortSupervision.Value = value; } }
            internal int SmokeSupervision { set { smokeSupervision.Value = value; } }
            internal bool DisableJamming { set { disableJamming.Value = value; } }
            internal int ExecuteNonQuery() {
                return Command.ExecuteNonQuery();
            }
        }

        private const int MinutesPerHour = 60;
        /// <summary>
        /// 32 hours equals 1920 minutes, the upper limit ReadSupervisionTime clamps to.
        /// </summary>
        private const int MaximumTime = 32 * MinutesPerHour; // 2000+ and 9000 series DGP must support 32 hours...

        /// <summary>
        /// Joins hour and minute properties into total minutes, with no check that minutes are
        /// below 60. For example, 33 h 10 min gives 1990, which is clamped to 1920 with a warning.
        /// </summary>
        protected internal int ReadSupervisionTime(IMessage message, string hourProperty, string minuteProperty) {
            var minutes = 0;
            try {
                minutes = (int)message.GetProperty(minuteProperty, 0, typeof(int));
            } catch(Exception ex) {
                minutes = MinutesPerHour - 1;
                Warnings(new WarningException("Unable to read minutes property value. Replacing the value with 59 minutes.", ex));
            }
            var time = (int)message.GetProperty(hourProperty, 0, typeof(int)) * MinutesPerHour + minutes; // The minute value may well exceed 59.
            // Values above the limit are stored as 1920 and a warning is raised. Values below it
            // pass unchanged.
            if (time > MaximumTime) {
                time = MaximumTime;
                Warnings(new WarningException("Too large supervision time trimmed to 32 hours."));
            }
            return time;
        }
    }

    /// <summary>
    /// General-data mapping for the model listed in Known. It fills the shared WDGP_GENERAL columns
    /// through the AdvancedWirelessDgp helpers.
    /// </summary>
    internal class Ats1234 : AdvancedWirelessDgp {
        internal Ats1234(Action<Exception> warnings, DbConnection connection, int dgpId, AtsDgpDevice dgp, IMessage version) : base(warnings, connection, dgpId, dgp, version) {
        }
        internal override int DeviceType => 2;
        /// <summary>
        /// Marks the record as advanced with dgp-type 0, then copies the first WDGP_GENERAL row of
        /// this device into mode, tamper, sensitivity and three supervision times.
        /// </summary>
        internal override void LoadData(IMessage message) {
            message.SetProperty("advanced", 0, true);
            message.SetProperty("dgp-type", 0, 0); // Advanced supports only type 0 DGP, but 1xxx and 2xxx series products had more types which may have been defined to their configurations. :-(

            using (var command = new SelectData(DatabaseConnection)) {
                command.Dgp = Id;
                using (var reader = command.ExecuteReader()) {
                    reader.Read();
                    message.SetProperty("back-tamper", 0, reader.GetBoolean(reader.GetOrdinal("BACK_TAMPER")));
                    message.SetProperty("mode", 0, reader.GetInt32(reader.GetOrdinal("DGP_MODE")));
                    // For long supervision the hours go to "supervision-time", while the other two
                    // times use separate "-hours" properties.
                    SetupSupervisionTime(message, reader.GetInt32(reader.GetOrdinal("LONG_SUPERVISION")), "supervision-time", "long-supervision-minutes");
                    SetupSupervisionTime(message, reader.GetInt32(reader.GetOrdinal("SHORT_SUPERVISION")), "short-supervision-hours", "short-supervision-minutes");
                    SetupSupervisionTime(message, reader.GetInt32(reader.GetOrdinal("SMOKE_SUPERVISION")), "smoke-supervision-hours", "smoke-supervision-minutes");
                    message.SetProperty("sensitivity", 0, reader.GetBoolean(reader.GetOrdinal("REDUCED_SENSITIVITY")));
                }
            }
        }

        /// <summary>
        /// Forces "advanced" and "dgp-type" to the values this class writes, in the received
        /// message only. Then it inserts the general row, with supervision times converted to
        /// clamped minutes.
        /// </summary>
        internal override void UploadData(IMessage message) {
            if (!(bool)message.GetProperty("advanced", 0, typeof(bool)))
                message.SetProperty("advanced", 0, true);
            if ((int)message.GetProperty("dgp-type", 0, typeof(int)) != WirelessType1234)
                message.SetProperty("dgp-type", 0, WirelessType1234);

            using (var command = new InsertData(DatabaseConnection)) {
                command.Dgp = Id;
                command.Mode = (int)message.GetProperty("mode", 0, typeof(int));
                command.Tamper = (bool)message.GetProperty("back-tamper", 0, typeof(bool));
                command.Sensitivity = (bool)message.GetProperty("sensitivity", 0, typeof(bool));
                // Each time goes through ReadSupervisionTime, so bad minute values fall back to 59
                // and totals above 32 hours are clamped.
                command.LongSupervision = ReadSupervisionTime(message, "supervision-time", "long-supervision-minutes");
                command.ShortSupervision = ReadSupervisionTime(message, "short-supervision-hours", "short-supervision-minutes");
                command.SmokeSupervision = ReadSupervisionTime(message, "smoke-supervision-hours", "smoke-supervision-minutes");
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Holds the single model string for this class.
        /// </summary>
        internal static readonly string[] Known = {
            "ATS1234"
        };

        /// <summary>
        /// The DGP type that UploadData writes into the received message, equal to the 0 that
        /// LoadData sends.
        /// </summary>
        private const int WirelessType1234 = 0x00;
    }
}
