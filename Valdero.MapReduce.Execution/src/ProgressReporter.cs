/*
 * Carries progress from a running task to listeners. The task thread writes CurrentPos and
 * NumRecord under SynchRoot. Start launches a polling thread that copies both values under the
 * same lock every 100 ms and raises TaskProgress only when either has changed since the previous
 * poll. Stop ends polling, waiting up to three intervals before aborting the thread. Events are
 * raised on the polling thread.
 */
namespace Valdero.MapReduce.Execution {

    using System;
    using System.Threading;

	/// <summary>
	/// Represents the events when a task progresses.
	/// </summary>
    [Serializable]
    public class TaskProgressEventArgs : EventArgs {
        #region Fields
        private string taskID;
        private long position;
        private long record;
        #endregion
        #region Properties

        public string TaskID {
            get {
                return this.taskID;
            }
        }

		/// <summary>
		/// Gets the current position (according to which storage this type belongs to).
		/// </summary>
        public long Position {
            get {
                return this.position;
            }
        }

		/// <summary>
		/// Gets the current number of records.
		/// </summary>
        public long Record {
            get {
                return this.record;
            }
        }
        #endregion
        #region Constructors

        public TaskProgressEventArgs(string taskID, long record, long position) {
            this.taskID = taskID;
            this.record = record;
            this.position = position;
        }
        #endregion
    }//-- End of class TaskProgressEventArgs

	/// <summary>
	/// Reporst the progress of a task.
	/// </summary>
    public class ProgressReporter {
        #region Inner data structures
		
		/// <summary>
		/// Represents the event that a task is progressing.
		/// </summary>
        public event EventHandler<TaskProgressEventArgs> TaskProgress;
        #endregion
        #region Fields
        private string taskID;
        private long currentPos;
        private long numRecord;
        /// <summary>
        /// Milliseconds between polls. Stop also uses it as its wait step.
        /// </summary>
        private int DefaultReportInverval = 100;
        /// <summary>
        /// Shared with the task, which takes this lock when it writes the two counters.
        /// </summary>
        private object synchRoot = new object();
        private Thread reportThread = null;
        /// <summary>
        /// Set by Stop and checked by Run at the top of each poll.
        /// </summary>
        private bool bStop = false;
        #endregion
        #region Properties

        public long CurrentPos {
            get {
                return this.currentPos;
            }
            set {
                this.currentPos = value;
            }
        }

        public long NumRecord {
            get {
                return this.numRecord;
            }
            set {
                this.numRecord = value;
            }
        }

        public object SynchRoot {
            get {
                return this.synchRoot;
            }
        }

        #endregion
        #region Constructors
        public ProgressReporter(string taskID) {
            this.taskID = taskID;
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Each call creates a new thread. A Thread created this way is a foreground thread until
        /// Stop ends it.
        /// </summary>
        public void Start() {
            reportThread = new Thread( new ThreadStart(this.Run) );
            reportThread.Start();
        }

        #endregion

        #region Private or Protected functions

        private void Run() {
            // -1 never matches real values, so the first poll always reports. For example, record
            // 0 at position 0 still differs from -1.
            long lastRecord = -1, lastPos = -1;
            while(!bStop) {
                long myRecord, myPos;
                // The values are copied under the lock so that the record count and position come
                // from the same update.
                lock( synchRoot ) {
                    myRecord = this.numRecord;
                    myPos = this.currentPos;
                }
                // Only the latest values are sent. If 50 records pass between polls, one event
                // reports the 50th, and an idle task raises nothing.
                if(myRecord != lastRecord || myPos != lastPos) {
                    if( TaskProgress != null ) {
                        // The constructor takes the record count before the position.
                        TaskProgressEventArgs args = new TaskProgressEventArgs(taskID,
                            myRecord, myPos);
                        TaskProgress(this, args);
                    }
                }
                // The last values are updated even when nobody is subscribed, so a listener that
                // attaches later hears only about later changes.
                lastRecord = myRecord;
                lastPos = myPos;
                Thread.Sleep( DefaultReportInverval );
            }
        }

        public void Stop() {
            bStop = true;
            // Three abortforce - make sure the thread is already terminated
            if(reportThread != null) {
                // Waits up to 3 × 100 ms. On the third wait, if the thread is still alive, it is
                // aborted.
                int count = 3;
                while(reportThread.IsAlive && count > 0) {
                    if(reportThread.ThreadState == System.Threading.ThreadState.Suspended) {
                        // A suspended thread could never see bStop, so it is resumed before
                        // waiting.
                        reportThread.Resume();
                    }
                    Thread.Sleep(DefaultReportInverval);
                    count --;

                    if(count == 0) {
                        if(reportThread.IsAlive) {
                            try {
                                reportThread.Abort();
                            }
                            catch(Exception ) {
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }// End of class ProgressReporter

	
}
