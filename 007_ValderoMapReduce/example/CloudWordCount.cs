using System;
using System.Collections.Generic;
using System.IO;
using Valdero;
using Valdero.Entity;
using Valdero.MapReduce;
using Valdero.MapReduce.Common;
using WordCount;

namespace CloudWordCount
{
    /// <summary>
    /// Usage: CloudWordCount.exe CONF WORKSPACE [PARTITIONS]. CONF names the master (SchedulerUri)
    /// and the user; every *.txt file directly in WORKSPACE is uploaded to the master's MapReduce
    /// scheduler, mapped and reduced on the workers, and the counts come back to WORKSPACE/output,
    /// one text file per partition that has words.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CloudWordCount.exe CONF WORKSPACE [PARTITIONS]");
                return 2;
            }
            Configuration cfg = Configuration.GetConfiguration(args[0]);
            cfg.Workspace = Path.GetFullPath(args[1]);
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
            var app = new MapReduceApplication<WordMapper, SumReducer>(cfg);
            app.Partitions = args.Length > 2 ? int.Parse(args[2]) : 2;
            app.UseCombiner = true;
            int status = 0;
            app.InvokeAndWait((s, e) =>
            {
                if (e.Exception != null)
                {
                    Console.Error.WriteLine("failed: " + e.Exception.Message);
                    status = 1;
                }
                foreach (string file in (IList<string>)e.Data ?? new string[0])
                {
                    Console.WriteLine("== " + file);
                    Console.Write(File.ReadAllText(file));
                }
            });
            // The manager started the logger thread; stop it so the process can exit.
            Logger.Stop();
            return status;
        }
    }
}
