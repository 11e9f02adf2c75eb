/*
 * Checks that the duress, PIN length and authorization values stored for the panel in the PANELS
 * table equal those in the panel's installation configuration. It throws
 * IncorrectPanelConfigException when any of them differ. Country and language are not compared.
 * The task counts as a single progress unit.
 */
using System;
using System.Data;
using System.Data.Common;
using DL500.Config;

namespace DL500.Panel.Connection.Common
{
    internal class ProcessTaskVerifyInstallationConfig : ProcessTask
    {
        private readonly DbConnection connection;
        private readonly PanelConnection panel;

        internal ProcessTaskVerifyInstallationConfig(DbConnection connection, PanelConnection panel)
            : base(1, CultureResources.GetString("PROCESS_TASK_VERIFY_INSTALLATION_CONFIG"))
        {
            this.connection = connection;
            this.panel = panel;
        }

        internal override void Run()
        {
            IPanelInstallationConfig installationConfig = panel.LoadInstallationConfig();
            // After the checks, each variable holds the stored value only when it differs from the
            // panel's value. Null means either that it matched or that the stored column was NULL.
            int? duress = null, pinlen = null, authorization = null;
            // Separates a stored NULL from a match, since both leave the variable null. A NULL
            // never equals the panel's int value under lifted comparison.
            bool nullMismatch = false;
            using(DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT SYO_DURESS, SYS_PINLENGTH, SYS_AUTHORIZATION FROM PANELS WHERE ID_PANEL=@ID_PANEL";
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@ID_PANEL";
                parameter.DbType = DbType.Int32;
                parameter.Value = panel.PanelId;
                command.Parameters.Add(parameter);
                command.Prepare();
                using(DbDataReader reader = command.ExecuteReader())
                {
                    int duressIndex = reader.GetOrdinal("SYO_DURESS");
                    int pinlenIndex = reader.GetOrdinal("SYS_PINLENGTH");
                    int authIndex = reader.GetOrdinal("SYS_AUTHORIZATION");
                    reader.Read();
                    duress = reader.IsDBNull(duressIndex) ? null : new int?(reader.GetInt32(duressIndex));
                    if (duress == installationConfig.Duress) duress = null;
                    else if (duress == null) nullMismatch = true;
                    pinlen = reader.IsDBNull(pinlenIndex) ? null : new int?(reader.GetInt32(pinlenIndex));
                    if (pinlen == installationConfig.PinLength) pinlen = null;
                    else if (pinlen == null) nullMismatch = true;
                    authorization = reader.IsDBNull(authIndex) ? null : new int?(reader.GetInt32(authIndex));
                    if (authorization == installationConfig.Authorization) authorization = null;
                    else if (authorization == null) nullMismatch = true;
                    // For example, stored duress 2, PIN length 4 and authorization 1 against panel
                    // values 2, 6 and 1 leave only pinlen set, so the exception is built with
                    // (null, 4, null).
                    if (nullMismatch || (null != duress) || (null != pinlen) || (null != authorization))
                        throw new IncorrectPanelConfigException(duress, pinlen, authorization);
                }
            }
        }
    }
}
