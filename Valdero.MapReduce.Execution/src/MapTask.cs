/*
 * Runs a user mapper over the task's local input file. A MapStream reads typed entries starting at
 * InputStartPosition, and each entry goes to the mapper with the collector's Collect as the emit
 * callback. MapCollector uses a comparator for the reduce key type and the optional combiner to
 * produce the output files. Progress goes to the reporter under its lock after every record.
 * However the read loop ends, the finally block records the stop position, flushes and merges the
 * collector's data, stops the reporter and closes the stream. The mapper, and any combiner, must
 * be set before Execute.
 */
namespace Valdero.MapReduce.Execution {

    using System;
    using System.IO;
    using Valdero.MapReduce;
    using Valdero.MapReduce.Common;
    using Valdero.MapReduce.IO;
    using Valdero.MapReduce.Internal;
    using Valdero.MapReduce.Executor;
    using Valdero.MapReduce.Protocol;

    public class MapTask : ExecTask {
        #region Fields
        /// <summary>
        /// 4194304 bytes is 4 × 1024 × 1024.
        /// </summary>
        private const int DefaultCacheCapacity = 4194304;		// 4M
        private MapTaskInfo taskInfo;
        private ITypeComparator comparator;
        /// <summary>
        /// Starts at the default and can be replaced through SetCache.
        /// </summary>
        private int cacheCapacity;
        private MapperBase mapper = null;
        private ReducerBase combiner = null;

        /// <summary>
        /// The stream position when reading ended. It is set in the finally block, so it is valid
        /// after completion, a stop, or an error in the loop.
        /// </summary>
        protected long stoppedPosition = 0;
        #endregion
        #region Properties

        public long StopPosition {
            get { return this.stoppedPosition; }
        }

        #endregion

        #region Constructors
        public MapTask(MapTaskInfo info) {
            this.taskInfo = info;
            this.cacheCapacity = DefaultCacheCapacity;
        }
        #endregion

        #region Public functions

        public void SetCache(int capacity) {
            this.cacheCapacity = capacity;
        }

        public void SetMapper(MapperBase mapper) {
            this.mapper = mapper;
        }

        public void SetCombiner(ReducerBase combiner) {
            this.combiner = combiner;
        }

        public override void Execute() {
            // PROGRESS is set before the stream is opened. An initialization failure then changes
            // it to ERROR.
            this.status = TaskStatus.PROGRESS;

            MapStream mapStream = new MapStream( this.taskInfo.LocalFile,
                this.taskInfo.MapKeyType, this.taskInfo.MapValueType );
            // When Initialize fails, the else branch throws with the stream's recorded error as
            // the inner exception.
            if( mapStream.Initialize(this.context) ) {
                // seek to position for Fix/Random length record
                mapStream.SetStartPosition( this.taskInfo.InputStartPosition );

                //Initialize the comparator object according to reduce key typec
                comparator = BuiltInTypeComparatorFactory.GetBuitInTypeComparator( taskInfo.ReduceKeyType );
                // A key type with no built-in comparator throws here, before the reporter starts
                // or any record is read.
                if( comparator == null ) {
                    throw new Exception( string.Format(
                        "Type {0} does is not supported as a key.", taskInfo.ReduceKeyType.FullName) );
                }

                MapCollector collector = new MapCollector(taskInfo.ExecutionID, taskInfo.PartitionNumber,
                    comparator, taskInfo.ReduceKeyType, taskInfo.ReduceValueType);
                // Passes null when no combiner was set.
                collector.SetCombiner( combiner );

                MapperBase mapperInstance = this.mapper;

                // The total length lets progress positions be read against the size of the whole
                // input.
                this.StreamLength = mapStream.Length();

                // start reporter
                if(reporter != null) {
                    reporter.Start();
                }

                long recordCount = 0;
                try {
                    foreach( MapEntry entry in mapStream) {
                        // The stop request is checked once per entry, before that entry is mapped.
                        if(this.bStop) {
                            break;
                        }
                        mapperInstance.Map( entry, collector.Collect );
                        if( reporter != null ) {
                            // record the current position and number of records that have been searched.
                            lock( reporter.SynchRoot ) {
                                reporter.CurrentPos = mapStream.Position();
                                reporter.NumRecord = ++recordCount;
                            }
                        }
                    }//-- End of MAP body
                    
                    // Also reached after a stop request breaks the loop, so a stopped map counts
                    // as completed.
                    status = TaskStatus.COMPLETED;
                }
                catch(Exception ex) {
                    // The ERROR status is what MapReduceExecutor.TaskFailed puts in the finish
                    // record.
                    this.status = TaskStatus.ERROR;
                    throw ex;
                }
                finally {
                    // remember the position
                    this.stoppedPosition = mapStream.Position();

                    //Sort and write the data cached inside collector 
                    //to a file which is the output of Map task
                    collector.SortAndWriteCollectorBufferToDisk();
                    collector.MergeTempFiles();

                    // stop reporter
                    if(reporter != null) {
                        reporter.Stop();
                    }
                    mapStream.Close();
                }
            }
            else {
                // "<NULL>" stands in for the message and type when the stream recorded no error.
                string error = string.Format("Could not initialize stream for file: {0}. [Msg:{1}, Type:{2}].", 
                    this.taskInfo.LocalFile, (mapStream.Error != null) ? mapStream.Error.Message : "<NULL>", 
                    (mapStream.Error != null) ? mapStream.Error.GetType().FullName : "<NULL>");
                status = TaskStatus.ERROR;
                throw new Exception(error, mapStream.Error);
            }
        }//-----End Execute

        /// <summary>
        /// Valid only if the file exists and its length is strictly greater than the start
        /// position. With length 1000, start 999 is valid and start 1000 is not.
        /// </summary>
        public override bool InputIsValid(out string failure) {
            bool valid = false;
            failure = "";
            if(File.Exists(taskInfo.LocalFile)) {
                FileInfo info = null;
                try {
                    info = new FileInfo(taskInfo.LocalFile);
                }
                catch(Exception ex) {
                    // A FileInfo failure leaves info null, so the input is invalid and the reason
                    // is the exception text.
                    failure = ex.ToString();
                }
                if(info != null && info.Length > taskInfo.InputStartPosition) {
                    valid = true;
                }
                else if(info != null) {
                    failure = String.Format("Input File Length: {0}, start position: {1}!",
                                                    info.Length, taskInfo.InputStartPosition);
                }
            }
            else {
                failure = String.Format("Input File {0} does not exist!",
                                            taskInfo.LocalFile);
            }
            if(!valid) {
                // A FAILED status here is copied into the failure record when the executor throws
                // on invalid input.
                this.status = TaskStatus.FAILED;
            }
            return valid;
        }
        #endregion

    }//-- End of class MapTask

}
