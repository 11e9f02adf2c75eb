namespace DL500.Panel.Connection.Common
{
    /// <summary>
    /// Describes an operation without arguments and result.
    /// </summary>
    internal delegate void OperationDelegate();

    /// <summary>
    /// Describes a handler of progress notifications.
    /// </summary>
    /// <param name="sender">Source of the notification.</param>
    /// <param name="e">Progress information.</param>
    internal delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// Describes a method which provides a value.
    /// </summary>
    /// <returns>The provided value.</returns>
    internal delegate object ValueDelegate();
}
