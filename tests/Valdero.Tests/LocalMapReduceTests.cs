/*
 * Runs small word counts through LocalMapReduceApplication on real files and checks the text
 * outputs. Each test writes inputs into ws under a fresh temp directory. Run builds a text-in,
 * text-out MapReduce configuration and waits for the job. Counts turns the partition files into a
 * word-to-count map. Run also asserts that the current directory is back at the temp directory and
 * that nothing besides ws was left in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valdero.Entity;
using Valdero.MapReduce;
using Valdero.MapReduce.Common;
using Valdero.MapReduce.Local;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// Job D: a word count run in-process by LocalMapReduceApplication. The manager runs each task
    /// with the task folder as the current directory, so these tests run in the CurrentDirectory
    /// collection, from a temp directory, with a workspace given relative to it.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class LocalMapReduceTests : IDisposable
    {
        /// <summary>
        /// Restored in Dispose, since the constructor changes the process-wide current directory.
        /// </summary>
        private readonly string oldDir = Environment.CurrentDirectory;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "valdero-local-" + Guid.NewGuid().ToString("N"));

        public LocalMapReduceTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "ws"));
            // Makes the relative workspace ws resolve inside the temp directory.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        public class WordMapper : Mapper<long, string>
        {
            protected override void Map(IMapInput<long, string> input)
            {
                // Empty entries are dropped, so repeated spaces emit no empty word; each word
                // emits the value 1.
                foreach (string w in input.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Emit(w, 1);
                }
            }
        }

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

        /// <summary>Emits how many values reached the reducer for the key.</summary>
        public class ValueCountReducer : Reducer<string, int>
        {
            /// <summary>
            /// Counts how many positive values arrive rather than summing them; with SumReducer as
            /// the combiner, this shows how many combined values the reducer received.
            /// </summary>
            protected override void Reduce(IReduceInputEnumerator<int> values)
            {
                int n = 0;
                while (values.MoveNext())
                {
                    n += values.Current > 0 ? 1 : 0;
                }
                Emit(n);
            }
        }

        public class FailingMapper : Mapper<long, string>
        {
            protected override void Map(IMapInput<long, string> input)
            {
                // Fails on the first line it sees, to check how a map error ends the job.
                throw new InvalidOperationException("bad line: " + input.Value);
            }
        }

        private void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(dir, "ws", name), text);
        }

        /// <summary>
        /// Runs the job with the user's own MapReduce group, as a program would build it: text in
        /// and out, only *.txt files, no LogFile or FetchResults given.
        /// </summary>
        private List<ApplicationEventArgs> Run<M, R, C>(int partitions, bool combiner)
            where M : Valdero.MapReduce.Internal.MapperBase
            where R : Valdero.MapReduce.Internal.ReducerBase
            where C : Valdero.MapReduce.Internal.ReducerBase
        {
            Configuration cfg = new Configuration();
            cfg.Workspace = "ws";
            PropertyGroup mr = new PropertyGroup("MapReduce");
            PropertyGroup input = new PropertyGroup("Input");
            input.Add("Format", "text");
            input.Add("Filter", "*.txt");
            mr.Add(input);
            PropertyGroup output = new PropertyGroup("Output");
            output.Add("Format", "text");
            mr.Add(output);
            cfg["MapReduce"] = mr;
            var app = new LocalMapReduceApplication<M, R, C>(cfg);
            app.Partitions = partitions;
            app.UseCombiner = combiner;
            var events = new List<ApplicationEventArgs>();
            app.InvokeAndWait((s, e) => events.Add(e));
            // Tasks run with their folder as the current directory, so the job must put it back.
            Assert.Equal(dir, Environment.CurrentDirectory);
            // Only ws may remain, so the job must leave no folders or files of its own beside the
            // workspace.
            Assert.Equal(new[] { "ws" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName));
            return events;
        }

        /// <summary>Reads the text outputs; each key must sit in exactly one partition file.</summary>
        private static Dictionary<string, int> Counts(ApplicationEventArgs e, int partitions)
        {
            Assert.Null(e.Exception);
            IList<string> files = (IList<string>)e.Data;
            // One output file per partition, including partitions that got no keys.
            Assert.Equal(partitions, files.Count);
            // Each line is a word, a space and its count; ToDictionary throws on a word seen
            // twice, which is how a key found in two partition files fails the test.
            return files.SelectMany(File.ReadAllLines).Select(l => l.Split(' '))
                .ToDictionary(p => p[0], p => int.Parse(p[1]));
        }

        [Fact]
        public void WordCount_OverTwoFiles_GivesEveryWordItsCount()
        {
            Write("a.txt", "the quick brown fox\njumps over the lazy dog\n");
            Write("b.txt", "the end\nthe fox\n");
            // Left out by the *.txt filter, so its words must not be counted.
            Write("notes.md", "not an input\n");

            // Three partitions with SumReducer also as the combiner; for example, the appears
            // twice in each file, so its expected total is 4.
            var events = Run<WordMapper, SumReducer, SumReducer>(3, true);

            Assert.Single(events);
            var expected = new Dictionary<string, int>
            {
                { "the", 4 }, { "fox", 2 }, { "quick", 1 }, { "brown", 1 }, { "jumps", 1 },
                { "over", 1 }, { "lazy", 1 }, { "dog", 1 }, { "end", 1 },
            };
            Assert.Equal(expected.OrderBy(p => p.Key), Counts(events[0], 3).OrderBy(p => p.Key));
        }

        [Fact]
        public void Combiner_SumsEachMapTaskOutputBeforeTheReduce()
        {
            Write("a.txt", "the fox the\nthe\n");
            Write("b.txt", "the dog\n");

            // The assertions expect a.txt and b.txt to be mapped separately: after combining,
            // a.txt gives the=3 and b.txt gives the=1, so ValueCountReducer counts 2 values for
            // the.
            var counts = Counts(Run<WordMapper, ValueCountReducer, SumReducer>(2, true).Single(), 2);

            // One combined value per map task that saw the word, not one per occurrence.
            Assert.Equal(2, counts["the"]);
            Assert.Equal(1, counts["fox"]);
            Assert.Equal(1, counts["dog"]);
        }

        [Fact]
        public void EmptyInputFileAndEmptyPartitions_GiveEmptyOutputsNotAFailure()
        {
            Write("a.txt", "");
            Write("b.txt", "solo solo\n");

            // Four partitions for one distinct word leave at least three of them empty, and Counts
            // still expects four files.
            var counts = Counts(Run<WordMapper, SumReducer, SumReducer>(4, false).Single(), 4);

            Assert.Equal(new Dictionary<string, int> { { "solo", 2 } }, counts);
        }

        [Fact]
        public void FailingMapper_FailsTheJobOnceWithItsError()
        {
            Write("a.txt", "x\n");

            var events = Run<FailingMapper, SumReducer, SumReducer>(2, false);

            ApplicationEventArgs e = Assert.Single(events);
            Assert.IsType<InvalidOperationException>(e.Exception);
            // The failed job reports no output files.
            Assert.Empty((IList<string>)e.Data);
        }
    }
}
