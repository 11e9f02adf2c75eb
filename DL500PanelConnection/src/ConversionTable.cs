using System;

namespace DL500.Panel.Connection
{
    /// <summary>
    /// Desribes obligatory upload entry
    /// </summary>
    public delegate void Action();
    /// <summary>
    /// Describes method which is able to convert from value
    /// with type A to a value with type R. 
    /// </summary>
    /// <typeparam name="A">Type of argument.</typeparam>
    /// <typeparam name="R">Type of returned value.</typeparam>
    /// <param name="arg">The value to convert.</param>
    /// <returns>Converted value.</returns>
    public delegate R Func<A, R>(A arg);
}
