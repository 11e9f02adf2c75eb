using System;
using DL500.Panel.Connection.Common;

namespace DL500.Panel.Connection.Dialer
{
    /// <summary>
    ///     Provides asynchronous upload/download to a build-in dialer.</summary>
    interface IAsyncDialerTransfer
    {
        /// <summary>
        ///     Asynchronous upload to dialer.</summary>
        /// <param name="completed">
        ///     Operations performed after completion of the asynchronous operation which passed in the previous parameter.</param>
        /// <returns>
        ///     Next operation to perform or <see langword="null" />.</returns>
        Action Upload(Action completed);

        /// <summary>
        ///     Asynchronous download from dialer.</summary>
        /// <param name="completed">
        ///     Operations performed after completion of the asynchronous operation which passed in the previous parameter.</param>
        /// <returns>
        ///     Next operation to perform or <see langword="null" />.</returns>
        Action Download(Action completed);
    }
}
