using System;
using Valdero;
using Valdero.Entity;
using Valdero.MapReduce;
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
            WordCount.Program.Configure(cfg, args[1]);
            var app = new MapReduceApplication<WordMapper, SumReducer>(cfg);
            app.Partitions = args.Length > 2 ? int.Parse(args[2]) : 2;
            app.UseCombiner = true;
            int status = 0;
            app.InvokeAndWait((s, e) => status = WordCount.Program.Report(e));
            // The manager started the logger thread; stop it so the process can exit.
            Logger.Stop();
            return status;
        }
    }
}
