/*
 * Covers three utility types. IntegerCollection expands range text into integers, and
 * StatusDeviceData filters device records by their Show flag. Atomic and AtomicBool exchange
 * values only when asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.Utilities
{
    public class CollectionTests
    {
        /// <summary>
        /// Ranges are inclusive and separated by commas. The space in "1-2, 10-11" is accepted, and
        /// empty text gives no elements with TotalCount 0.
        /// </summary>
        [Theory]
        [InlineData("1-3,7", new[] { 1, 2, 3, 7 })]
        [InlineData("5", new[] { 5 })]
        [InlineData("1-2, 10-11", new[] { 1, 2, 10, 11 })]
        [InlineData("", new int[0])]
        public void IntegerCollectionExpandsRanges(string text, int[] expected)
        {
            var collection = new IntegerCollection(text);

            Assert.Equal(expected, collection.ToArray());
            Assert.Equal(expected.Length, collection.TotalCount);
        }

        [Fact]
        public void FilteredDevicesAreTheShownRecords()
        {
            var data = new StatusDeviceData();
            // A StatusDeviceData with no DeviceList assigned gives an empty sequence.
            Assert.Empty(data.GetFilteredDevices);

            data.DeviceList = new List<RecordData>
            {
                new RecordData { Index = 1, Show = true },
                new RecordData { Index = 2, Show = false },
                new RecordData { Index = 257, Show = true }
            };
            // Yields the Index of each record with Show true, in list order; index 2 is dropped.
            Assert.Equal(new[] { 1, 257 }, data.GetFilteredDevices);
        }

        [Fact]
        public void AtomicValuesSwapOnlyAsAsked()
        {
            var first = new Action<Exception>(e => { });
            var atomic = new Atomic<Action<Exception>>();
            // The swap to first succeeds because the value is still null. The next attempt expects
            // null, finds first, and leaves it in place.
            Assert.True(atomic.CompareAndSet(null, first));
            Assert.False(atomic.CompareAndSet(null, e => { }));
            Assert.Same(first, atomic.Value);

            var flag = new AtomicBool(true);
            // GetAndSet returns the previous value: true the first time, false the second.
            Assert.True(flag.GetAndSet(false));
            Assert.False(flag.GetAndSet(false));
            Assert.False(flag.Value);
        }
    }
}
