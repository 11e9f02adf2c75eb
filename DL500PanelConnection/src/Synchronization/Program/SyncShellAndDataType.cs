using System;
using System.Data.Common;
using DL500.Panel.Connection.Common;
using DL500.Api;

namespace DL500.Panel.Connection.Synchronization.Program
{
    /// <summary>
    /// Specifies type of a communication shell.
    /// </summary>
    enum SyncShell
    {
        /// <summary>
        ///     Shell not specified.</summary>
        None,
        /// <summary>
        ///     DGP shell.</summary>
        Dgp,
        /// <summary>
        ///     Remote Application Service.</summary>
        Ras,
        /// <summary>
        ///     Direct connection to a dialer.</summary>
        Dialer
    }

    /// <summary>
    /// Identifies data types for programming data.
    /// </summary>
    enum SyncDataType
    {
        /// <summary>
        ///     Data type not specified.</summary>
        None,
        /// <summary>
        ///     Data are Boolean.</summary>
        Bit,
        /// <summary>
        ///     Data are Integer.</summary>
        Int,
        /// <summary>
        ///     Data are String.</summary>
        Text
    }
}
