/*
 * Runs one map or reduce task in-process against files in the current working directory. The map
 * path feeds each record of an input file to a mapper, collects emitted pairs into partitioned
 * intermediate files and then reports which of those files exist. The reduce path merges sorted
 * inputs, groups values by key and writes the reducer's output to a file named after the task.
 * Both paths find their files through the current directory, so the caller must switch it to the
 * task folder before calling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valdero.Entity;
using Valdero.MapReduce.Common;
using Valdero.MapReduce.Execution;
using Valdero.MapReduce.Executor;
using Valdero.MapReduce.Internal;
using Valdero.MapReduce.IO;
using Valdero.MapReduce.Protocol;

namespace Valdero.MapReduce.Local
{
    public class LocalEngine
    {
        public static IList<String> ExecuteMapTask(String taskID, String input, int numPartition,
            Type mapType, Type combinerType, PropertyGroup mapReduce)
        {
            return ExecuteMapTask(taskID, input, numPartition, mapType, combinerType, null, mapReduce);
        }

        public static IList<String> ExecuteMapTask(String taskID, String input, int numPartition, Type mapType,
            Type combinerType, MapEmitDelegate emitter, PropertyGroup mapReduce)
        {
            MapperBase mapper = (MapperBase)Activator.CreateInstance(mapType);
            Type mapKeyType = mapper.GetKeyType();
            Type mapValueType = mapper.GetValueType();
            // The combiner is created even when combining is off, because its key and value types
            // fix the collector's comparator and record types.
            ReducerBase combiner = (ReducerBase)Activator.CreateInstance(combinerType);
            ITypeComparator comparator =
                BuiltInTypeComparatorFactory.GetBuitInTypeComparator(combiner.GetKeyType());
            MapCollector collector =
                new MapCollector(taskID, numPartition, comparator, combiner.GetKeyType(), combiner.GetValueType());
            bool useCombiner = mapReduce.GetBoolean("UseCombiner");
            if (useCombiner)
            {
                collector.SetCombiner(combiner);
            }
            // A caller-supplied emitter replaces collector.Collect, so its emitted pairs never
            // reach the collector's files.
            if (emitter == null)
            {
                emitter = new MapEmitDelegate(collector.Collect);
            }
            try
            {
                MapStream mapStream = new MapStream(input, mapKeyType, mapValueType);
                if (mapStream.Initialize(mapReduce))
                {
                    foreach (MapEntry mapEntry in mapStream)
                    {
                        mapper.Map(mapEntry, emitter);
                    }
                }
                mapStream.Close();
            }
            finally
            {
                // Flushing and merging run even when mapping throws, so whatever was collected is
                // written before the exception propagates.
                collector.SortAndWriteCollectorBufferToDisk();
                collector.MergeTempFiles();
            }
            List<string> outputs = new List<string>();
            DirectoryInfo pwd = new DirectoryInfo(Environment.CurrentDirectory);
            FileInfo[] files = pwd.GetFiles();
            // Only files whose names match this task's intermediate name for some partition are
            // returned, in directory listing order; for example, if only the files for partitions
            // 0 and 2 of three exist, two names come back.
            for (int i = 0; i < files.Length; i++)
            {
                String fileName = files[i].Name;
                for (int j = 0; j < numPartition; j++)
                {
                    String outFile = MapReduceOutputFile.GetIntermediateFile(taskID, j);
                    if (outFile == fileName)
                    {
                        outputs.Add(outFile);
                    }
                }
            }
            return outputs;
        }

        public static String ExecuteReduceTask(String taskID, IList<String> inputs, Type reduceType,
            PropertyGroup mapReduce)
        {
            return ExecuteReduceTask(taskID, inputs, reduceType, null, mapReduce);
        }

        public static String ExecuteReduceTask(String taskID, IList<String> inputs, Type reduceType,
            ReduceEmitDelegate emitter, PropertyGroup mapReduce)
        {
            ReducerBase reducer = (ReducerBase)Activator.CreateInstance(reduceType);
            Type reduceKeyType = reducer.GetKeyType();
            Type reduceValueType = reducer.GetValueType();
            ITypeComparator comparator =
                BuiltInTypeComparatorFactory.GetBuitInTypeComparator(reduceKeyType);
            BuiltInTypeConverterFactory.ByteArrayToTypeConverter converter =
                BuiltInTypeConverterFactory.GetTypeConverter(reduceKeyType);
            SeqWriterBase writer = SetWriter(mapReduce, taskID);
            ReduceEmitDelegate Emitter = null;
            SeqMerger merger = new SeqMerger(inputs, comparator, converter);
            // Merge gives null when no input holds a record; the output is then left empty.
            System.Collections.IDictionaryEnumerator enumerator = merger.Merge();
            ValuesEnumerator values = new ValuesEnumerator(enumerator, reduceKeyType, reduceValueType);
            if (enumerator != null) values.Reset();
            // Each pass hands the reducer the values of one key, and NexKey then advances to the
            // next key group.
            while (values.MoreKey())
            {
                object key = values.CurrentKey;
                if (emitter == null)
                {
                    // key is declared inside the loop, so each delegate captures the key of its
                    // own group and appends every value the reducer emits under that key.
                    Emitter = delegate(object value) { writer.Append(key, value); };
                }
                else
                {
                    Emitter = emitter;
                }
                reducer.Reduce(values, Emitter);
                values.NexKey();
            }
            if (enumerator != null) merger.Close();
            writer.Close();
            // The writer was created with the task ID as its output name, so the returned ID is
            // the output file's name in the current directory.
            return taskID;
        }

        /// <summary>
        /// Picks the writer from the Output group: Format "text" gives a text writer whose
        /// Separator is applied only when exactly one character long and whose NewLine only when
        /// non-empty. Missing keys or any exception in these lookups are swallowed, and every case
        /// without a text writer falls back to SeqWriter.
        /// </summary>
        private static SeqWriterBase SetWriter(PropertyGroup mapReduce, String output)
        {
            SeqWriterBase writer = null;
            if (mapReduce != null)
            {
                PropertyGroup outputGrp = mapReduce.GetGroup("Output");
                if (outputGrp != null)
                {
                    try
                    {
                        String format = outputGrp["Format"];
                        if (format == "text")
                        {
                            TextSeqWriter txtWriter = new TextSeqWriter(output);
                            try
                            {
                                format = outputGrp["Separator"];
                                if (format.Length == 1) txtWriter.Separator = format[0];
                            }
                            catch { }
                            try
                            {
                                format = outputGrp["NewLine"];
                                if (!String.IsNullOrEmpty(format)) txtWriter.NewLine = format;
                            }
                            catch { }
                            writer = txtWriter;
                        }
                    }
                    catch { }
                }
            }
            if (writer == null) writer = new SeqWriter(output);
            return writer;
        }
    }
}
