using System;
using System.Collections.Generic;
using System.IO;
using Valdero;
using Valdero.Entity;
using Valdero.MapReduce;
using Valdero.MapReduce.Common;
using Valdero.MapReduce.Local;

namespace WordCount
{
    /// <summary>
    /// Text input gives one record per line: (line key, line). Emits (word, 1) per word.
    /// </summary>
    public class WordMapper : Mapper<long, string>
    {
        protected override void Map(IMapInput<long, string> input)
        {
            foreach (string word in input.Value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Emit(word, 1);
            }
        }
    }

    /// <summary>
    /// Sums the counts of one word; used as the reducer and as the combiner. Read Current exactly
    /// once after each MoveNext: reading it is what moves to the next value.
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

    /// <summary>
    /// Usage: WordCount.exe WORKSPACE [PARTITIONS]. Every *.txt file directly in WORKSPACE is an
    /// input; the counts are written to WORKSPACE/output, one text file per partition.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: WordCount.exe WORKSPACE [PARTITIONS]");
                return 2;
            }
            Configuration cfg = new Configuration();
            Configure(cfg, args[0]);
            var app = new LocalMapReduceApplication<WordMapper, SumReducer, SumReducer>(cfg);
            app.Partitions = args.Length > 1 ? int.Parse(args[1]) : 2;
            app.UseCombiner = true;
            int status = 0;
            app.InvokeAndWait((s, e) => status = Report(e));
            // The manager started the logger thread; stop it so the process can exit.
            Logger.Stop();
            return status;
        }

        /// <summary>
        /// Sets the workspace of a word count, its *.txt inputs and output as text, and prints the
        /// errors logged.
        /// </summary>
        public static void Configure(Configuration cfg, string workspace)
        {
            cfg.Workspace = Path.GetFullPath(workspace);
            PropertyGroup mapReduce = new PropertyGroup("MapReduce");
            PropertyGroup input = new PropertyGroup("Input");
            input.Add("Format", "text");
            input.Add("Filter", "*.txt");
            mapReduce.Add(input);
            PropertyGroup output = new PropertyGroup("Output");
            output.Add("Format", "text");
            mapReduce.Add(output);
            cfg["MapReduce"] = mapReduce;

            Logger.LogEvent += (s, e) =>
            {
                if (e.Level == LogLevel.Error) Console.Error.WriteLine(e.Message);
            };
        }

        /// <summary>
        /// Prints the error of the finished job and the output files it gives; gives the exit status.
        /// </summary>
        public static int Report(ApplicationEventArgs e)
        {
            if (e.Exception != null)
            {
                Console.Error.WriteLine("failed: " + e.Exception.Message);
            }
            foreach (string file in (IList<string>)e.Data ?? new string[0])
            {
                Console.WriteLine("== " + file);
                Console.Write(File.ReadAllText(file));
            }
            return e.Exception == null ? 0 : 1;
        }
    }
}
