/*
 * Checks the MapReduce sort utilities: the two buffer sorters, a subclassed priority queue, and
 * the hash partitioner. SortPairs writes each key and its input index into a deliberately small
 * CollectorBuffer and records each entry's offset and lengths with the sorter. It hands over the
 * buffer only after all writes, then decodes the sorted enumeration back into (key, index) pairs.
 * The theory runs the same checks on QuickSorter and MergeSorter, comparing key order with LINQ
 * and using the indexes to prove each value stayed with its key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valdero.MapReduce.Common;
using Valdero.MapReduce.Utility;
using Xunit;

namespace Valdero.Tests
{
    public class SortTests
    {
        /// <summary>
        /// Exposes the protected heap for testing. LessThan makes it a min-heap on ints, and
        /// ReplaceTop overwrites slot 1, the top, then calls Adjust to restore heap order.
        /// </summary>
        private class IntQueue : PriorityQueue
        {
            public IntQueue(int capacity) { Initialize(capacity); }
            protected override bool LessThan(object l, object r, int li, int ri) { return (int)l < (int)r; }
            public void ReplaceTop(int v) { heap[1] = v; Adjust(); }
        }

        /// <summary>Collects (key, input index) pairs, sorts them, returns them decoded in sorted order.</summary>
        private static List<Tuple<object, int>> SortPairs(bool quick, Type keyType, object[] keys)
        {
            ITypeComparator cmp = BuiltInTypeComparatorFactory.GetBuitInTypeComparator(keyType);
            BufferSorter sorter = quick ? (BufferSorter)new QuickSorter(cmp, keyType) : new MergeSorter(cmp, keyType);
            var buffer = new CollectorBuffer(16, keyType, typeof(int));     // small: the stream must grow
            for (int i = 0; i < keys.Length; i++)
            {
                // The positions before and after PutKey give the key's serialized length; the
                // value length is 4, the size of an int.
                int start = buffer.Position();
                buffer.PutKey(keys[i]);
                sorter.AddKeyValue(start, buffer.Position() - start, 4);
                buffer.PutValue(i);
            }
            sorter.SetBuffer(buffer);                                       // after all writes
            var toKey = BuiltInTypeConverterFactory.GetTypeConverter(keyType);
            var result = new List<Tuple<object, int>>();
            var e = (IDictionaryEnumerator)sorter.Sort();
            while (e.MoveNext())
            {
                BufferInMemory k = (BufferInMemory)e.Key, v = (BufferInMemory)e.Value;
                // Keys are decoded from their data slice by the type's converter; the value is the
                // original input index, read as Int32.
                result.Add(Tuple.Create(toKey(k.Data, k.Position, k.Length), BitConverter.ToInt32(v.Data, v.Position)));
            }
            return result;
        }

        [Theory, InlineData(true), InlineData(false)]
        public void BufferSorters_OrderKeysAndKeepValuesPaired(bool quick)
        {
            var rnd = new Random(11);
            // Seed 11 makes the data repeatable. 1500 draws from the 400 values in [-200, 200) are
            // bound to contain duplicates.
            object[] ints = Enumerable.Range(0, 1500).Select(_ => (object)rnd.Next(-200, 200)).ToArray(); // >1024 entries, duplicates
            var sorted = SortPairs(quick, typeof(int), ints);
            Assert.Equal(ints.OrderBy(x => x), sorted.Select(p => p.Item1));
            // Each key must equal the input key at its paired index, and the indexes must all be
            // distinct, so no value was lost or repeated.
            Assert.All(sorted, p => Assert.Equal(ints[p.Item2], p.Item1));
            Assert.Equal(ints.Length, sorted.Select(p => p.Item2).Distinct().Count());

            object[] words = { "pear", "apple", "ab", "abc", "Zebra", "apple", "a" };
            // Ordinal order puts "Zebra" before every lowercase word and places "a" before "ab"
            // before "abc".
            Assert.Equal(words.Cast<string>().OrderBy(w => w, StringComparer.Ordinal),
                SortPairs(quick, typeof(string), words).Select(p => p.Item1));
            // A sorter that was given no entries returns null from Sort, not an empty enumerator.
            Assert.Null(new MergeSorter(new StringTypeComparator(), typeof(string)).Sort()); // empty
        }

        [Fact]
        public void PriorityQueue_PopsInOrder_RespectsCapacity_AdjustsTop()
        {
            var pq = new IntQueue(5);
            foreach (int v in new[] { 7, 3, 9, 1, 5 }) Assert.True(pq.Insert(v));
            // A sixth insert returns false at capacity 5.
            Assert.False(pq.Insert(0));
            // The top, 1, becomes 8; the popped order 3, 5, 7, 8, 9 shows that Adjust moved it
            // down.
            pq.ReplaceTop(8);                            // top (1) changed in place
            var popped = new List<int>();
            while (pq.Size() > 0) popped.Add((int)pq.Pop());
            Assert.Equal(new[] { 3, 5, 7, 8, 9 }, popped);
            // Pop on an empty queue returns null.
            Assert.Null(pq.Pop());
        }

        [Fact]
        public void HashPartitioner_StableAndInRange()
        {
            var part = new HashPartitioner();
            var seen = new HashSet<int>();
            for (int i = -50; i < 50; i++)
            {
                // The partition depends on the key alone, whatever value is passed. The 100 keys
                // from -50 to 49 must land only in, and cover all of, partitions 0 to 3.
                int p = part.GetPartition(i, null, 4);
                Assert.Equal(p, part.GetPartition(i, "other", 4));
                seen.Add(p);
            }
            Assert.Equal(new[] { 0, 1, 2, 3 }, seen.OrderBy(x => x));
        }
    }
}
