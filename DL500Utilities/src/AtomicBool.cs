using System.Threading;

namespace DL500.Utilities
{
    /// <summary>
    /// A flag that threads read, write and swap atomically.
    /// </summary>
    public class AtomicBool
    {
        private int value;

        public AtomicBool(bool value)
        {
            this.value = value ? 1 : 0;
        }

        public bool Value
        {
            get { return Volatile.Read(ref value) != 0; }
            set { Volatile.Write(ref this.value, value ? 1 : 0); }
        }

        /// <summary>
        /// Stores value and returns the value it replaced.
        /// </summary>
        public bool GetAndSet(bool value)
        {
            return Interlocked.Exchange(ref this.value, value ? 1 : 0) != 0;
        }
    }
}
