/*
 * Wraps a DbCommand created from the given connection and exposes it through Command until Dispose
 * is called, after which Command throws ObjectDisposedException. Only an explicit Dispose releases
 * the command, and the finalizer path leaves it untouched.
 */
using System;
using System.Data.Common;

namespace DL500.Panel.Connection.Common {

  internal abstract class BaseSqlCommand : IDisposable {
    private DbCommand command;

    internal BaseSqlCommand(DbConnection connection) {
      command = connection.CreateCommand();
    }

    ~BaseSqlCommand() {
      Dispose(false);
    }

    internal DbCommand Command {
      get {
        // Reads the field once so the null check and the returned value refer to the same
        // reference.
        DbCommand command = this.command;
        if (command == null) {
          throw new ObjectDisposedException("command");
        }
        return command;
      }
    }

    #region Dispose

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool explicitDispose) {
      if (explicitDispose) {
        // Clearing the field before disposing makes a repeated Dispose a no-op and makes Command
        // throw from then on; with false, as from the finalizer, nothing is released.
        DbCommand command = this.command;
        this.command = null;
        if (command != null) {
          command.Dispose();
        }
      }
    }

    #endregion
  }
}
