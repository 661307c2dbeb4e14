/*
 * Runs a word count MapReduce job through started containers and compares the counts. WordCount
 * builds the client configuration, adds a MapReduce property group for text input and output, and
 * submits the job. It then polls Finished and reads the output files listed in the finished event.
 * The mapper and reducer types come from LocalMapReduceTests. Each test writes its .txt inputs to
 * the workspace before calling WordCount, which stops the containers when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Valdero.Entity;
using Valdero.MapReduce;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// Job J5: a word count submitted by MapReduceApplication to the master's MapReduce scheduler,
    /// its tasks run by the worker's MapReduceExecutor, its outputs downloaded to the workspace.
    /// </summary>
    public class CloudMapReduceTests : ContainerTest
    {
        /// <summary>
        /// Runs the word count over the workspace's *.txt files (text in and out) against the
        /// containers; gives the counts the output files hold, each word in one file only.
        /// </summary>
        private Dictionary<string, int> WordCount(int partitions)
        {
            try
            {
                Configuration cfg = StartContainersForClient();
                PropertyGroup mr = new PropertyGroup("MapReduce");
                PropertyGroup input = new PropertyGroup("Input");
                input.Add("Format", "text");
                input.Add("Filter", "*.txt");
                mr.Add(input);
                PropertyGroup output = new PropertyGroup("Output");
                output.Add("Format", "text");
                mr.Add(output);
                mr.Add("LogFile", T("mapreduce.log"));
                // The MapReduce group holds Input (text, *.txt filter), Output (text) and the log
                // file path.
                cfg["MapReduce"] = mr;
                var app = new MapReduceApplication<LocalMapReduceTests.WordMapper, LocalMapReduceTests.SumReducer>(cfg);
                // Each test passes its own count: 2 for the two-file job, 8 for the one-line job.
                app.Partitions = partitions;
                var events = new List<ApplicationEventArgs>();
                app.ApplicationFinished += (s, e) => events.Add(e);
                app.SubmitExecution();
                // Up to 240 polls, 500 ms apart: about two minutes.
                for (int i = 0; i < 240 && !app.Finished; i++)
                {
                    Thread.Sleep(500);
                }
                // SingleOrDefault throws if the event fired more than once and gives null if it
                // never fired; either failure shows the container output.
                ApplicationEventArgs done = events.SingleOrDefault();
                Assert.True(done != null && done.Exception == null, done?.Exception + "\n" + MasterOut + WorkerOut);
                // Data is read as the list of output file paths. Each line is "word count", and
                // ToDictionary throws on a repeated word, so a word found in two files fails the
                // test.
                return ((IList<string>)done.Data).SelectMany(File.ReadAllLines).Select(l => l.Split(' '))
                    .ToDictionary(p => p[0], p => int.Parse(p[1]));
            }
            finally
            {
                StopContainers();
            }
        }

        [Fact]
        public void WordCount_OverTwoFiles_GivesEveryWordItsCountThroughTheContainers()
        {
            File.WriteAllText(T("a.txt"), "the quick brown fox\njumps over the lazy dog\n");
            File.WriteAllText(T("b.txt"), "the end\nthe fox\n");

            var expected = new Dictionary<string, int>
            {
                { "the", 4 }, { "fox", 2 }, { "quick", 1 }, { "brown", 1 }, { "jumps", 1 },
                { "over", 1 }, { "lazy", 1 }, { "dog", 1 }, { "end", 1 },
            };
            // Sorting by key makes the check independent of file and dictionary order; "the" is 2
            // from a.txt plus 2 from b.txt, giving 4.
            Assert.Equal(expected.OrderBy(p => p.Key), WordCount(2).OrderBy(p => p.Key));
        }

        [Fact]
        public void MorePartitionsThanWords_EmptyPartitionsStillLetTheJobFinish()
        {
            // Two distinct words can fill at most two of the 8 partitions, so at least six stay
            // empty, and the job must still finish.
            File.WriteAllText(T("a.txt"), "solo duo solo\n");

            Assert.Equal(new Dictionary<string, int> { { "duo", 1 }, { "solo", 2 } },
                WordCount(8).OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value));
        }
    }
}
