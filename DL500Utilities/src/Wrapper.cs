namespace DL500.Utilities
{
    /// <summary>
    /// Used anywhere an item needs a custom text representation
    /// </summary>
    /// <typeparam name="T">The type of the underlying item</typeparam>
    public class Wrapper<T>
    {
        /// <summary>
        /// Builds the display text for the wrapped item; ToString calls it each time, so it must
        /// not be null.
        /// </summary>
        public delegate string Formater(T item);

        public Wrapper(T item, Formater format)
        {
            this.item = item;
            this.format = format;
        }

        public T Item
        {
            get { return item; }
        }

        public override string ToString()
        {
            return format(item);
        }

        private readonly Formater format;
        private readonly T item = default(T);
    }
}
