/*
 * Wraps a PanelConnectionManager that it creates in the constructor and disposes in Close, and
 * exposes its panel operations through IActiveSystemControl. Long-running work such as
 * synchronization, user transfer, log reading and reports is wrapped in a ProgressStartDelegate.
 * That delegate runs on a caller-supplied progress indicator, or inside a ProgressDialog titled
 * with a localized, panel-numbered string when none is given. InteractiveConnect repeats
 * connection attempts, consulting the migration callback and converting the database through
 * IDBEditor when a panel does not match. The first PIN set for each panel is remembered so
 * RestoreInitialUser can reapply it later.
 */
namespace DL500GUI.Api
{
  using System;
  using System.Collections.Generic;

  using DL500.Api;
  using DL500.Panel.Connection;

  internal class ActiveSystemControl : IActiveSystemControl
  {
    /// <summary>
    /// Owned by this instance; every panel operation is forwarded to it, and Close disposes it.
    /// </summary>
    private readonly PanelConnectionManager systemControl;
    /// <summary>
    /// May be null, in which case InteractiveConnect gives up on the first IncorrectPanelException
    /// instead of offering migration.
    /// </summary>
    private readonly MigrationRequiredDelegate migrationRequired;
    /// <summary>
    /// Panel index to the first PIN code passed to SetUser for that panel; later SetUser calls do
    /// not overwrite it.
    /// </summary>
    private readonly IDictionary<int, string> initialUsers = new Dictionary<int, string>();

    internal ActiveSystemControl(
      System.Data.Common.DbConnection connection, int systemId, IApplicationControl control, EventHandler closeAction, MigrationRequiredDelegate migrationRequired)
    {
      // The manager is given this wrapper as its owner. A non-null close handler is wrapped so it
      // is always invoked with this ActiveSystemControl as sender and EventArgs.Empty, whatever
      // the manager passes; a null handler stays null.
      systemControl = new PanelConnectionManager(this, connection, systemId, control, closeAction != null ? (sender, ea) => closeAction(this, EventArgs.Empty) : (EventHandler) null);
      this.migrationRequired = migrationRequired;
    }

    /// <summary>
    /// Subscriptions go straight to the manager's event, so handlers receive whatever sender and
    /// arguments the manager raises.
    /// </summary>
    internal event EventHandler<PanelStateChangedEventArgs> OnPanelStateChanged
    {
      add { systemControl.OnPanelStateChanged += value; }
      remove { systemControl.OnPanelStateChanged -= value; }
    }

    /// <summary>
    /// Does nothing if SetUser was never called for this panel.
    /// </summary>
    public void RestoreInitialUser(int panel)
    {
      if (initialUsers.ContainsKey(panel))
      {
        systemControl.SetUser(panel, initialUsers[panel]);
      }
    }

    public void Close()
    {
      systemControl.Dispose();
    }

    public void Connect(int panel, object connection, int timeout, int retries)
    {
      systemControl.Connect(panel, connection, timeout, retries);
    }

    /// <summary>
    /// Returns true once Connect succeeds. Each IncorrectPanelException asks the migration
    /// callback; false from the callback, or no callback, ends with false. A non-empty hash key
    /// from the callback makes the editor convert the panel's data, and then the connection is
    /// tried again.
    /// </summary>
    public bool InteractiveConnect(int panel, object connection, int timeout, int retries, IDBEditor dbEditor)
    {
      var hashKey = string.Empty;

      // Only a successful connect, a declined migration or an exception other than
      // IncorrectPanelException leaves this loop.
      while (true)
      {
        try
        {
          Connect(panel, connection, timeout, retries);
          break;
        }
        catch (IncorrectPanelException ex)
        {
          if (migrationRequired == null || !migrationRequired(ex, panel, out hashKey))
          {
            return false;
          }

          // An empty key still retries the connection, just without converting first.
          if (hashKey != string.Empty)
          {
            dbEditor.Convert(panel, hashKey);
          }
      }
    }

      return true;
    }

    public void Disconnect(int panel)
    {
      systemControl.Disconnect(panel);
    }

    /// <summary>
    /// The panel's user is set before the PIN is recorded, so a failing SetUser leaves nothing
    /// saved for restoration.
    /// </summary>
    public void SetUser(int panel, string pinCode)
    {
      systemControl.SetUser(panel, pinCode);

      // Save for later restoration.
      if (!initialUsers.ContainsKey(panel))
      {
        initialUsers[panel] = pinCode;
      }
    }

    /// <summary>
    /// With no indicator, the result is whatever ProgressDialog.Run reports. With one, the work
    /// runs directly on it, exceptions propagate, and true is returned. Master is checked against
    /// the two known values only on the dialog path.
    /// </summary>
    public bool Synchronize(int panel, SynchronizeMaster master, IProgressIndicator progressIndicator, bool full)
    {
      ProgressStartDelegate theStart = pi => systemControl.Synchronize(panel, master, pi, full);

      if (progressIndicator == null)
      {
        string title;

        switch (master)
        {
          case SynchronizeMaster.Database:
            title = DL500.Config.CultureResources.Format("SYNCHRONIZATION_DATABASE_PANEL", panel);
            break;
          case SynchronizeMaster.Panel:
            title = DL500.Config.CultureResources.Format("SYNCHRONIZATION_PANEL_DATABASE", panel);
            break;
          default:
            // Unknown master values are rejected before any dialog or synchronization starts.
            throw new ArgumentException("master");
        }

        return ProgressDialog.Run(title, theStart);
      }

      theStart(progressIndicator);

      return true;
    }


    /// <summary>
    /// Same dialog-or-direct pattern as Synchronize, but the dialog's result is discarded and
    /// nothing is returned.
    /// </summary>
    public void TransferUsersData(int panel, SynchronizeMaster master, IProgressIndicator progressIndicator)
    {
      ProgressStartDelegate theStart = pi => systemControl.TransferUsersData(panel, master, pi);

      if (progressIndicator == null)
      {
        string title;

        switch (master)
        {
          case SynchronizeMaster.Database:
            title = DL500.Config.CultureResources.Format("TRANSFERING_USERS_FROM_DATABASE_TO_PANEL", panel);
            break;
          case SynchronizeMaster.Panel:
            title = DL500.Config.CultureResources.Format("TRANSFERING_USERS_FROM_PANEL_TO_DATABASE", panel);
            break;
          default:
            throw new ArgumentException("master");
        }

        ProgressDialog.Run(title, theStart);
        return;
      }

      theStart(progressIndicator);
    }

    /// <summary>
    /// Runs the log read in a dialog titled with the panel number, or directly on the supplied
    /// indicator.
    /// </summary>
    public void ReadLogEvents(int panel, IProgressIndicator progressIndicator)
    {
      ProgressStartDelegate theStart = pi => systemControl.ReadLogEvents(panel, pi);

      if (progressIndicator == null)
      {
        ProgressDialog.Run(
        DL500.Config.CultureResources.Format("READING_EVENT_LOG_FROM_PANEL", panel),
          theStart);
        return;
      }

      theStart(progressIndicator);
    }

    public void SetupEncryptionKey(int panel, object keyMaterial)
    {
      systemControl.SetupEncryptionKey(panel, keyMaterial);
    }

    public void ChangeEncryptionKey(int panel, int keyCounter, string key1, string key2, string key3, string key4)
    {
      systemControl.ChangeEncryptionKey(panel, keyCounter, key1, key2, key3, key4);
    }

    public void StartCommandAndControl(int panel, IPanelStatusObserver observer)
    {
      systemControl.StartCommandAndControl(panel, observer);
    }

    public void StopCommandAndControl(int panel)
    {
      systemControl.StopCommandAndControl(panel);
    }

    public T BeginControl<T>(int panel, params int[] areas) where T : IPanelControl
    {
      return systemControl.BeginControl<T>(panel, areas);
    }

    public T BeginControl<T>(int panel, params string[] privileges) where T : IPanelControl
    {
      return systemControl.BeginControl<T>(panel, privileges);
    }

    public void RequestStatus(int panel, int deviceType, int[] indexes)
    {
      systemControl.RequestStatus(panel, deviceType, indexes);
    }

    /// <summary>
    /// Builds one synchronization delegate per panel and hands them all to MultiPanelProgressDlg.
    /// panelListFull must contain every key of panelList, or the indexer throws before any panel
    /// starts.
    /// </summary>
    public void SynchronizeMultiPanelsParalel(Dictionary<int, SynchronizeMaster> panelList, Dictionary<int, bool> panelListFull, DL500GUI.Reflection.UpdatePanelLanguage UpdatePanelLanguageFun, bool ignoreLang)
    {
      var panelList2 = new Dictionary<int, ProgressStartDelegate>();

      foreach (var panel in panelList)
      {
        panelList2.Add(panel.Key, CreateSyncDelegate(panel.Key, panel.Value, panelListFull[panel.Key]));
      }

      MultiPanelProgressDlg.Run(panelList2, UpdatePanelLanguageFun, ignoreLang);
    }

    /// <summary>
    /// Each returned delegate captures its own key, master and full flag, so every panel
    /// synchronizes with its own settings.
    /// </summary>
    private ProgressStartDelegate CreateSyncDelegate(int key, SynchronizeMaster value, bool full)
    {
      return progressIndicator => systemControl.Synchronize(key, value, progressIndicator, full);
    }

    /// <summary>
    /// Synchronizes panels one after another, always as non-full. progressIndicator is indexed in
    /// the dictionary's enumeration order, so it needs at least as many entries as panelList. A
    /// null entry means that panel gets its own ProgressDialog. Failures reported as
    /// ProgressDialogException are written to a log file and do not stop the remaining panels.
    /// </summary>
    public void SynchronizeMultiPanels(Dictionary<int, SynchronizeMaster> panelList, IProgressIndicator[] progressIndicator)
    {
      var i = 0;
      System.IO.TextWriter log = null;
      // The log lives in the user's Personal folder; StreamWriter replaces any earlier log from a
      // previous run.
      var file = string.Format("{0}\\synchronization_log.txt", System.Environment.GetFolderPath(Environment.SpecialFolder.Personal));

      ProgressStartDelegate synchronize;

      foreach (var item in panelList)
      {
        try
        {
          // Take care to save a copy of item.
          var item2 = item;
          // Uses the copy, so the delegate sees this iteration's key and master even if it runs
          // later.
          synchronize = pi => systemControl.Synchronize(item2.Key, item2.Value, pi, false);

          string title;

          if (progressIndicator[i] == null)
          {
            switch (item.Value)
            {
              case SynchronizeMaster.Database:
                title = DL500.Config.CultureResources.Format("SYNCHRONIZATION_DATABASE_PANEL", item.Key);
                break;
              case SynchronizeMaster.Panel:
                title = DL500.Config.CultureResources.Format("SYNCHRONIZATION_PANEL_DATABASE", item.Key);
                break;
              default:
                throw new ArgumentException("master");
            }
            // Both branches advance i before synchronization can throw, so after a failure the
            // next panel still uses its own indicator slot.
            i++;
            ProgressDialog.Run(title, synchronize);


          }
          else
          {

            synchronize(progressIndicator[i++]);
          }

        }
        catch (ProgressDialogException ex)
        {
          // The file is created only on the first failure, so a run with no failures leaves any
          // earlier log untouched.
          if (log == null)
          {
            log = new System.IO.StreamWriter(file);
          }

          var incorrectPanelException = ex.InnerException as IncorrectPanelException;
          var incorrectPanelConfigException = ex.InnerException as IncorrectPanelConfigException;

          // Example: if panel 3 fails with a mismatch whose Model and SerialNumber are set, the
          // log gets a blank line, a timestamped SYNC_FAILED header for 3, the PANEL_DIFFERENT
          // line and two lines starting with "-" naming those two fields.
          if (incorrectPanelException != null)
          {
            log.WriteLine();
            log.WriteLine(string.Format("{0} {1} {2}:", System.DateTime.Now, DL500.Config.CultureResources.GetString("SYNC_FAILED"), item.Key));
            log.WriteLine(DL500.Config.CultureResources.GetString("PANEL_DIFFERENT"));

            if (incorrectPanelException.Model != null)
            {
              log.WriteLine(string.Format("-{0}", DL500.Config.CultureResources.GetString("PANEL_MODEL_NAME")));
            }

            if (incorrectPanelException.FirmwareVersion != null)
            {
              log.WriteLine(string.Format("-{0}", DL500.Config.CultureResources.GetString("FIRMWARE_VER_NAME")));
            }

            if (incorrectPanelException.SerialNumber != null)
            {
              log.WriteLine(string.Format("-{0}", DL500.Config.CultureResources.GetString("SERIAL_NUMBER")));
            }

            if (incorrectPanelException.Language != null)
            {
              log.WriteLine(string.Format("-{0}", DL500.Config.CultureResources.GetString("USER_LANGUAGE_NAME")));
            }
          }
          else if (incorrectPanelConfigException != null)
          {
            log.WriteLine();
            log.WriteLine(string.Format("{0} {1} {2}:", System.DateTime.Now, DL500.Config.CultureResources.GetString("SYNC_FAILED"), item.Key));
            log.WriteLine(DL500.Config.CultureResources.GetString("SYNC_READONLY_DATA"));
          }
          else
          {
            log.WriteLine();
            log.WriteLine(string.Format("{0} {1} {2}:", System.DateTime.Now, DL500.Config.CultureResources.GetString("SYNC_FAILED"), item.Key));
            log.WriteLine(ex.InnerException.Message);
          }
        }
      }

      // Closing flushes the entries before the file is opened with its associated application for
      // the user to read.
      if (log != null)
      {
        log.Close();
        System.Diagnostics.Process.Start(file);
      }
    }

    internal void AddPanel(int index)
    {
      systemControl.AddPanel(index);
    }

    internal void RefreshPanel(int index)
    {
      systemControl.RefreshPanel(index);
    }

    internal void RemovePanel(int index)
    {
      systemControl.RemovePanel(index);
    }

    internal string GetPanelVersion(int panel)
    {
      return systemControl.GetPanelVersion(panel);
    }

    internal DL500.Utilities.AtsTimeZoneInfo GetPanelTimeZone(int panel)
    {
      return systemControl.GetPanelTimeZone(panel);
    }

    /// <summary>
    /// The report is captured from inside the dialog's delegate; it stays null unless that delegate
    /// runs and assigns it.
    /// </summary>
    internal System.Collections.Generic.IList<DL500.Panel.Connection.Synchronization.SynchronizeReport> SynchronizeReport(int panel)
    {
      System.Collections.Generic.IList<DL500.Panel.Connection.Synchronization.SynchronizeReport> result = null;

      ProgressDialog.Run(
        DL500.Config.CultureResources.Format("SYNCHRONIZATION_REPORT_PROGRESS_TITLE", panel),
        progressIndicator => {
          result = systemControl.SynchronizeReport(panel, progressIndicator);
        });
      return result;
    }
  }
}
