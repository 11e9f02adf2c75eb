using System.Threading;

namespace DL500.Utilities
{
    /// <summary>
    /// A reference that threads read, write and swap atomically.
    /// </summary>
    /// <typeparam name="T">Type of the referenced object.</typeparam>
    public class Atomic<T> where T : class
    {
        private T value;

        public T Value
        {
            get { return Volatile.Read(ref value); }
            set { Volatile.Write(ref this.value, value); }
        }

        /// <summary>
        /// Stores value only when the current value is the same object as expected.
        /// </summary>
        /// <returns>True when value was stored.</returns>
        public bool CompareAndSet(T expected, T value)
        {
            return Interlocked.CompareExchange(ref this.value, value, expected) == expected;
        }
    }
}
