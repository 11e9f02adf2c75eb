/*
 * Base for a panel session whose Execute drives a fixed lifecycle: register as the connection's
 * active session, Setup, Login, Run, then an optional results callback, reporting progress 0 and
 * 100 around it. The finally block unwinds only the stages that were reached, in reverse order. It
 * drops the connection when an I/O error, a timeout or a failed logout leaves it unusable.
 * Warnings collected through Warn during the session are raised afterwards as one
 * WarningException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Ace;
using DL500.Api;

namespace DL500.Panel.Connection
{
    internal abstract class PanelSession
    {
        private readonly PanelConnection panelConnection;
        private readonly IProgressIndicator progressIndicator;

        internal PanelSession(PanelConnection panelConnection, IProgressIndicator progressIndicator)
        {
            this.panelConnection = panelConnection;
            // A null indicator is allowed (see PanelConnectionManager): progress then goes nowhere.
            this.progressIndicator = progressIndicator ?? new PanelConnectionManager.DummyProgressIndicator();
        }

        internal PanelConnection Panel
        {
            get { return panelConnection; }
        }

        internal IProgressIndicator ProgressIndicator
        {
            get { return progressIndicator; }
        }

        protected internal abstract void Setup();
        protected internal abstract void Login();
        protected internal abstract void Run();
        protected internal abstract void Cleanup();
        protected internal abstract bool Received(IMessage eventMessage);

        /// <summary>
        /// Warnings are raised only when Execute finishes without an exception propagating.
        /// </summary>
        private readonly List<Exception> warnings = new List<Exception>();

        internal void Warn(Exception exception)
        {
            warnings.Add(exception);
        }

        internal void Execute(ReadSessionResultsDelegate readResultsDelegate)
        {
            // Each flag records that a stage completed, so the finally block undoes exactly what
            // was done. If Setup throws, Cleanup is skipped.
            bool reset = false;
            bool drop = false;
            bool cleanSetup = false;
            bool loggedin = false;

            try
            {

                panelConnection.SetActiveSession(this);
                reset = true;
                progressIndicator.Progress(0, null);
                Setup();
                cleanSetup = true;
                Login();
                loggedin = true;
                Run();
                if (null != readResultsDelegate)
                {
                    readResultsDelegate();
                }
                progressIndicator.Progress(100, null);

            }
            catch (IOException)
            {
                // Only I/O errors and timeouts mark the connection for dropping. Other exceptions
                // propagate with the connection kept.
                drop = true;
                throw;
            }
            catch (TimeoutException)
            {
                drop = true;
                throw;
            }
            finally
            {

                if (loggedin)
                {
                    try
                    {
                        panelConnection.Logout();
                    }
                    catch (Exception)
                    {
                        // A failed logout is swallowed so cleanup continues, but the connection is
                        // then treated as broken.
                        drop = true;
                    }
                }

                if (cleanSetup)
                {
                    Cleanup();
                }

                if (reset)
                {
                    panelConnection.RemoveActiveSession(this);
                }

                // Dropping happens after the session is removed, and the connection state is then
                // set to disconnected through SimulateConnectionState.
                if (drop)
                {
                    panelConnection.DropConnection();
                    panelConnection.SimulateConnectionState(false);
                }
            }

            if (0 < warnings.Count)
            {
                // All warnings go into one exception, with the whole list attached through its
                // Data dictionary.
                Exception ex = new WarningException("WARNING");
                ex.Data.Add("TODO", warnings);
                throw ex;
            }
        }

        internal delegate void ReadSessionResultsDelegate();
    }
}
