/*
 * Buffers map output in memory, sorts it per partition and spills it to disk, then merges the
 * spills into one sorted file per partition. Collect serializes each pair into one shared
 * CollectorBuffer and hands its offset and lengths to that partition's QuickSorter, which orders
 * only those index entries. When sorter memory plus buffer bytes reach the limit,
 * SortAndWriteCollectorBufferToDisk writes every partition to a numbered temp file, optionally
 * through the combiner, and clears the buffer and sorters. After the last Collect, callers flush
 * once more and then call MergeTempFiles.
 */
#region Using directives
using System;
using System.IO;
using System.Collections.Generic;
using Valdero.MapReduce.IO;
using Valdero.MapReduce.Common;
using Valdero.MapReduce.Utility;
using Valdero.MapReduce.Internal;

#endregion
namespace Valdero.MapReduce.Execution
{
    public class MapCollector : ICollector
    {

        /// <summary>
        /// Buffer limit in megabytes used by the shorter constructor; the longer constructor scales
        /// it to bytes.
        /// </summary>
        private const int DefaultBufferSize = 64;

        // Local Data Members
        private string taskID;
        private int partitionNumber;
        private IPartitioner partitioner;
        private ITypeComparator comparator;
        private ReducerBase combiner;
        private Type keyType, valueType;

        private int maxBufferSize;
        private CollectorBuffer outputBuffer;
        private BufferSorter[] sorterList;
        /// <summary>
        /// Number of spills so far. It is the last part of each temp file name and the upper bound
        /// that MergeTempFiles scans.
        /// </summary>
        private int numTempFiles;
        private BuiltInTypeConverterFactory.ByteArrayToTypeConverter converter;
       
        public MapCollector(String taskID, int partitionNumber, 
            ITypeComparator comparator, Type key, Type value) 
            : this(taskID, partitionNumber, comparator, key, value, DefaultBufferSize) 
        { }
        private Logger logger = new Logger();

        public MapCollector(String taskID, int partitionNumber, 
            ITypeComparator comparator, Type key, Type value, int maxBufferSize)
        {
            this.taskID = taskID;
            this.comparator = comparator;
            // The converter is built from the key type and is used only when SeqMerger merges temp
            // files.
            converter = BuiltInTypeConverterFactory.
                GetTypeConverter(key);
            partitioner = new HashPartitioner();

            keyType = key;
            valueType = value;

            // The limit is given in megabytes: 16 gives 16 * 1024 * 1024 = 16,777,216 bytes. Zero
            // or a negative value falls back to 64 MB.
            if (maxBufferSize > 0)
            {
                this.maxBufferSize = maxBufferSize * 1024 * 1024;
            }
            else
            {
                this.maxBufferSize = 64 * 1024 * 1024;
            }

            if (partitionNumber > 0)
            {
                this.partitionNumber = partitionNumber;
                // One sorter per partition, so the partition id from the partitioner indexes
                // straight into this array.
                sorterList = new QuickSorter[partitionNumber];
                for( int i=0; i<sorterList.Length; ++i )
                {
                    sorterList[i] =new QuickSorter(this.comparator, keyType);
                }
            }
            
            outputBuffer = new CollectorBuffer(keyType, valueType);

            numTempFiles = 0;
            combiner = null;
        }

        /// <summary>
        /// Setup the Combiner in the Collector
        /// </summary>
        /// <param name="combiner"></param>
        public void SetCombiner(ReducerBase combiner)
        {
            this.combiner = combiner;
        }

        # region ICollector Members
        
        public void Collect(object key, object value)
        {
            #region Get the Consumed

            // The spill check runs before the new pair is written, so the buffer can pass
            // maxBufferSize by up to one record.
            int consumed = 0;

            /* When will the buffer be flushed to disk ? 
             * First, Consumption has exceeded memory allowance */
            foreach (BufferSorter sorter in sorterList) {
                consumed += sorter.MemoryConsumption;
            }
            if ( consumed + outputBuffer.Position() >= maxBufferSize ) {
                SortAndWriteCollectorBufferToDisk();
            }

            /* Put Key and Value to Buffer */ 
            int offset, keyLength, valueLength;
            // Lengths come from the buffer position before and after each put. If offset is 100,
            // the key ends at 108 and the value at 120, then keyLength is 8 and valueLength is 12.
            offset = outputBuffer.Position();

            /* Put Key, need to remember required length */
            outputBuffer.PutKey(key);
            keyLength = outputBuffer.Position() - offset;

            /* Put Value, need to remember required length */ 
            outputBuffer.PutValue(value);
            valueLength = outputBuffer.Position() - offset - keyLength;

            /* Get Partition ID */
            int partition = partitioner.GetPartition(key, value, partitionNumber); 
            
            /* Add to BufferSorter */
            QuickSorter s = null;

            try
            {
                s = (QuickSorter)sorterList[partition];
            }
            catch (IndexOutOfRangeException e)
            {
                logger.Error("MapCollector:: IndexOutOfRange [partitionID: " + partition + 
                    " partitionNumber: " + sorterList.Length +"]", e);
            }

            try
            {
                // The sorter keeps only the offset and lengths; the bytes themselves stay in
                // outputBuffer.
                s.AddKeyValue(offset, keyLength, valueLength);
            }
            catch (IndexOutOfRangeException e)
            {
                logger.Error("MapCollector:: IndexOutOfRange [offset: " + offset + 
                    " keyLength:" + keyLength + " valueLength: " + valueLength + "]", e);
            }
            #endregion

        }

        public void SortAndWriteCollectorBufferToDisk()
        {
            #region Write Collector Buffer to Disk

            // An empty buffer means nothing was collected since the last spill, so no temp files
            // are made and numTempFiles is unchanged.
            if (!(outputBuffer.Position() > 0) )
                return;

            logger.Info("MapCollector: Final Buffer Size: " + outputBuffer.Position() );
            for (int k = 0; k < sorterList.Length; k++)
            {
                /* (1) Set Buffer */
                sorterList[k].SetBuffer(outputBuffer);

                /* (2) after set buffer, we can sort */
                SortResultEnumerator resultEnumerator = sorterList[k].Sort()
                    as SortResultEnumerator;

                /* if there is no record in sortList[k] */
                if (resultEnumerator == null) 
                    continue;
                
                // The temp name is taskID-partition-spill: task "m1", partition 2, third spill
                // gives "m1-2-2". A partition with no records gets no file for that spill.
                String tmpFile = MapReduceOutputFile.GetTempFile(taskID, k, numTempFiles);

                long startTime = Win32Time.QueryPerformanceCounter();
                if (combiner == null) {
                    WriteToDisk(tmpFile, resultEnumerator);
                } else {
                    CombineAndWrite(tmpFile, resultEnumerator, combiner);
                }
                long endTime = Win32Time.QueryPerformanceCounter();
                GC.Collect();
            }

            // Incremented once per spill rather than per partition, so every partition written in
            // one spill shares the same number.
            numTempFiles++;
            // Reset only after the loop, because every sorter indexes into this same buffer.
            outputBuffer.Reset();
            for (int k = 0; k < sorterList.Length; k++) {
                sorterList[k].Reset();
            }

            #endregion
        }

        /// <summary>
        /// Must follow the final SortAndWriteCollectorBufferToDisk call, since pairs still in
        /// outputBuffer are in no temp file. For each partition it gathers that partition's
        /// existing spill files, merges them in key order and writes the result to the intermediate
        /// file taskID-partition.
        /// </summary>
        public void MergeTempFiles()
        {
            for (int k = 0; k < sorterList.Length; k++)
            {
                IList<String> filelist = new List<String>();

                for (int l = 0; l < numTempFiles; l++)
                {
                    String tmpFile = MapReduceOutputFile.
                        CheckTempFile(taskID, k, l);
                    // CheckTempFile returns null for spills in which this partition had no
                    // records, so those spill numbers are skipped.
                    if (tmpFile != null)
                    {
                        filelist.Add(tmpFile);
                    }
                }

                SeqMerger sq = new SeqMerger(filelist, comparator, 
                    converter);

                /* Get the Combined Enumerator */
                SeqMerger resultSort = sq.Merge() as SeqMerger;

                /* Some Partition May not have Record */
                if (resultSort == null) 
                    continue;

                /* Writer */
                SeqWriter w = new SeqWriter(MapReduceOutputFile.GetIntermediateFile(
                        taskID, k));
                while (resultSort.MoveNext())
                {
                    BufferInMemory b = (BufferInMemory)resultSort.Key;
                    BufferInMemory bv = (BufferInMemory)resultSort.Value;
                    // Key and value bytes are copied as raw slices (array, start, length) without
                    // being turned back into objects.
                    w.AppendRaw(b.Data, b.Position, b.Length, bv.Data, bv.Position, bv.Length);
                }
                w.Close();
                sq.Close();
                GC.Collect();

                /* Remove Temporary Files */
                foreach (String s in filelist) {
                    // A failed delete is logged and the loop goes on, so one file that cannot be
                    // removed does not stop the rest or later partitions.
                    try {
                        File.Delete(s);
                    }
                    catch (Exception e) {
                        logger.Error("MapCollector: Cannot remove local file " + s, e);
                    }
                }
            }
        }
        #endregion

        #region Procedure for Writing Data to Disk
        // Called by SortAndWriteCollectorBufferToDisk()
        private void WriteToDisk(string file, SortResultEnumerator sortEnumerator)
        {
            SeqWriter seqWriter = new SeqWriter(file);
            // Rewinds the enumerator to its first record so the whole partition is written in
            // sorted order.
            sortEnumerator.Reset();
            while (sortEnumerator.MoveNext()) {
                BufferInMemory b = (BufferInMemory)sortEnumerator.Key;
                BufferInMemory bv = (BufferInMemory)sortEnumerator.Value;
                seqWriter.AppendRaw(b.Data, b.Position, b.Length, bv.Data, bv.Position, bv.Length);
            }
            seqWriter.Close();
        }

        // Called by SortAndWriteCollectorBufferToDisk(), if combiner is not null
        private void CombineAndWrite(string file, SortResultEnumerator sortEnumerator,
            ReducerBase combiner) {
            /* First create a writer */
            SeqWriter seqWriter = new SeqWriter(file);
            /* Second create a collector */
            CombinerCollector combinerCollector = new CombinerCollector(seqWriter);

            /* Key and Value Enumerator */
            ValuesEnumerator valueCombiner = new ValuesEnumerator(sortEnumerator, 
                keyType, valueType);
            // ValuesEnumerator groups the sorted records by key.
            valueCombiner.Reset();

            while (valueCombiner.MoreKey())
            {
                while (valueCombiner.MoveNext())
                {
                    // The key is set before Reduce so that each value the combiner emits through
                    // Emit is written paired with this key. NexKey then advances to the next
                    // group.
                    combinerCollector.SetKey(valueCombiner.CurrentKey);
                    combiner.Reduce(valueCombiner, combinerCollector.Emit);
                    valueCombiner.NexKey();
                }
            }

            // Closing the writer completes this temp file; MergeTempFiles later reads it the same
            // way as an uncombined spill.
            seqWriter.Close();
        }
        #endregion
    }
}
