/*
 * Writes the installation configuration loaded through the panel connection into that panel's row
 * of the PANELS table. Country, language, duress, PIN length and authorization are each bound as
 * Int32 parameters and applied in one UPDATE keyed by the panel id. The task counts as a single
 * progress unit.
 */
using System.Data;
using System.Data.Common;
using DL500.Config;

namespace DL500.Panel.Connection.Common
{
    internal class ProcessTaskStoreInstallationConfig : ProcessTask
    {
        private readonly DbConnection connection;
        private readonly PanelConnection panel;

        internal ProcessTaskStoreInstallationConfig(DbConnection connection, PanelConnection panel)
            : base(1, CultureResources.GetString("PROCESS_TASK_STORE_INSTALLATION_CONFIG"))
        {
            this.connection = connection;
            this.panel = panel;
        }

        internal override void Run()
        {
            IPanelInstallationConfig config = panel.LoadInstallationConfig();
            using(DbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
UPDATE PANELS SET
    SYO_DEFAULTS=@SYO_DEFAULTS,
    SYO_LANG=@SYSO_LANG,
    SYO_DURESS=@SYO_DURESS,
    SYS_PINLENGTH=@SYS_PINLENGTH,
    SYS_AUTHORIZATION=@SYS_AUTHORIZATION
WHERE
    ID_PANEL=@ID_PANEL
";
                // Each name passed here must match a placeholder in the SQL text exactly,
                // including @SYSO_LANG, which fills the SYO_LANG column.
                SetupIntegerParameter(command, "@ID_PANEL", panel.PanelId);
                SetupIntegerParameter(command, "@SYO_DEFAULTS", config.Country);
                SetupIntegerParameter(command, "@SYSO_LANG", config.Language);
                SetupIntegerParameter(command, "@SYO_DURESS", config.Duress);
                SetupIntegerParameter(command, "@SYS_PINLENGTH", config.PinLength);
                SetupIntegerParameter(command, "@SYS_AUTHORIZATION", config.Authorization);
                command.Prepare();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates a fresh Int32-typed parameter on the given command, sets its value and attaches
        /// it to the command's parameter list.
        /// </summary>
        private static void SetupIntegerParameter(DbCommand command, string name, int value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.Int32;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
