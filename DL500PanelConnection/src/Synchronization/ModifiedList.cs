/*
 * Holds one value per record index in a fixed array offset by the minimum, so indexes need not
 * start at zero. The range is fixed at construction.
 */
namespace DL500.Panel.Connection.Synchronization
{
    /// <summary>
    /// One value per record index, for the indexes minimum to maximum inclusive.
    /// </summary>
    internal sealed class ModifiedList<T>
    {
        private readonly int minimum;
        private readonly T[] items;

        internal ModifiedList(int minimum, int maximum)
        {
            this.minimum = minimum;
            // The range is inclusive: a minimum of 5 and a maximum of 8 give 4 slots.
            this.items = new T[maximum - minimum + 1];
        }

        internal ModifiedList(int minimum, int maximum, T initial)
            : this(minimum, maximum)
        {
            for (int i = 0; i < this.items.Length; i++)
            {
                this.items[i] = initial;
            }
        }

        internal int Minimum
        {
            get { return this.minimum; }
        }

        internal int Maximum
        {
            get { return this.minimum + this.items.Length - 1; }
        }

        internal T this[int index]
        {
            // With a minimum of 5, index 5 maps to slot 0. An index outside the range throws
            // IndexOutOfRangeException from the array.
            get { return this.items[index - this.minimum]; }
            set { this.items[index - this.minimum] = value; }
        }
    }
}
