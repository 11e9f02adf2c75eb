using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace DL500.Utilities
{
    /// <summary>
    /// A list of integers written as text: items separated by commas, each a number or an
    /// inclusive range "first-last"; for example "1-3,7" holds 1, 2, 3 and 7.
    /// </summary>
    public class IntegerCollection : IEnumerable<int>
    {
        private readonly List<KeyValuePair<int, int>> ranges = new List<KeyValuePair<int, int>>();

        public IntegerCollection(string text)
        {
            foreach (string item in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int dash = item.IndexOf('-');
                int first = Parse(dash < 0 ? item : item.Substring(0, dash));
                int last = dash < 0 ? first : Parse(item.Substring(dash + 1));
                ranges.Add(new KeyValuePair<int, int>(first, last));
                TotalCount += last - first + 1;
            }
        }

        /// <summary>
        /// Number of integers the collection holds.
        /// </summary>
        public int TotalCount { get; private set; }

        public IEnumerator<int> GetEnumerator()
        {
            foreach (var range in ranges)
            {
                for (int i = range.Key; i <= range.Value; i++)
                    yield return i;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static int Parse(string number)
        {
            return int.Parse(number.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
