using System;
using System.Collections.Generic;
using System.Threading;
using Ace;
using Ace.Ats;
using DL500.Panel.Connection.Dialer.Chiron;

namespace DL500.Panel.Connection.Dialer
{
    /// <summary>
    /// Transfers dialer data from a panel to the database or vice-versa.
    /// </summary>
    internal class DialerTransfer : IDialerTransfer
    {
        /// <summary>
        /// Fault code reported by the panel when the dialer is offline.
        /// </summary>
        private const Int32 FaultOffline = 21;

        /// <summary>
        /// Receives every warning raised by this transfer, after Warning has tagged it with the
        /// dialer index.
        /// </summary>
        private readonly Action<Exception> warnings;
        private readonly System.Data.Common.DbConnection databaseConnection;
        private readonly PanelConnection panelConnection;
        private readonly Int32 dialerIndex;
        /// <summary>
        /// Signalled by Completed. Execute blocks on it until the asynchronous chain ends.
        /// </summary>
        private readonly ManualResetEvent wait = new ManualResetEvent(false);

        /// <summary>
        /// Directory of all supported DGP dialer transfers.
        /// </summary>
        private static readonly IDictionary<Int32, DgpDialerTransferActivator> dgpActivators
            = new Dictionary<Int32, DgpDialerTransferActivator>()
              {
                  { 6, ChironDetector.CreateDgpDialerTransfer }
              };
        /// <summary>
        /// Builds the asynchronous transfer for one DGP dialer kind, or returns null when there is
        /// nothing to transfer.
        /// </summary>
        private delegate IAsyncDialerTransfer DgpDialerTransferActivator(IDialerTransfer dialerTransfer, AtsDgpDevice dgpDevice, String version);

        /// <summary>
        /// Creates a new transfer object.
        /// </summary>
        /// <param name="warnings">The method for processing warnings.</param>
        /// <param name="connection">Database connection</param>
        /// <param name="panel">Panel connection.</param>
        /// <param name="index">Dialer index in the panel.</param>
        internal DialerTransfer(Action<Exception> warnings, System.Data.Common.DbConnection connection,
            PanelConnection panel, Int32 index)
        {
            this.warnings = warnings;
            this.databaseConnection = connection;
            this.panelConnection = panel;
            this.dialerIndex = index;
        }

        #region IDialerTransfer Members

        /// <summary>
        /// Database connection object.
        /// </summary>
        System.Data.Common.DbConnection IDialerTransfer.DatabaseConnection
        {
            get { return this.databaseConnection; }
        }

        /// <summary>
        /// Panel connection.
        /// </summary>
        PanelConnection IDialerTransfer.Panel
        {
            get { return this.panelConnection; }
        }

        /// <summary>
        /// Dialer index.
        /// </summary>
        Int32 IDialerTransfer.DialerIndex
        {
            get { return this.dialerIndex; }
        }

        #endregion

        #region IDialerTransfer Methods

        /// <summary>
        /// Warning notification.
        /// </summary>
        /// <param name="exception">Problem description.</param>
        public void Warning(Exception exception)
        {
            // Data.Add throws if the key already exists, so an exception passed in twice would
            // fail here.
            exception.Data.Add("DIALER Index", this.dialerIndex);
            this.warnings(exception);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs upload synchronization routine.
        /// </summary>
        internal void Upload()
        {
            this.Execute(this.BeginUpload);
        }

        /// <summary>
        /// Performs download synchronization routine.
        /// </summary>
        internal void Download()
        {
            this.Execute(this.BeginDownload);
        }

        #endregion

        #region Execute transfer methods

        /// <summary>
        /// Executes asynchronous transfer using given operation.
        /// </summary>
        /// <param name="continuation">The asynchronous operation.</param>
        private void Execute(Func<IAsyncDialerTransfer, Action> continuation)
        {
            // The continuation chooses upload or download. It is carried through detection and
            // version checks until a DGP transfer object exists.
            var requestCallback = new AsyncCallback((ar) => this.EndDetect(ar, continuation));

            // Reset before sending so that a Set left over from an earlier run cannot release the
            // wait before this transfer finishes.
            this.wait.Reset();

            var requestMessage = this.panelConnection.CreateMessage("select.DL_INFO");
            requestMessage.SetProperty("index", 0, this.dialerIndex);

            this.panelConnection.BeginSend(requestMessage, requestCallback);

            // Blocks the caller until Completed is called. Every path through EndDetect and
            // EndVerifyDgpDialerTransfer ends in Completed, including the catch blocks, so the
            // wait is always released once the send callback runs.
            this.wait.WaitOne(Timeout.Infinite);
        }

        /// <summary>
        /// Process the panel response while trying to detect the dialer.
        /// </summary>
        /// <param name="ar">The asynchronous result.</param>
        /// <param name="continuation">An steps for next command.</param>
        private void EndDetect(IAsyncResult ar, Func<IAsyncDialerTransfer, Action> continuation)
        {
            try
            {
                var responseMessage = this.panelConnection.EndSend(ar);
                // The dialer type decides the route. Built-in and unknown types finish at once
                // with nothing transferred, and only a DGP dialer goes on to version verification.
                var type = (DialerType)((Int32)responseMessage.GetProperty("type", 0, typeof(Int32)));

                switch (type)
                {
                    case DialerType.BuildIn:
                        this.Completed();
                        break;

                    case DialerType.Dgp:
                        var deviceAddress = (Int32)responseMessage.GetProperty("address", 0, typeof(Int32));
                        var deviceVersion = (String)responseMessage.GetProperty("version", 0, typeof(String));

                        this.VerifyDgpDialerTransfer(deviceAddress, deviceVersion, continuation);
                        break;

                    default:
                        this.Completed();
                        break;
                }
            }
            catch (AtsFaultException ex)
            {
                // An offline dialer is an expected state, so fault 21 finishes the transfer
                // quietly. Any other fault is reported as a warning.
                if (ex.Code != DialerTransfer.FaultOffline)
                    this.Warning(ex);

                this.Completed();
            }
            catch (Exception ex)
            {
                this.Warning(ex);

                this.Completed();
            }
        }

        /// <summary>
        /// Prepares the DGP to the version specified verification and then executes it asynchronously.
        /// </summary>
        ///
        /// <param name="dgpIndex">Number of the DGP device in the panel. Starts from 1.</param>
        /// <param name="version">Version of the DGP.</param>
        /// <param name="continuation">An steps for next command.</param>
        private void VerifyDgpDialerTransfer(Int32 dgpIndex, String version, Func<IAsyncDialerTransfer, Action> continuation)
        {
            var dgpDevice = this.panelConnection.CreateDgpDevice(dgpIndex);

            var requestCallback = new AsyncCallback((ar) => this.EndVerifyDgpDialerTransfer(ar, dgpDevice, version, continuation));

            var requestMessage = Protocols.GetAts4000Factory().CreateMessage("version:request-unit");

            // Waits 5000 for each attempt and makes 3 attempts.
            dgpDevice.BeginSend(requestMessage, 5000,
                3, requestCallback, null);
        }

        /// <summary>
        /// Process the DGP response while trying to verify same version of the device.
        /// </summary>
        ///
        /// <param name="ar">The asynchronous result.</param>
        /// <param name="dgpDevice">Object used in communication with DGP.</param>
        /// <param name="version">Version of the DGP.</param>
        /// <param name="continuation">An steps for next command.</param>
        private void EndVerifyDgpDialerTransfer(IAsyncResult ar, AtsDgpDevice dgpDevice, String version, Func<IAsyncDialerTransfer, Action> continuation)
        {
            try
            {
                var responseMessage = dgpDevice.EndSend(ar);

                // Panel vs. DGP hardware version detection.
                var dgpVersion = (String)responseMessage.GetProperty("char", 0, typeof(String));

                // The version the panel reported must match the device's own version exactly
                // (ordinal comparison). Otherwise the transfer stops, and both values are attached
                // to the warning.
                if (!StringComparer.Ordinal.Equals(version, dgpVersion))
                    throw new InvalidOperationException("Hardware configuration mismatch.")
                    {
                        Data = { { "MI", version }, { "LAN", dgpVersion } }
                    };

                DgpDialerTransferActivator activator;
                // The activator is looked up by dialer index, not by version. Only the index
                // listed in dgpActivators, 6, is supported.
                if (!dgpActivators.TryGetValue(this.dialerIndex, out activator))
                    throw new InvalidOperationException("The dialer type is not supported.")
                    {
                        Data = { { "Version", version } }
                    };

                var dialerTransfer = activator(this, dgpDevice, version);

                // If the continuation returns null, or no transfer object was created, the
                // transfer finishes at once. The wait must still be released.
                if (dialerTransfer != null)
                    (continuation(dialerTransfer) ?? this.Completed)();
                else
                    this.Completed();
            }
            catch (Exception ex)
            {
                this.Warning(ex);

                this.Completed();
            }
        }

        /// <summary>
        /// Executes asynchronous dialer uploading.
        /// </summary>
        /// <param name="dialerTransfer">The object used in communication with dialer.</param>
        /// <returns>Next synchronization cycle command.</returns>
        private Action BeginUpload(IAsyncDialerTransfer dialerTransfer)
        {
            // Completed is passed as the final callback so the asynchronous transfer releases the
            // wait when it finishes.
            return dialerTransfer.Upload(this.Completed);
        }

        /// <summary>
        /// Executes asynchronous dialer downloading.
        /// </summary>
        /// <param name="dialerTransfer">The object used in communication with dialer.</param>
        /// <returns>Next synchronization cycle command.</returns>
        private Action BeginDownload(IAsyncDialerTransfer dialerTransfer)
        {
            return dialerTransfer.Download(this.Completed);
        }

        /// <summary>
        /// Completes the <see cref="DialerTransfer">DialerTransfer</see> completed event.
        /// </summary>
        private void Completed()
        {
            this.wait.Set();
        }

        #endregion
    }
}
