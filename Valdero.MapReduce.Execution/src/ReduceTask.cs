/*
 * Merges the sorted intermediate files fetched for one partition and calls the user reducer once
 * per key. SeqMerger combines the local files using a comparator and key converter, starting at
 * given positions when some are supplied. ValuesEnumerator walks the merged data key by key. The
 * reducer emits through Append, which writes each value with the current key to a writer chosen
 * from the context's "Output" group. After the key loop ends, whether finished or stopped, it maps
 * each input's stop position to its global file ID, then closes the merger and writer and stops
 * the reporter.
 */
namespace Valdero.MapReduce.Execution {

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    using Valdero.MapReduce;
    using Valdero.MapReduce.Common;
    using Valdero.MapReduce.IO;
    using Valdero.MapReduce.Internal;
    using Valdero.MapReduce.Protocol;

    public class ReduceTask : ExecTask {
        #region Fields
        private const int DefaultCacheCapacity = 4194304;		// 4M
        private ReduceTaskInfo taskInfo;
        private SeqWriterBase writer;
        private ReducerBase reducer = null;
        /// <summary>
        /// The key of the group being reduced. Append pairs every emitted value with it.
        /// </summary>
        private object reduceKey = null;
        /// <summary>
        /// Stays null until Execute reaches the end of its loop. After that it maps global file ID
        /// to the position reached.
        /// </summary>
        private IDictionary<string, long> stopPositions;

        private Logger logger = new Logger();
        #endregion
        #region Properties

        public IDictionary<string, long> StopPositions {
            get {
                return stopPositions;
            }
        }

        #endregion

        #region Constructors
        public ReduceTask(ReduceTaskInfo taskInfo) {
            this.taskInfo = taskInfo;
            this.stopPositions = null;
        }
        #endregion

        #region Public functions

        public void SetReducer(ReducerBase reducer) {
            this.reducer = reducer;
        }
        public override bool InputIsValid(out string failure) {
            // Status stays FAILED even when the check passes, until Execute sets PROGRESS.
            this.status = TaskStatus.FAILED;
            failure = "";
            IList<string> localInputFiles = taskInfo.GetLocalFiles();
            // A null or empty list of local files counts as valid.
            if(localInputFiles != null && localInputFiles.Count > 0) {
                foreach(string file in localInputFiles) {
                    if(!File.Exists(file)) {
                        failure = string.Format("ReduceTask: Cannot find local file: [FileID: {0}, TaskID:{1}, ParID:{2}].",
                            file, taskInfo.TaskID, taskInfo.ParID);
                        this.status = TaskStatus.FAILED;
                        logger.Error(failure, null);
                        return false;
                    }
                }
            }
            return true;
        }
        public override void Execute() {
            ITypeComparator comparator = BuiltInTypeComparatorFactory.GetBuitInTypeComparator(
                taskInfo.ReduceKeyType);
            BuiltInTypeConverterFactory.ByteArrayToTypeConverter keyConverter =
                BuiltInTypeConverterFactory.GetTypeConverter(taskInfo.ReduceKeyType);
            
            // The merger reads every local input file registered by the executor during input
            // fetching.
            SeqMerger seqMerger = new SeqMerger(taskInfo.GetLocalFiles(), comparator, keyConverter);
            // When present, the merger begins each file at its given position instead of at the
            // start.
            if(taskInfo.StartPositions != null) {
                seqMerger.SetStartPositions(taskInfo.StartPositions);
            }

            IDictionaryEnumerator mergedValuesEnumerator = seqMerger.Merge();

            // A null result returns before the writer is created or the reporter starts.
            // StopPositions stays null in that case.
            if(mergedValuesEnumerator == null) {
                return;
            }
            this.StreamLength = seqMerger.StreamLength;
            //Create a seqWriter for Reduce task to dump the final result
            this.writer = SetWriter();

            int count = 0;
            ValuesEnumerator Enumerator = new ValuesEnumerator(mergedValuesEnumerator,
                taskInfo.ReduceKeyType, taskInfo.ReduceValueType);

            if(this.reporter != null) {
                reporter.Start();
            }
            long recordCount = 0;

            this.status = TaskStatus.PROGRESS;
            //Merge the seqence files and call user's reduce function for every key
            //maintained in SeqMerger until the merge completed
            ReducerBase userReducer = this.reducer;

            // Reset for the first
            Enumerator.Reset();
            // The stop request is checked before each key, so a key already being reduced always
            // finishes.
            while(!this.bStop && Enumerator.MoreKey() ) {
                reduceKey = Enumerator.CurrentKey;
                // The reducer reads the current key's values from the enumerator and emits results
                // through Append.
                userReducer.Reduce(Enumerator , this.Append);
                Enumerator.NexKey();

                // collect the progress
                if( this.reporter != null ) {
                    // record the current position and number of records that have been searched.
                    lock( reporter.SynchRoot ) {
                        // Progress comes from the merger, not from the number of bytes written.
                        reporter.CurrentPos = seqMerger.Progress;
                        reporter.NumRecord = ++recordCount;
                    }
                }
                count++;
                //Call System.GC() every 1000 times for unused memory
                if(count > 1000) {
                    count = 0;
                    System.GC.Collect();
                }
            }

            // Positions are keyed by local file name and translated to global IDs through the
            // mapping added while fetching inputs.
            IDictionary<string, long> lastPositions = seqMerger.CurrentPosition;

            stopPositions = new Dictionary<string, long> ();
            IDictionaryEnumerator enumerator = (IDictionaryEnumerator)lastPositions.GetEnumerator();
            while(enumerator.MoveNext()) {
                string localFile = (string)enumerator.Key;
                string globalFile = this.taskInfo.GetGlobalFileID(localFile);
                // If two local files map to the same global ID, the first position is kept and the
                // later one is only logged.
                if(!stopPositions.ContainsKey( globalFile )) {
                    stopPositions.Add( globalFile, (long)enumerator.Value);
                }
                else {
                    logger.Info("Cannot find global file after reduce task complets. local {0}, global {1}", 
                                            localFile, globalFile);
                }
            }
            // Close the temporary seqFile opened in the SeqMerger
            seqMerger.Close();
            writer.Close();
            if(reporter != null) {
                reporter.Stop();
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// The emit callback handed to the reducer. It depends on reduceKey being set before each
        /// Reduce call.
        /// </summary>
        private void Append(object value) {
            writer.Append(this.reduceKey, value);
        }

        /// <summary>
        /// Format "text" in the "Output" group selects TextSeqWriter. Separator applies only when
        /// it is exactly one character, so "\t" is used and "::" is ignored, and NewLine applies
        /// only when it is non-empty. Any other case falls back to SeqWriter.
        /// </summary>
        private SeqWriterBase SetWriter() {
            SeqWriterBase writer = null;
            if(this.Context != null) {
                PropertyGroup outputGroup = Context.GetGroup("Output");
                if(outputGroup != null) {
                    try {
                        string cfg = outputGroup["Format"];
                        if(cfg == "text") {
                            TextSeqWriter text_writer = new TextSeqWriter(this.taskInfo.LocalResult);
                            try {
                                cfg = outputGroup["Separator"];
                                if(cfg.Length == 1) {
                                    text_writer.Separator = cfg[0];
                                }
                            }
                            catch { ; }
                            try {
                                cfg = outputGroup["NewLine"];
                                if(!(String.IsNullOrEmpty(cfg))) {
                                    text_writer.NewLine = cfg;
                                }
                            }
                            catch { ; }

                            writer = text_writer;
                        }
                    }
                    catch { ; }
                }
            }

            if(writer == null) {
                writer = new SeqWriter(this.taskInfo.LocalResult);
            }

            return writer;
        }
        #endregion
    }//-- End of class ReduceTask

}
