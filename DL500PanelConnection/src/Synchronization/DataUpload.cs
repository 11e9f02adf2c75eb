/*
 * Synchronizes one record: runs a program of panel request messages, then writes the results to
 * the database or deletes the record. Each message's condition and property values are evaluated
 * by the SyncEvaluator, and each response is fed back into it so later messages and updates can
 * use it. If the panel reports that the object does not exist, the record's delete commands run
 * instead of the updates. After a successful upload, a follow-up transfer for a DGP, RAS or dialer
 * may run, chosen by the parent's shell kind; its failures only become warnings. The parent is
 * then told the record index was updated.
 */
using System;
using System.Data.Common;
using Ace;
using Ace.Ats;
using DL500.Api;
using DL500.Panel.Connection.Synchronization.Program;
using DL500.Panel.Connection.Dgp;
using DL500.Panel.Connection.Dialer;

namespace DL500.Panel.Connection.Synchronization
    {
    /// <summary>
    /// Represents a data update operation for one record.
    /// </summary>
    class DataUpload : DataTransfer
        {
        /// <summary>
        /// Holds message responses and cached variables shared by the upload, update and delete
        /// steps.
        /// </summary>
        private readonly SyncEvaluator evaluator;
        private readonly SyncUpload program;

        /// <summary>
        /// Construct new update data record.
        /// </summary>
        /// <param name="parent">Synchronization information.</param>
        /// <param name="evaluator">Evaluator.</param>
        /// <param name="program">Upload program.</param>
        internal DataUpload(BlockSynchronizer parent, SyncEvaluator evaluator, SyncUpload program)
            : base(parent)
            {
            // Caches are loaded into the evaluator before anything else, so expressions evaluated
            // later can use them.
            evaluator.LoadVariables(program.Caches);
            this.program = program;
            this.evaluator = evaluator;
            }

        /// <summary>
        /// Gets a value indicating whether this is deleted property block.
        /// </summary>
        /// <value>
        /// Not used.
        /// </value>
        internal override bool Deleted
            {
            get { return false; }
            }

        /// <summary>
        /// Processes data upload.
        /// </summary>
        /// <exception cref="AtsFaultException">Fault from panel.</exception>
        internal override void Process()
            {
            // The flag stays false only when Upload ends with a NoObject fault.
            var hasUpload = false;
            try
                {
                Upload();
                hasUpload = true;
                }
            catch (AtsFaultException exception)
                {
                // Only "no object" means the record is absent. Any other fault propagates, so the
                // parent is not told the record was updated.
                if (exception.Code != (int)AtsFaultCode.NoObject)
                    throw;
                }

            if (hasUpload)
                {
                Update();
                // Follow-up transfers run only after the database update. Each one catches its own
                // exception, adds the record index, and reports it as a warning so the other
                // records still process.
                switch (Parent.Shell)
                    {
                    case SyncShell.None:
                        break;
                    case SyncShell.Dgp:
                        try
                            {
                            var dgp = DgpTransfer.ValueOf(Parent.Warnings, evaluator.DatabaseConnection, Parent.Panel, evaluator.RecordIndex);
                            // Passes true only when the parent's transfer mode is a full upload.
                            dgp.Upload(Parent.TransferMode == DataTransferMode.FullUpload);
                            }
                        catch (Exception exception)
                            {
                            exception.Data.Add("DGP Index", evaluator.RecordIndex);
                            Parent.Warnings(exception);
                            }
                        break;
                    case SyncShell.Ras:
                        try
                            {
                            RasTypeDetector.Detect(Parent.Warnings, evaluator.DatabaseConnection, Parent.Panel, evaluator.RecordIndex);
                            }
                        catch (Exception exception)
                            {
                            exception.Data.Add("RAS Index", evaluator.RecordIndex);
                            Parent.Warnings(exception);
                            }
                        break;
                    case SyncShell.Dialer:
                        try
                            {
                            var dialer = new DialerTransfer(Parent.Warnings, evaluator.DatabaseConnection, Parent.Panel, evaluator.RecordIndex);
                            dialer.Upload();
                            }
                        catch (Exception exception)
                            {
                            exception.Data.Add("DIALER Index", evaluator.RecordIndex);
                            Parent.Warnings(exception);
                            }
                        break;
                    }
                }
            else
                {
                // The panel has no such object, so the record is removed from the database.
                Delete();
                }

            // Reached on both the update path and the delete path.
            Parent.Updated(evaluator.RecordIndex);
            }

        internal override bool DeleteMissing()
            {
            // Always deletes and reports that a delete was done.
            Delete();
            return true;
            }

        /// <summary>
        /// Sends messages.
        /// </summary>
        /// <exception cref="AtsFaultException">Fault from panel.</exception>
        private void Upload()
            {
            // One empty "return.void" response is created on first use and shared by every skipped
            // message.
            IMessage voidResponse = null;

            foreach (var message in this.program.Messages)
                {
                // The condition is evaluated against responses already recorded, so a message can
                // depend on earlier ones.
                var when = (bool)message.When.Eval(this.evaluator);
                if (when)
                    {
                    var request = CreateMessage(message.Name);
                    foreach (var property in message.Properies)
                        request.SetProperty(property.Name, 0, property.Value.Eval(this.evaluator));

                    // Sends the request and waits for the reply before the next message is built.
                    var response = EndSend(BeginSend(request, null));
                    // An invalid response is only reported as a warning. It is still passed to the
                    // evaluator, and the loop goes on.
                    if (!response.Valid)
                        {
                        var exception = new System.ArgumentException("Received response which has invalid status.");
                        exception.Data.Add("request", message.Name);
                        exception.Data.Add("data", Utilities.ToString(request));
                        exception.Data.Add("response", response.Info.Id);
                        exception.Data.Add("status", "INVALID\r\n" + Utilities.ShowInvalidMessage(response));
                        Parent.Warnings(exception);
                        }

                    this.evaluator.UseMessage(message, response);
                    }
                else
                    {
                    // Skipped messages still get a response recorded, so expressions that refer to
                    // them can be evaluated.
                    if (voidResponse == null)
                        voidResponse = CreateMessage("return.void");
                    this.evaluator.UseMessage(message, voidResponse);
                    }
                }
            }

        /// <summary>
        /// Updates database.
        /// </summary>
        private void Update()
            {
            for (var index = 0; index < this.program.Updates.Count; index++)
                {
                var command = this.program.Updates[index];
                // An update without a condition always runs. If the condition throws, the
                // exception is reported with the update's index and that update is skipped.
                if (command.When != null)
                    {
                    try
                        {
                        if (!(bool)command.When.Eval(this.evaluator))
                            continue;
                        }
                    catch (Exception exception)
                        {
                        exception.Data.Add("Info", "Unable to check conditional predicate.");
                        exception.Data.Add("index", index);
                        Parent.Warnings(exception);
                        continue;
                        }
                    }

                // Tries each prepared command in turn and stops at the first one that changes at
                // least one row. For example, if the first affects 0 rows, the second is tried.
                foreach (var declaration in evaluator.PrepareCommand2(command))
                    {
                    evaluator.SetupCommand(declaration, command.Parameters);
                    var rows = declaration.ExecuteNonQuery();
                    if (rows > 0)
                        break;
                    }
                }
            }

        /// <summary>
        /// Deletes the record from the database.
        /// </summary>
        private void Delete()
            {
            // Runs every delete command in order, with no condition.
            foreach (var item in this.program.Deletes)
                {
                var command = this.evaluator.PrepareCommand(item);
                this.evaluator.SetupCommand(command, item.Parameters);
                command.ExecuteNonQuery();
                }
            }
        }
    }
