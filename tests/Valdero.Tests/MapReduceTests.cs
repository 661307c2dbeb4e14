/*
 * Tests the map-reduce file formats and the map-side collector on files in a temporary directory
 * made per test and deleted in Dispose. Write and Read pass typed pairs through SeqWriter and
 * SeqReader. The text tests trace line offsets and custom line separators. The merger test reads
 * raw buffers back through the built-in converters. The collector tests feed pairs, spill and
 * merge them, then read each partition's intermediate file to check order, partitioning and, with
 * a combiner, one summed value per key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valdero.MapReduce;
using Valdero.MapReduce.Common;
using Valdero.MapReduce.Execution;
using Valdero.MapReduce.IO;
using Xunit;

namespace Valdero.Tests
{
    public class MapReduceTests : IDisposable
    {
        /// <summary>
        /// A new directory name per instance; xUnit builds a new instance for each test.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mr-" + Guid.NewGuid().ToString("N"));

        public MapReduceTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Recursive, so spill and intermediate files go with the directory.
            Directory.Delete(dir, true);
        }

        private string F(string name)
        {
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Sums every value of one key and emits the sum once; used as the combiner, where each
        /// word is collected with the value 1.
        /// </summary>
        public class SumReducer : Reducer<string, int>
        {
            protected override void Reduce(IReduceInputEnumerator<int> values)
            {
                int sum = 0;
                while (values.MoveNext())
                {
                    sum += values.Current;
                }
                Emit(sum);
            }
        }

        private static void Write<K, V>(string file, IEnumerable<KeyValuePair<K, V>> pairs)
        {
            SeqWriter w = new SeqWriter(file);
            foreach (var p in pairs)
            {
                w.Append(p.Key, p.Value);
            }
            w.Close();
        }

        private static List<KeyValuePair<K, V>> Read<K, V>(string file)
        {
            var result = new List<KeyValuePair<K, V>>();
            // The reader needs the key and value types to decode each pair.
            SeqReader r = new SeqReader(file, typeof(K), typeof(V));
            while (r.HaxNext())
            {
                result.Add(new KeyValuePair<K, V>((K)r.NextKey(), (V)r.NextValue()));
            }
            r.Close();
            return result;
        }

        private static KeyValuePair<K, V> P<K, V>(K k, V v)
        {
            return new KeyValuePair<K, V>(k, v);
        }

        [Fact]
        public void SeqFile_WriteThenRead_GivesPairsBack()
        {
            // A negative value and long.MaxValue check that the full range comes back.
            var pairs = new[] { P("the", 3L), P("quick", -1L), P("fox", long.MaxValue) };
            Write(F("s"), pairs);

            // The first four bytes are the fixed header the reader requires (872).
            Assert.Equal(new byte[] { 0x53, 0x45, 0x51, 0 }, File.ReadAllBytes(F("s")).Take(4).ToArray());
            Assert.Equal(pairs, Read<string, long>(F("s")));
        }

        [Fact]
        public void SeqReader_FileWithoutHeader_IsRejected()
        {
            File.WriteAllText(F("t"), "plain text\n");

            Assert.Throws<SequenceFileException>(() => new SeqReader(F("t"), typeof(string), typeof(int)));
        }

        [Fact]
        public void TextSeqWriter_LinesReadBackByTextSeqReader()
        {
            // The default separator is a space, as the "a 1" lines below show.
            TextSeqWriter w = new TextSeqWriter(F("t"));
            w.Separator = ',';
            w.Append("a", 1);
            w.Append("b", 2.5);
            w.Close();
            string nl = Environment.NewLine;
            // Each Append writes key, separator, value and Environment.NewLine.
            Assert.Equal("a,1" + nl + "b,2.5" + nl, File.ReadAllText(F("t")));

            var keys = new List<long>();
            Assert.Equal(new[] { "a,1", "b,2.5" }, ReadLines(new TextSeqReader(F("t")), keys));
            // For example, with "\r\n" the second key is 3 + 2 = 5.
            Assert.Equal(new long[] { 0, 3 + nl.Length }, keys);    // each key is its line's byte offset

            // A job's own line separator (Input.NewLine): one read of the file holds every line.
            w = new TextSeqWriter(F("crlf"));
            w.NewLine = "\r\n";
            w.Append("a", 1);
            w.Append("bb", 22);
            w.Append("ccc", 333);
            w.Close();
            TextSeqReader crlf = new TextSeqReader(F("crlf"));
            crlf.NewLine = "\r\n";
            // The reader must be given the same separator the writer used.
            Assert.Equal(new[] { "a 1", "bb 22", "ccc 333" }, ReadLines(crlf));

            // An empty line, a line longer than one read and a last line without a separator.
            string longLine = new string('x', 1200);
            File.WriteAllText(F("lines"), "a\r\n\r\n" + longLine + "\r\nend");
            crlf = new TextSeqReader(F("lines"));
            crlf.NewLine = "\r\n";
            keys.Clear();
            Assert.Equal(new[] { "a", "", longLine, "end" }, ReadLines(crlf, keys));
            // Traced: "a" plus 2 gives 3; the empty line ends at 5; 1200 characters plus 2 reach
            // 1207. The last line is returned without a separator.
            Assert.Equal(new long[] { 0, 3, 5, 1207 }, keys);

            // A three-character separator, with a read of 512 characters ending one past it.
            File.WriteAllText(F("hash"), longLine.Substring(0, 508) + "#|#bc#|#");
            TextSeqReader hash = new TextSeqReader(F("hash"));
            hash.NewLine = "#|#";
            Assert.Equal(new[] { longLine.Substring(0, 508), "bc" }, ReadLines(hash));
        }

        private static List<string> ReadLines(TextSeqReader r, List<long> keys = null)
        {
            var lines = new List<string>();
            while (r.HaxNext())
            {
                // Each key is a long, the line's offset.
                long key = Assert.IsType<long>(r.NextKey());
                if (keys != null)
                {
                    keys.Add(key);
                }
                lines.Add((string)r.NextValue());
            }
            r.Close();
            return lines;
        }

        [Fact]
        public void SeqMerger_MergesSortedFilesInKeyOrder()
        {
            Write(F("a"), new[] { P("apple", 1), P("kiwi", 2), P("plum", 3) });
            Write(F("b"), new[] { P("banana", 4), P("kiwi", 5) });
            Write(F("c"), new[] { P("cherry", 6), P("zucchini", 7) });

            // The three inputs are each already sorted by key, and the comparator orders string
            // keys.
            SeqMerger merger = new SeqMerger(new List<string> { F("a"), F("b"), F("c") },
                BuiltInTypeComparatorFactory.GetBuitInTypeComparator(typeof(string)));
            // The enumerator yields raw key and value buffers, decoded here with each type's
            // converter over data, position and length.
            IDictionaryEnumerator e = merger.Merge();
            var keyOf = BuiltInTypeConverterFactory.GetTypeConverter(typeof(string));
            var valueOf = BuiltInTypeConverterFactory.GetTypeConverter(typeof(int));
            var merged = new List<string>();
            while (e.MoveNext())
            {
                BufferInMemory k = (BufferInMemory)e.Key, v = (BufferInMemory)e.Value;
                merged.Add(keyOf(k.Data, k.Position, k.Length) + "=" + valueOf(v.Data, v.Position, v.Length));
            }
            merger.Close();

            // Duplicate keys are both kept: kiwi comes from a and from b, and the order of its two
            // values is not checked.
            Assert.Equal(7, merged.Count);
            Assert.Equal(new[] { "apple", "banana", "cherry", "kiwi", "kiwi", "plum", "zucchini" },
                merged.Select(s => s.Split('=')[0]));
            Assert.Contains("kiwi=2", merged);
            Assert.Contains("kiwi=5", merged);
        }

        [Fact]
        public void MapCollector_SpillsThenMergesOneSortedFilePerPartition()
        {
            // 120000 int pairs over 3 partitions, keys drawn from 0 to 49999 with seed 7, so runs
            // repeat.
            const int n = 120000, parts = 3;
            string task = F("m0");
            var rnd = new Random(7);
            var keys = Enumerable.Range(0, n).Select(i => rnd.Next(0, 50000)).ToList();
            MapCollector c = new MapCollector(task, parts,
                BuiltInTypeComparatorFactory.GetBuitInTypeComparator(typeof(int)), typeof(int), typeof(int), 1);
            foreach (int k in keys)
            {
                c.Collect(k, k * 2);
            }
            // Writes what is left in the buffer as a final spill.
            c.SortAndWriteCollectorBufferToDisk();

            // The 1 MB limit forced a spill during Collect, so each partition has at least two runs.
            Assert.NotNull(MapReduceOutputFile.CheckTempFile(task, 0, 1));
            c.MergeTempFiles();
            // Merging deletes the spill files of this task.
            Assert.Empty(Directory.GetFiles(dir, "m0-*-*"));

            var all = new List<int>();
            for (int p = 0; p < parts; p++)
            {
                var pairs = Read<int, int>(MapReduceOutputFile.GetIntermediateFile(task, p));
                var pk = pairs.Select(x => x.Key).ToList();
                Assert.Equal(pk.OrderBy(x => x), pk);
                // Int keys land in the partition equal to key modulo the partition count; for
                // example key 7 goes to partition 1.
                Assert.All(pairs, x => Assert.Equal(p, x.Key % parts));
                Assert.All(pairs, x => Assert.Equal(x.Key * 2, x.Value));
                all.AddRange(pk);
            }
            // Across partitions no key is lost or duplicated.
            Assert.Equal(keys.OrderBy(x => x), all.OrderBy(x => x));
        }

        [Fact]
        public void MapCollector_WithCombiner_WritesOneSumPerKey()
        {
            string task = F("m1");
            var words = "the quick brown fox jumps over the lazy dog the end fox".Split(' ');
            MapCollector c = new MapCollector(task, 2,
                BuiltInTypeComparatorFactory.GetBuitInTypeComparator(typeof(string)), typeof(string), typeof(int));
            // With the combiner, counts.Add would throw if any key came out twice.
            c.SetCombiner(new SumReducer());
            foreach (string w in words)
            {
                c.Collect(w, 1);
            }
            c.SortAndWriteCollectorBufferToDisk();
            c.MergeTempFiles();

            var counts = new Dictionary<string, int>();
            for (int p = 0; p < 2; p++)
            {
                // Returns null for a partition that got no keys, which is skipped.
                string file = MapReduceOutputFile.CheckIntermediateFile(task, p);
                if (file != null)
                {
                    foreach (var x in Read<string, int>(file))
                    {
                        counts.Add(x.Key, x.Value);
                    }
                }
            }
            // For example "the" counts 3, "fox" 2 and every other word 1.
            Assert.Equal(words.GroupBy(w => w).ToDictionary(g => g.Key, g => g.Count()), counts);
        }
    }
}
