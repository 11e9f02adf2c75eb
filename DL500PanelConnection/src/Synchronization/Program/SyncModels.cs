/*
 * Holds the immutable description of a synchronization program: blocks, caches, SQL commands,
 * panel messages and parameters. Each constructor copies the lists it receives into private lists
 * and exposes them only as read-only wrappers, so a model cannot change after it is built. A
 * SyncBlock groups caches with its shell, upload and download parts. A SyncDownload pairs a query
 * with delete and update messages. SyncEvaluator reads these models: it keys prepared database
 * commands by a command's SyncSqlTemplate, fills their parameters from SyncParameter values, and
 * turns each SyncCache into per-variable value arrays.
 */
using System;
using System.Collections.Generic;

namespace DL500.Panel.Connection.Synchronization.Program
{
    /// <summary>
    /// Block of synchronizations.
    /// </summary>
    internal sealed class SyncBlock
    {
        private readonly Int32 type;
        private readonly Int32 minimum;
        private readonly Int32 maximum;
        private readonly String stampRequest;
        private readonly String title;
        private readonly SyncShell shell;
        private readonly SyncUpload upload;
        private readonly SyncDownload download;
        private readonly String availableObject;
        private readonly String multidelete;
        /// <summary>
        /// Filled once in the constructor through AddRange, which throws ArgumentNullException if
        /// the caches argument is null.
        /// </summary>
        private readonly List<SyncCache> caches = new List<SyncCache>();

        /// <summary>
        /// Every argument except caches is stored as given, so null strings or parts are kept as
        /// null.
        /// </summary>
        internal SyncBlock(
            IList<SyncCache> caches,
            Int32 type,
            Int32 minimum,
            Int32 maximum,
            String test,
            String title,
            SyncShell shell,
            SyncUpload upload,
            SyncDownload download,
            String availableObject,
            String multidelete
        )
        {
            this.caches.AddRange(caches);

            this.type = type;
            this.minimum = minimum;
            this.maximum = maximum;
            // The argument named test is what the StampRequest property later returns.
            this.stampRequest = test;
            this.title = title;
            this.shell = shell;
            this.upload = upload;
            this.download = download;
            this.availableObject = availableObject;
            this.multidelete = multidelete;
        }

        internal IList<SyncCache> Caches
        {
            // AsReadOnly wraps the private list without copying it; callers can read the caches
            // but cannot add or remove any.
            get { return this.caches.AsReadOnly(); }
        }

        /// <summary>
        /// Kind exposes the numeric type passed to the constructor.
        /// </summary>
        internal Int32 Kind
        {
            get { return this.type; }
        }

        internal Int32 Minimum
        {
            get { return this.minimum; }
        }

        internal Int32 Maximum
        {
            get { return this.maximum; }
        }

        internal String StampRequest
        {
            get { return this.stampRequest; }
        }

        internal String Title
        {
            get { return this.title; }
        }

        internal SyncShell Shell
        {
            get { return this.shell; }
        }

        internal SyncUpload Upload
        {
            get { return this.upload; }
        }

        internal SyncDownload Download
        {
            get { return this.download; }
        }

        internal String Available
        {
            get { return this.availableObject; }
        }

        internal String MultiDelete
        {
            get { return this.multidelete; }
        }
    }

    /// <summary>
    /// Download cache for synchronization.
    /// </summary>
    internal sealed class SyncCache
    {
        private readonly SyncCommand query;
        /// <summary>
        /// A list of pairs rather than a dictionary, so duplicates are kept here.
        /// SyncEvaluator.LoadVariables adds each variable to a dictionary, though, so a repeated
        /// variable throws ArgumentException there.
        /// </summary>
        private readonly List<KeyValuePair<SyncVariable, SyncValue>> variables = new List<KeyValuePair<SyncVariable, SyncValue>>();

        internal SyncCache(
            SyncCommand query,
            IList<KeyValuePair<SyncVariable, SyncValue>> variables
        )
        {
            // SyncEvaluator.LoadVariables executes this query once. For every row read, it
            // evaluates every variable's SyncValue, giving one value per row in each variable's
            // array.
            this.query = query;
            this.variables.AddRange(variables);
        }

        internal SyncCommand Query
        {
            get { return this.query; }
        }

        internal IList<KeyValuePair<SyncVariable, SyncValue>> Variables
        {
            get { return this.variables.AsReadOnly(); }
        }
    }

    /// <summary>
    /// Program.Settings.SQL
    /// </summary>
    internal sealed class SyncCommand
    {
        /// <summary>
        /// SyncEvaluator uses this template as the key of its command cache, so commands with the
        /// same template share one prepared DbCommand. The parameters are applied before each use
        /// through SetupCommand.
        /// </summary>
        private readonly SyncSqlTemplate template;
        private readonly List<SyncParameter> parameters = new List<SyncParameter>();

        internal SyncCommand(SyncSqlTemplate template, IList<SyncParameter> parameters)
        {
            this.template = template;
            this.parameters.AddRange(parameters);
        }

        /// <summary>
        /// Builds the template from the SQL text and the same parameter list that is stored below.
        /// </summary>
        internal SyncCommand(String text, IList<SyncParameter> parameters)
        {
            this.template = new SyncSqlTemplate(text, parameters);
            this.parameters.AddRange(parameters);
        }

        internal SyncSqlTemplate Template
        {
            get { return this.template; }
        }

        internal IList<SyncParameter> Parameters
        {
            get { return this.parameters.AsReadOnly(); }
        }
    }

    /// <summary>
    /// Program.Settings.SQL2
    /// </summary>
    internal sealed class SyncCommand2
    {
        /// <summary>
        /// SyncEvaluator.PrepareCommand2 keys a separate cache by this template; that cache holds a
        /// list of DbCommands for each template rather than a single command.
        /// </summary>
        private readonly SyncSqlTemplate template;
        private readonly List<SyncParameter> parameters = new List<SyncParameter>();
        private readonly SyncValue when;

        internal SyncCommand2(SyncSqlTemplate template, IList<SyncParameter> parameters, SyncValue when)
        {
            this.template = template;
            this.parameters.AddRange(parameters);
            this.when = when;
        }

        /// <summary>
        /// Several SQL texts are combined into one template. The template prepares one DbCommand
        /// list for all of them.
        /// </summary>
        internal SyncCommand2(IList<String> texts, IList<SyncParameter> parameters, SyncValue when)
        {
            this.template = new SyncSqlTemplate(texts, parameters);
            this.parameters.AddRange(parameters);
            this.when = when;
        }

        internal SyncSqlTemplate Template
        {
            get { return this.template; }
        }

        internal IList<SyncParameter> Parameters
        {
            get { return this.parameters.AsReadOnly(); }
        }

        internal SyncValue When
        {
            get { return this.when; }
        }
    }

    /// <summary>
    /// Download synchronization block.
    /// </summary>
    internal sealed class SyncDownload
    {
        private readonly SyncCommand query;
        private readonly List<SyncMessage> deletes = new List<SyncMessage>();
        private readonly List<SyncMessage> updates = new List<SyncMessage>();
        /// <summary>
        /// These caches are kept apart from the block's own caches and are exposed through a
        /// separate property.
        /// </summary>
        private readonly List<SyncCache> caches = new List<SyncCache>();

        internal SyncDownload(
            IList<SyncCache> caches,
            SyncCommand query,
            IList<SyncMessage> deletes,
            IList<SyncMessage> updates)
        {
            this.caches.AddRange(caches);
            this.query = query;
            this.deletes.AddRange(deletes);
            this.updates.AddRange(updates);
        }

        internal IList<SyncCache> Caches
        {
            get { return this.caches.AsReadOnly(); }
        }

        internal SyncCommand Query
        {
            get { return this.query; }
        }

        internal IList<SyncMessage> Deletes
        {
            get { return this.deletes.AsReadOnly(); }
        }

        internal IList<SyncMessage> Updates
        {
            get { return this.updates.AsReadOnly(); }
        }
    }

    /// <summary>
    /// Program.Settings.Message
    /// </summary>
    internal sealed class SyncMessage
    {
        private readonly String name;
        private readonly SyncValue when;
        /// <summary>
        /// Holds the message properties as named parameters; the field and property names are
        /// spelled as they stand.
        /// </summary>
        private readonly List<SyncParameter> properies = new List<SyncParameter>();

        /// <summary>
        /// SyncEvaluator.UseMessage stores a panel response keyed by a SyncMessage instance.
        /// GetResponse returns the stored response for that instance, or the evaluator's current
        /// Response when passed null.
        /// </summary>
        internal SyncMessage(String name, SyncValue when, IList<SyncParameter> properties)
        {
            this.name = name;
            this.when = when;
            this.properies.AddRange(properties);
        }

        internal String Name
        {
            get { return this.name; }
        }

        internal SyncValue When
        {
            get { return this.when; }
        }

        internal IList<SyncParameter> Properies
        {
            get { return this.properies.AsReadOnly(); }
        }
    }

    /// <summary>
    /// Program.Settings.Parameter
    /// </summary>
    internal sealed class SyncParameter
    {
        private readonly String name;
        private readonly SyncValue value;

        /// <summary>
        /// SyncEvaluator.SetupCommand looks up a command parameter by this Name and assigns the
        /// result of Value.Eval, with null replaced by DBNull.Value. The name must therefore match
        /// a parameter that already exists on the prepared command.
        /// </summary>
        internal SyncParameter(String name, SyncValue value)
        {
            this.name = name;
            this.value = value;
        }

        internal String Name
        {
            get { return this.name; }
        }

        internal SyncValue Value
        {
            get { return this.value; }
        }
    }

    /// <summary>
    /// Program.Parameters.Parameter
    /// </summary>
    internal sealed class SyncParameterTemplate
    {
        private readonly String name;
        private readonly SyncDataType type;
        private readonly Int32 size;

        /// <summary>
        /// Delegates to the three-argument constructor with a size of 0.
        /// </summary>
        internal SyncParameterTemplate(String name, SyncDataType type)
            : this(name, type, 0)
        {
            // No operation is required.
        }

        /// <summary>
        /// Stores the name, data type and size without checking them, so a negative size is kept
        /// unchanged.
        /// </summary>
        internal SyncParameterTemplate(String name, SyncDataType type, Int32 size)
        {
            this.name = name;
            this.type = type;
            this.size = size;
        }

        internal String Name
        {
            get { return this.name; }
        }

        internal SyncDataType DataType
        {
            get { return this.type; }
        }

        internal Int32 Size
        {
            get { return this.size; }
        }
    }
}
