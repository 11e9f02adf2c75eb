/*
 * Works out which model of RAS device sits at a given index on a panel and records it in the
 * database. Detect first reads the type saved in the RASES table. It then sends a version request
 * to the device and decodes the returned version string into a RasType. When that type differs
 * from the saved one, Detect reports a warning through the callback if a known type is being
 * replaced, then writes the new type back. The saved value has to be read before the device is
 * queried, because it decides both the warning and the update.
 */
namespace DL500.Panel.Connection.Synchronization
{
    using System;
    using System.Data.Common;
    using Ace;
    using Ace.Ats;
    using DL500.Config;

    internal static class RasTypeDetector
    {
        /// <summary>
        /// The warnings callback receives non-fatal problems instead of having them thrown, while
        /// failures of the queries or of the exchange with the device propagate to the caller; the
        /// connection must already be open.
        /// </summary>
        internal static void Detect(Action<Exception> warnings, DbConnection connection, PanelConnection panel, int index)
        {
            //- Retrieve the saved type from the database.
            RasType? savedType = null;
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT [RAS_TYPE] FROM [RASES] WHERE [ID_PANEL]=@PANEL AND [ID_INDEX]=@INDEX";
                AddParameter(command, "@PANEL", panel.PanelId);
                AddParameter(command, "@INDEX", index);
                object value = command.ExecuteScalar();
                // A missing row or a database null leaves savedType null. So does an integer that
                // is not a RasType value, which Enum.IsDefined filters out, and such a type is
                // replaced without a warning.
                if (value != null && !Convert.IsDBNull(value))
                {
                    int intType = Convert.ToInt32(value);
                    if (Enum.IsDefined(typeof(RasType), intType))
                    {
                        savedType = (RasType)intType;
                    }
                }
            }

            //- Request a version message.
            AtsRasDevice device = panel.CreateRasDevice(index);
            // The request waits up to CommandTimeout, 5 seconds or 5000 milliseconds, and EndSend
            // then waits for the result of the send.
            IAsyncResult result = device.BeginSend(versionRequest, (int)(CommandTimeout.TotalMilliseconds), 0, null, null);
            IMessage response = device.EndSend(result);
            // Any reply other than the version response stops detection with a fault that carries,
            // in Data, the reply's identifier and its text form.
            if (!VersionResponseId.Equals(response.Info.Id))
            {
                Exception exception = new AtsFaultException(CultureResources.GetString("SYNCHRONIZATION_RAS_INVALID_VERSION_RESPONSE"));
                exception.Data.Add("Response", response.Info.Id);
                exception.Data.Add("Received", Utilities.ToString(response));
                throw exception;
            }

            // The version string is the char property at position 0 of the response.
            string version = (string)response.GetProperty(VersionStringProperty, 0, typeof(string));
            RasType type = DecodeRasType(version);
            // A null saved type never equals a RasType, so the first detection always stores its
            // result, even when that result is None.
            if (savedType != type)
            {
                // Only a change away from a known type other than None raises a warning; filling
                // in an empty or None entry is silent.
                if (savedType != null && savedType != RasType.None)
                {
                    warnings(new Exception(CultureResources.Format("CHANGING_RAS_TYPE", new object[] { index })));
                }

                //- Store the new type in the database.
                using (DbCommand command = connection.CreateCommand())
                {
                    // This only changes an existing RASES row for the panel and index; no row is
                    // inserted here.
                    command.CommandText = "UPDATE RASES SET RAS_TYPE=@TYPE WHERE ID_PANEL=@PANEL AND ID_INDEX=@INDEX";
                    AddParameter(command, "@PANEL", panel.PanelId);
                    AddParameter(command, "@INDEX", index);
                    AddParameter(command, "@TYPE", (int)type);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Splits a version string such as "RAS1110.V12" at its last dot: the dot at index 7 gives
        /// the model "RAS1110" and the revision "V12", number 12, so the result is Ats1110V09. Any
        /// shape this method cannot read yields None.
        /// </summary>
        private static RasType DecodeRasType(string version)
        {
            int unitIdIndex = version.LastIndexOf('.');
            // A dot that is missing, in first place or in last place leaves no model or no
            // revision, so the string is rejected.
            if (unitIdIndex < 1 || unitIdIndex > version.Length - 2)
            {
                return RasType.None;
            }

            string revision = version.Substring(unitIdIndex + 1);
            if (revision[0] != 'V')
            {
                return RasType.None;
            }

            // Only a V followed by a whole number from 0 to 999 is accepted; "V" alone or "VX1"
            // makes Parse throw FormatException, which yields None.
            int revisionNumber = -1;
            try
            {
                revisionNumber = Int32.Parse(revision.Substring(1));
                if (revisionNumber < 0 || revisionNumber > 999)
                {
                    return RasType.None;
                }
            }
            catch (FormatException)
            {
                return RasType.None;
            }

            string model = version.Substring(0, unitIdIndex);
            switch (model)
            {
                // For these four models, revision 9 or later selects the V09 variant and earlier
                // revisions select the plain one.
                case "RAS1110":
                    if (revisionNumber >= 9)
                    {
                        return RasType.Ats1110V09;
                    }
                    else
                    {
                        return RasType.Ats1110;
                    }
                case "RAS1111":
                    if (revisionNumber >= 9)
                    {
                        return RasType.Ats1111V09;
                    }
                    else
                    {
                        return RasType.Ats1111;
                    }
                case "RAS1116":
                    if (revisionNumber >= 9)
                    {
                        return RasType.Ats1116V09;
                    }
                    else
                    {
                        return RasType.Ats1116;
                    }
                case "RAS1115":
                    if (revisionNumber >= 9)
                    {
                        return RasType.Ats1115V09;
                    }
                    else
                    {
                        return RasType.Ats1115;
                    }
                // The remaining models map to one type regardless of revision, and both TS0870 and
                // ATS1190 map to Ats1190.
                case "ATS1160":
                    return RasType.Ats1160;
                case "ATS1161":
                    return RasType.Ats1161;
                case "TS0870":
                case "ATS1190":
                    return RasType.Ats1190;
                case "ATS1192":
                    return RasType.Ats1192;
                case "RAS1197":
                    return RasType.Ats1197;
                case "RAS1130":
                    return RasType.Ats1130;
                case "RAS1135":
                    return RasType.Ats1135;
                default:
                    return RasType.None;
            }
        }

        /// <summary>
        /// Declares an Int32 parameter and its value; unlike the sync stamp commands, these
        /// commands are not prepared.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, int value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = System.Data.DbType.Int32;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        #region Private data members
        /// <summary>
        /// Identifiers of the request and response messages of the version exchange, and the name
        /// of the property that carries the version string.
        /// </summary>
        private const string VersionRequestId = "version:request-unit";
        private const string VersionResponseId = "version:response";
        private const string VersionStringProperty = "char";

        private static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(5);
        private static readonly IMessageFactory messageFactory = Protocols.GetAts4000Factory();

        /// <summary>
        /// The request message is built once from the ATS4000 factory and reused by every Detect
        /// call.
        /// </summary>
        private static readonly IMessage versionRequest = messageFactory.CreateMessage(VersionRequestId);

        /// <summary>
        /// Each value is the model number times 1000, plus 9 for the V09 variants, so Ats1110 is
        /// 1110000 and Ats1110V09 is 1110009; these integers are what gets written to RAS_TYPE.
        /// </summary>
        enum RasType
        {
            None = 0,
            Ats1110 = ((1110 * 1000)),
            Ats1110V09 = ((1110 * 1000) + (9 * 1)),
            Ats1111 = ((1111 * 1000)),
            Ats1111V09 = ((1111 * 1000) + (9 * 1)),
            Ats1116 = ((1116 * 1000)),
            Ats1116V09 = ((1116 * 1000) + (9 * 1)),
            Ats1115 = ((1115 * 1000)),
            Ats1115V09 = ((1115 * 1000) + (9 * 1)),
            Ats1160 = ((1160 * 1000)),
            Ats1161 = ((1161 * 1000)),
            Ats1190 = ((1190 * 1000)),
            Ats1192 = ((1192 * 1000)),
            Ats1197 = ((1197 * 1000)),
            Ats1130 = ((1130 * 1000)),
            Ats1135 = ((1135 * 1000)),
        }
        #endregion
    }
}
