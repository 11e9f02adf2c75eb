/*
 * Builds prepared database commands from one or more SQL texts that share a single declared
 * parameter list. A constructor stores the texts and the parameter templates, turning sync
 * parameters into templates if needed, and sorts the templates by name. PrepareCommands later
 * creates one command per text on a given connection, declares every template on it as a typed
 * parameter, and prepares it. No values are assigned here, so callers fill the returned commands'
 * parameters before executing them.
 */
namespace DL500.Panel.Connection.Synchronization.Program
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Diagnostics;

    internal sealed class SyncSqlTemplate
    {
        /// <summary>
        /// SQL texts in the order given; each one becomes one command in PrepareCommands.
        /// </summary>
        private readonly List<string> texts = new List<string>();
        private readonly List<SyncParameterTemplate> parameters = new List<SyncParameterTemplate>();

        internal SyncSqlTemplate(string text, IList<SyncParameterTemplate> parameters)
        {
            this.texts.Add(text);
            this.parameters.AddRange(parameters);
            // Sorting by name, ignoring case, makes the declared parameter order independent of
            // the order of the caller's list, and VerifyParameters sorts the same way so both
            // lists line up index by index.
            this.parameters.Sort(CompareTemplateParameters);
        }

        internal SyncSqlTemplate(IList<string> texts, IList<SyncParameterTemplate> parameters)
        {
            this.texts.AddRange(texts);
            this.parameters.AddRange(parameters);
            this.parameters.Sort(CompareTemplateParameters);
        }

        /// <summary>
        /// Accepts sync parameters and keeps only each one's name and the DataType of its Value,
        /// through ConvertToTemplates.
        /// </summary>
        internal SyncSqlTemplate(string text, IList<SyncParameter> parameters)
            : this(text, ConvertToTemplates(parameters))
        {
        }

        internal SyncSqlTemplate(IList<string> texts, IList<SyncParameter> parameters)
            : this(texts, ConvertToTemplates(parameters))
        {
        }

        [Conditional("DEBUG")]
        internal void VerifyParameters(IList<SyncParameter> parameters)
        {
            List<SyncParameterTemplate> templates = ConvertToTemplates(parameters);
            templates.Sort(CompareTemplateParameters);
            int count = templates.Count;
            for (int i = 0; i < count; i++)
            {
                SyncParameterTemplate thatOne = this.parameters[i];
                SyncParameterTemplate thisOne = templates[i];
            }
        }

        internal DbCommand PrepareCommand(DbConnection databaseConnection)
        {
            // Only the first text's command is returned, so the template must hold at least one
            // text or the indexer throws ArgumentOutOfRangeException.
            return this.PrepareCommands(databaseConnection)[0];
        }

        internal IList<DbCommand> PrepareCommands(DbConnection databaseConnection)
        {
            List<DbCommand> commands = new List<DbCommand>();

            foreach (string text in this.texts)
            {
                DbCommand databaseCommand = databaseConnection.CreateCommand();
                databaseCommand.CommandText = text;
                // Every command gets the full parameter set, even if its text uses only some of
                // the parameters.
                foreach (SyncParameterTemplate parameter in this.parameters)
                {
                    DbParameter databaseParameter = databaseCommand.CreateParameter();
                    databaseParameter.ParameterName = parameter.Name;
                    // Data types other than Bit, Int and Text get no DbType here and keep the
                    // parameter's default.
                    switch (parameter.DataType)
                    {
                        case SyncDataType.Bit:
                            databaseParameter.DbType = System.Data.DbType.Boolean;
                            break;
                        case SyncDataType.Int:
                            // Int maps to Int32, as in the commands built in this program's other
                            // files.
                            databaseParameter.DbType = System.Data.DbType.Int32;
                            break;
                        case SyncDataType.Text:
                            databaseParameter.DbType = System.Data.DbType.String;
                            // A size of 0 leaves Size unset, so only a nonzero template size is
                            // applied to a text parameter.
                            if (parameter.Size != 0)
                            {
                                databaseParameter.Size = parameter.Size;
                            }
                            break;
                    }
                    databaseCommand.Parameters.Add(databaseParameter);
                }
                // Prepare runs after all parameters are declared, so the prepared statement is
                // built with their names, types and sizes.
                databaseCommand.Prepare();

                commands.Add(databaseCommand);
            }

            // Callers get a read-only view, with commands in the same order as the texts.
            return commands.AsReadOnly();
        }

        private static List<SyncParameterTemplate> ConvertToTemplates(IList<SyncParameter> parameters)
        {
            List<SyncParameterTemplate> templates = new List<SyncParameterTemplate>();
            foreach (SyncParameter parameter in parameters)
            {
                templates.Add(new SyncParameterTemplate(parameter.Name, parameter.Value.DataType));
            }
            return templates;
        }

        private static int CompareTemplateParameters(SyncParameterTemplate first, SyncParameterTemplate second)
        {
            // The comparison is ordinal and ignores case, so names such as @Panel and @PANEL sort
            // as equal.
            return StringComparer.OrdinalIgnoreCase.Compare(first.Name, second.Name);
        }
    }
}
